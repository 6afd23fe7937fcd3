/*
 * Request with an id, title, description and a list of Base64 image strings; the list is null
 * until set.
 */
using System.Collections.Generic;

namespace DRATETIX.Portable.Models
{
    public class RequestServiceModel
    {
        public int RequestId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<string> ImageBase64StringList { get; set; }
    }
}
