/*
 * Sends a lock's serial number, building time offset, unsigned 16-bit Major and Minor values and a
 * list of its events.
 */
using System;
using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class AuditLockDataRequest
    {
        public string LockSerial { get; set; }
        public int BuildingOffsetTime { get; set; }
        public UInt16 Major { get; set; }
        public UInt16 Minor { get; set; }
        public List<LockEventData> LockEventDataList { get; set; }
    }
}
