/*
 * Returns SyderoLockTour entries as a list together with a TempKey string.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class SyderoLockTourResponse
    {
        public List<SyderoLockTour> SyderoLockTourList { get; set; }
        public string TempKey { get; set; }
    }
}
