/*
 * Model for the JSON string a push message carries under its "default" key; Json.NET honors the
 * DataMember names as the JSON keys. Badge must be a JSON number, so a non-numeric badge fails
 * deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DRATETIX.Portable.Droid.Service
{
    [DataContract(Name = "GCM")]
    public class GCM
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "alert")]
        public string Alert { get; set; }
        [DataMember(Name = "badge")]
        public int Badge { get; set; }
        [DataMember(Name = "sound")]
        public string Sound { get; set; }
        [DataMember(Name = "Pin")]
        public string Pin { get; set; }
        [DataMember(Name = "data")]
        public Dictionary<string, string> Data { get; set; }
    }
}
