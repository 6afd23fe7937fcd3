/*
 * Returns service requests as a list, null unless set.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class RequestServiceResponse
    {
        public List<RequestService> RequestServiceList { get; set; }
    }
}
