using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class RequestServiceRequest
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public List<string> ImageBase64StringList { get; set; }
    }
}
