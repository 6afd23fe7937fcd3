/*
 * Holds a KpgKey, whether it has a value, and the start and end of its interval.
 */
using System;

namespace DRATETIX.Entities
{
    public class RedisKpgData
    {
        public string KpgKey { get; set; }
        public bool HasValue { get; set; }
        public DateTime StartInterval { get; set; }
        public DateTime EndInterval { get; set; }
    }
}
