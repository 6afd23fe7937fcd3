/*
 * Flags enum of weekdays with one bit each, so days combine: Monday|Friday is 17.
 */
using System;

namespace DRATETIX.Portable.Models
{
    [Flags]
    public enum WorkingDay
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }
}
