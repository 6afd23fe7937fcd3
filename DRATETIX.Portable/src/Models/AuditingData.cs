/*
 * Declares an audit record type built on LockData, and a plain event and time pair.
 */
using DRATETIX.Entities;
using Newtonsoft.Json;

namespace DRATETIX.Portable.Models
{
    public class AuditingData : LockData
    {
    }

    public class Audits
    {
        public string Event;
        public string Time;
    }
}
