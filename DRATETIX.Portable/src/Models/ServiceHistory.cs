/*
 * One history entry with a header, description, DateTime and a list of image URL strings; the
 * empty constructor sets nothing, so the list starts null.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DRATETIX.Portable.Models
{
    public class ServiceHistory
    {
        public ServiceHistory()
        {
        }
        public string Header { get; set; }
        public string Description { get; set; }
        public DateTime Datetime { get; set; }
        public List<string> ImageUrl { get; set;}
    }
}
