/*
 * Lists one service request: who raised it, title, description, date-time and status as strings,
 * and image URLs starting as an empty list.
 */
using System;
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class RequestService
    {
        public int RequestId { get; set; }
        public string RaisedBy { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string DateTime { get; set; }
        public string ServiceRequestStatus { get; set; }
        public List<string> ImageUrl { get; set; } = new List<string>();
    }
}
