/*
 * Lists vObjectIds with an integer Duration and Interval; no units are stated.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class GlimpseRequest
    {
        public List<int> vObjectIds { get; set; }
        public int Duration { get; set; }
        public int Interval { get; set; }
    }
}
