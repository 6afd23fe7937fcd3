/*
 * Data-contract model for one reader entry in a carousel, holding its identity, type, description,
 * door image name, presence and door flags, signal value, sensitivity, timing and action flags.
 * Every property is a DataMember and the class is also marked Serializable.
 */
using System;
using System.Runtime.Serialization;

namespace DRATETIX.Portable.Models
{
    [Serializable, DataContract]
    public class CarouselReaderList
    {
        [DataMember]
        public int ReaderGUID { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int ReaderType { get; set; }

        [DataMember]
        public bool PresenceStatus { get; set; }

        [DataMember]
        public bool DoorFlag { get; set; }

        [DataMember]
        public string DoorImageName { get; set; }

        /// <summary>
        /// RSSI and Sensitivity are short, so they hold only -32768 to 32767.
        /// </summary>
        [DataMember]
        public short RSSI { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public DateTime UpdateTime { get; set; }

        [DataMember]
        public short Sensitivity { get; set; }

        [DataMember]
        public bool NCBLEIntentRequired { get; set; }

        [DataMember]
        public bool NCBLEIntentAction { get; set; }

        [DataMember]
        public DateTime NCBLEIntentUpdateTime { get; set; }

        [DataMember]
        public bool UserAction { get; set; }

        [DataMember]
        public bool AlertAction { get; set; }

        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public bool AccessDenied { get; set; }
    }
}
