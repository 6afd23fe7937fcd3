/*
 * LockData plus the list of SyderoLockTour commands for that lock.
 */
using System.Collections.Generic;
using DRATETIX.Entities;

namespace DRATETIX.Portable.Models
{
    public class TouringData : LockData
    {
        public List<SyderoLockTour> TouringCommand { get; set; }
    }
}
