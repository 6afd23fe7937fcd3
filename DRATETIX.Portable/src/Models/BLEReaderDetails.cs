using DRATETIX.Entities;

namespace DRATETIX.Portable.Models {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using Entities;
	using ViewModels;

	/// <summary>
	/// Settings and runtime state for one Bluetooth reader. Because the class is marked
	/// [DataContract], both DataContractSerializer and Json.NET write only members with
	/// [DataMember], so a new member without it is silently left out. ReaderId is an int, so a
	/// 4-byte serial with the top bit set reads as negative; for example, 0x80000001 becomes
	/// -2147483647. Members never set keep their defaults. DateTime fields such as UpdateTime,
	/// DoorOpenTime and VKKTime hold DateTime.MinValue, counters hold 0, and ValidKeys, TimeBytes
	/// and the strings stay null. vObjectID is null rather than 0 when absent. NotificationFlag and
	/// NotifyDoorOpen hold DoorAction values, not plain booleans. Flags and their times, such as
	/// VKKFlag with VKKTime and LEQPresenceFlag with LEQPresenceTime, are stored separately, and
	/// the class sets neither from the other.
	/// </summary>
	[Serializable]
	[DataContract]
	public class BLEReaderDetails {
		/// <summary>
		/// Id of Reader. (This is device serial number given by supplier. This is 4 byte long)
		/// </summary>
		/// <value>
		/// The reader identifier.
		/// </value>
		[DataMember]
		public int ReaderId { get; set; }
		/// <summary>
		/// Gets or sets the company identifier.
		/// </summary>
		/// <value>
		/// The company identifier.
		/// </value>
		[DataMember]
		public int CompanyID { get; set; }
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		[DataMember]
		public string Description { get; set; }
		/// <summary>
		/// Gets or sets the type of the reader.
		/// </summary>
		/// <value>
		/// The type of the reader.
		/// </value>
		[DataMember]
		public int ReaderType { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is assigned.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is assigned; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool IsAssigned { get; set; }
		/// <summary>
		/// Valid key for the application to write to the reader.
		/// </summary>
		/// <value>
		/// The valid keys.
		/// </value>
		[DataMember]
		public List<ValidKey> ValidKeys { get; set; }
		/// <summary>
		/// Gets or sets the DBM level for Presence
		/// </summary>
		/// <value>
		/// The presence RSSI.
		/// </value>
		[DataMember]
		public short PresenceRssi { get; set; }
		/// <summary>
		/// Gets or sets the DBM Level for FastScan.
		/// </summary>
		/// <value>
		/// The fast scan RSSI.
		/// </value>
		[DataMember]
		public short FastScanRssi { get; set; }
		/// <summary>
		/// Gets or sets the DBM Level For Proximity
		/// </summary>
		/// <value>
		/// The action RSSI.
		/// </value>
		[DataMember]
		public short ActionRssi { get; set; }
		/// <summary>
		/// Gets or sets the sensitivity.
		/// </summary>
		/// <value>
		/// The sensitivity.
		/// </value>
		[DataMember]
		public short Sensitivity { get; set; }
		/// <summary>
		/// Gets or sets the DBM from proximity changed
		/// </summary>
		/// <value>
		/// The dbm changed action RSSI.
		/// </value>
		[DataMember]
		public short DbmChangedActionRssi { get; set; }
		/// <summary>
		/// Gets or sets the DBM from fast scan changed
		/// </summary>
		/// <value>
		/// The dbm changed fast scan RSSI.
		/// </value>
		[DataMember]
		public short DbmChangedFastScanRssi { get; set; }
		/// <summary>
		/// Gets or sets the DBM from presence changed
		/// </summary>
		/// <value>
		/// The dbm changed presence RSSI.
		/// </value>
		[DataMember]
		public short DbmChangedPresenceRssi { get; set; }
		/// <summary>
		/// Gets or sets the reader action counter.
		/// </summary>
		/// <value>
		/// The reader action counter.
		/// </value>
		[DataMember]
		public int ReaderActionCounter { get; set; }
		/// <summary>
		/// Gets or sets the update time.
		/// </summary>
		/// <value>
		/// The update time.
		/// </value>
		[DataMember]
		public DateTime UpdateTime { get; set; }
		/// <summary>
		/// Gets or sets the rssi write time.
		/// </summary>
		/// <value>
		/// The rssi write time.
		/// </value>
		[DataMember]
		public DateTime RSSIWriteTime { get; set; }
		/// <summary>
		/// Gets or sets the presence status.
		/// </summary>
		/// <value>
		/// The presence status.
		/// </value>
		[DataMember]
		public bool PresenceStatus { get; set; }
		/// <summary>
		/// Gets or sets the door flag.
		/// </summary>
		/// <value>
		/// The door flag.
		/// </value>
		[DataMember]
		public bool DoorFlag { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is ep door flag.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is ep door flag; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool EPDoorFlag { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="BLEReaderDetails"/> is action.
		/// </summary>
		/// <value>
		///   <c>true</c> if action; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool Action { get; set; }
		/// <summary>
		/// Gets or sets the door open time.
		/// </summary>
		/// <value>
		/// The door open time.
		/// </value>
		[DataMember]
		public DateTime DoorOpenTime { get; set; }
		/// <summary>
		/// Gets or sets the ble offline unique identifier.
		/// </summary>
		/// <value>
		/// The ble offline unique identifier.
		/// </value>
		[DataMember]
		public string BLEOfflineGuid { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [network connection intent required].
		/// </summary>
		/// <value>
		///   <c>true</c> if [NC ble intent required]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool NCBLEIntentRequired { get; set; }
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		[DataMember]
		public string Identifier { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the reader can get open or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if [notification flag]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public DoorAction NotificationFlag { get; set; }
		/// <summary>
		/// Gets or sets the ep RSSI.
		/// </summary>
		/// <value>
		/// The ep RSSI.
		/// </value>
		[DataMember]
		public short EPRSSI { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [garage notification flag].
		/// </summary>
		/// <value>
		///   <c>true</c> if [garage notification flag]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool GarageNotificationFlag { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [garage loop].
		/// </summary>
		/// <value>
		///   <c>true</c> if [garage loop]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool GarageLoop { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [garage ReaderEX].
		/// </summary>
		/// <value>
		///	<c>true</c> if [publicOpen]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool GarageREX { get; set; }
		/// <summary>
		/// To show alert for ShadowPro-Garage reader.
		/// </summary>
		/// <value>
		/// The state of the alert.
		/// </value>
		[DataMember]
		public bool AlertState { get; set; }
		/// <summary>
		/// Gets or sets the object identifier.
		/// </summary>
		/// <value>
		/// The object identifier.
		/// </value>
		[DataMember]
		public int? vObjectID { get; set; }
		/// <summary>
		/// Gets or sets the beacon detect time.
		/// </summary>
		/// <value>
		/// The beacon detect time.
		/// </value>
		[DataMember]
		public DateTime BeaconDetectTime { get; set; }
		/// <summary>
		/// Gets or sets the beacon detect counter.
		/// </summary>
		/// <value>
		/// The beacon detect counter.
		/// </value>
		[DataMember]
		public int BeaconDetectCounter { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [elevator reader flag].
		/// </summary>
		/// <value>
		///   <c>true</c> if [elevator reader flag]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool ElevatorReaderFlag { get; set; }
		/// <summary>
		/// Gets or sets the leq presence time.
		/// </summary>
		/// <value>
		/// The leq presence time.
		/// </value>
		[DataMember]
		public DateTime LEQPresenceTime { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [leq presence flag].
		/// </summary>
		/// <value>
		///   <c>true</c> if [leq presence flag]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool LEQPresenceFlag { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [access audio].
		/// </summary>
		/// <value>
		///   <c>true</c> if [access audio]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool AccessAudio { get; set; }
		/// <summary>
		/// Gets or sets the elevator reader counter.
		/// </summary>
		/// <value>
		/// The elevator reader counter.
		/// </value>
		[DataMember]
		public int ElevatorReaderCounter { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [KK audio open].
		/// </summary>
		/// <value>
		///   <c>true</c> if [KK audio open]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool KnockKnockSoundFlag { get; set; }
		/// <summary>
		/// Gets or sets the building identifier.
		/// </summary>
		/// <value>
		/// The building identifier.
		/// </value>
		[DataMember]
		public int BuildingId { get; set; }
		/// <summary>
		/// Gets or sets the ble mode of operation.
		/// </summary>
		/// <value>
		/// The ble mode of operation.
		/// </value>
		[DataMember]
		public DoorModeOfOperation BLEModeOfOperation { get; set; }
		/// <summary>
		/// Gets or sets the time bytes.
		/// </summary>
		/// <value>
		/// The time bytes.
		/// </value>
		[DataMember]
		public byte[] TimeBytes { get; set; }
		/// <summary>
		/// Gets or sets the vkk time.
		/// </summary>
		/// <value>
		/// The vkk time.
		/// </value>
		[DataMember]
		public DateTime VKKTime { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [VKK flag].
		/// </summary>
		/// <value>
		///   <c>true</c> if [VKK flag]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool VKKFlag { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether vkk timing has started or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if [VKK begin]; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool VKKBegin { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [VKK given out].
		/// </summary>
		/// <value>
		///   <c>true</c> if [VKK given]; otherwise, <c>false</c>.
		/// </value>
		[DataMember] public bool VKKGiven { get; set; }
		/// <summary>Gets or sets the latitude.
		/// 	<para>Latitude of reader</para>
		/// </summary>
		/// <value>The latitude.</value>
		[DataMember] public double Latitude { get; set; }
		/// <summary>Gets or sets the longitude.
		/// 	<para>Longitude of reader</para>
		/// </summary>
		/// <value>The longitude.</value>
		[DataMember] public double Longitude { get; set; }
		/// <summary>Gets or sets the radius.
		/// radius from perimeter</summary>
		/// <value>The radius.</value>
		[DataMember] public double Radius { get; set; }
		/// <summary>Gets or sets the reader mac address.</summary>
		/// <value>The reader mac address.</value>
		[DataMember] public string ReaderMacAddress { get; set; }
		/// <summary>
		/// Defaults to false; nothing in the class sets it from Action or the door flags.
		/// </summary>
		[DataMember]
		public bool ITappedToOpen { get; set; }

		/// <summary>
		/// Gets or sets the presence write time.
		/// </summary>
		/// <value>
		/// The presence write time.
		/// </value>
		[DataMember]
		public DateTime PresenceWriteTime { get; set; }

		/// <summary>
		/// Gets or sets the garage notify door open.
		/// </summary>
		/// <value>
		/// The garage notify door open.
		/// </value>
		[DataMember]
		public DoorAction NotifyDoorOpen { get; set; }

		/// <summary>
		/// Gets or sets the reader designator.
		/// </summary>
		/// <value>The reader designator.</value>
		[DataMember] public string ReaderDesignator { get; set; }

		/// <summary>
		/// Gets or sets the gatt error count.
		/// </summary>
		/// <value>
		/// The gatt error count.
		/// </value>
		[DataMember]
		public int GattErrorCount { get; set; }

		/// <summary>
		/// Defaults to false; the class does not derive it from BLEOfflineGuid or any other member.
		/// </summary>
		[DataMember]
		public bool IsOfflineReader { get; set; }

		/// <summary>
		///Uniqe number of reader. 
		/// </summary>
		[DataMember] public string SerialNumber { get; set; }

		/// <summary>
		/// CommuniyNumber of community.
		/// </summary>
		[DataMember] public string CommunityNumber { get; set; }
		/// <summary>
		/// Stays null until set; nothing in the class parses or validates it.
		/// </summary>
		[DataMember] public string Model { get; set; }
		/// <summary>
		/// A string kept apart from the int ReaderId and the string SerialNumber; the class links
		/// none of the three.
		/// </summary>
		[DataMember] public string ReaderNumber { get; set; }
		/// <summary>
		/// Stored as given. ReaderVersionGreaterThan2 is a separate flag, and the class does not
		/// compute either one from the other.
		/// </summary>
		[DataMember]
		public int SecurityRevision { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [reader version greater than2].
		/// </summary>
		[DataMember]
		public bool ReaderVersionGreaterThan2 { get; set; }
	}

	/// <summary>
	/// Unlike BLEReaderDetails, this class has no [DataContract], so its [DataMember] marks do not
	/// limit which members are serialized. ValidDate holds DateTime.MinValue when unset, and BleKey
	/// is null.
	/// </summary>
	[Serializable]
	public class ValidKey {
		/// <summary>
		/// Gets or sets the ble key.
		/// </summary>
		/// <value>
		/// The ble key.
		/// </value>
		[DataMember]
		public string BleKey { get; set; }
		/// <summary>
		/// Gets or sets the valid date.
		/// </summary>
		/// <value>
		/// The valid date.
		/// </value>
		[DataMember]
		public DateTime ValidDate { get; set; }
	}
}
