/*
 * Flat data contract holding the app's per-user settings and state in one object: account and
 * contact details, registration and PIN state, reader and signal settings, door feedback switches,
 * geofence entry and exit reports, location values and timestamps. Every property is a DataMember
 * with no explicit Name, so the property name is the serialized key, and renaming one changes the
 * stored shape. Apart from ReaderServiceUUID, each property is an auto-property with no
 * initializer, so a new instance starts with nulls, zeros, false and DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DRATETIX.Portable.Models
{
  [DataContract]
  public class DataModel
  {
    /// <summary>
    /// Backing field for ReaderServiceUUID; it is not a DataMember, so the value is serialized only
    /// through the property. The empty-string start holds for objects built with new. A
    /// DataContract serializer skips field initializers, so after such deserialization the value
    /// can be null when the member is absent.
    /// </summary>
    string _readerServiceUUID = string.Empty;
    [DataMember]
    public bool BLEServiceStatus { get; set; }

    [DataMember]
    public string Email { get; set; }

    [DataMember]
    public string UserType { get; set; }

    [DataMember]
    public int mkMobilePIN { get; set; }
    [DataMember]
    public int PINCounter { get; set; }

    [DataMember]
    public bool AuthorizedReadersUpdate { get; set; }

    [DataMember]
    public DateTime UpdateTime { get; set; }

    [DataMember]
    public bool Logout { get; set; }

    [DataMember]
    public string SecurityToken { get; set; }

    [DataMember]
    public string VirtualCard { get; set; }

    [DataMember]
    public bool DoorSound { get; set; }

    [DataMember]
    public bool DoorVibration { get; set; }

    [DataMember]
    public bool DoorMessage { get; set; }

    [DataMember]
    public bool ShowLogSwitch { get; set; }

    [DataMember]
    public bool GetReaderIsSuccess { get; set; }

    /// <summary>
    /// RegularRssi and DeviceCalibration are short, limiting them to -32768 to 32767, while
    /// ReaderRSSI below is an int.
    /// </summary>
    [DataMember]
    public short RegularRssi { get; set; }

    [DataMember]
    public short DeviceCalibration { get; set; }

    [DataMember]
    public bool LogoutStatus { get; set; }

    [DataMember]
    public bool LoginStatus { get; set; }

    [DataMember]
    public bool Passcode { get; set; }

    [DataMember]
    public string iOSVersion { get; set; }

    [DataMember]
    public bool RegistrationPINState { get; set; }

    [DataMember]
    public bool IsRegistered { get; set; }

    [DataMember]
    public string Mobile { get; set; }

    [DataMember]
    public bool RegistrationDone { get; set; }

    [DataMember]
    public string UserName { get; set; }

    [DataMember]
    public string ImageURL { get; set; }

    [DataMember]
    public int PINAttempt { get; set; }

    /// <summary>
    /// Like every DateTime member here, this reads DateTime.MinValue until something sets it.
    /// </summary>
    [DataMember]
    public DateTime AccountLock { get; set; }

    /// <summary>
    /// Separate from WhiteListUpdate below; nothing in this class keeps the two in step.
    /// </summary>
    [DataMember]
    public DateTime WhiteListUpdateDate { get; set; }

    [DataMember]
    public bool ForgotPINFlag { get; set; }

    [DataMember]
    public string ProfileImage { get; set; }

    [DataMember]
    public bool ImageDownloaded { get; set; }

    [DataMember]
    public bool PerReaderSensitivity { get; set; }

    [DataMember]
    public string ReaderServiceUUID
    {
      get
      {
        return _readerServiceUUID;
      }
      set
      {
        _readerServiceUUID = value;
      }
    }

    [DataMember]
    public string PresenceKey { get; set; }

    [DataMember]
    public DateTime PresenceTime { get; set; }

    [DataMember]
    public string DeviceRegistrationID { get; set; }

    [DataMember]
    public string AlertPin { get; set; }

    [DataMember]
    public string BuildingNumber { get; set; }

    [DataMember]
    public bool InstAlertEnabled { get; set; }

    [DataMember]
    public string FirstName { get; set; }

    [DataMember]
    public string LastName { get; set; }

    [DataMember]
    public string CardID { get; set; }

    [DataMember]
    public string ExternalNumber { get; set; }

    [DataMember]
    public string CarrierName { get; set; }

    [DataMember]
    public bool SettingEnabled { get; set; }

    [DataMember]
    public int InstId { get; set; }

    [DataMember]
    public bool RegistrationFlag { get; set; }

    [DataMember]
    public string AppVersion { get; set; }

    [DataMember]
    public DateTime WhiteListUpdate { get; set; }

    [DataMember]
    public short SequenceNumber { get; set; }

    [DataMember]
    public bool RegistrationCancel { get; set; }

    [DataMember]
    public string DomainName { get; set; }

    [DataMember]
    public bool InsightRegistrater { get; set; }

    [DataMember]
    public bool ConfirmPin { get; set; }

    [DataMember]
    public bool ForgetConfirmPin { get; set; }

    [DataMember]
    public int TimeLeft { get; set; }

    [DataMember]
    public DateTime LastReaderWrite { get; set; }

    [DataMember]
    public int BuildingId { get; set; }

    [DataMember]
    public bool AppLogger { get; set; }

    [DataMember]
    public int EnterpriseFlag { get; set; }

    [DataMember]
    public float VKKTimeSlider { get; set; }

    /// <summary>
    /// Interval, ShakeInterval and PeakInterval are doubles with no unit fixed by this class.
    /// </summary>
    [DataMember]
    public double Interval { get; set; }

    [DataMember]
    public double ShakeInterval { get; set; }

    [DataMember]
    public double PeakInterval { get; set; }

    [DataMember]
    public bool RestartCheck { get; set; }

    [DataMember]
    public string AppLatestVersion { get; set; }

    /// <summary>
    /// Lat and Long are plain doubles with no range check here; Radius is kept as a string, so
    /// numeric use needs parsing first.
    /// </summary>
    [DataMember]
    public double Lat { get; set; }

    [DataMember]
    public double Long { get; set; }

    [DataMember]
    public string Radius { get; set; }

    [DataMember]
    public bool EddyStoneEnable { get; set; }

    [DataMember]
    public int EnterpriseID { get; set; }

    [DataMember]
    public string EnterpriseName { get; set; }

    [DataMember]
    public string DefaultBuildingNumber { get; set; }

    [DataMember]
    public DateTime AppLaunchTime { get; set; }

    [DataMember]
    public DateTime UserKilledTime { get; set; }

    [DataMember]
    public DateTime RegisterUser { get; set; }

    /// <summary>
    /// Null on a new instance, so the list must be created before times are added; ExitReportTimes
    /// below behaves the same.
    /// </summary>
    [DataMember]
    public List<DateTime> EntryReportTimes { get; set; }

    [DataMember]
    public bool LocalNotification { get; set; }

    [DataMember]
    public DateTime TempPINExpiry { get; set; }

    [DataMember]
    public bool ChangePINPage { get; set; }

    /// <summary>
    /// Nullable, so null means no value, unlike the int members, which default to 0.
    /// </summary>
    [DataMember]
    public int? ReadervObjectID { get; set; }

    [DataMember]
    public int ReaderRSSI { get; set; }

    [DataMember]
    public int CodeAttempt { get; set; }

    [DataMember]
    public DateTime UpdateAccountLock { get; set; }

    [DataMember]
    public bool IsIC { get; set; }

    [DataMember]
    public string ReaderDesignator { get; set; }

    [DataMember]
    public bool VerifyMobileFlag { get; set; }

    [DataMember]
    public DateTime VerifyMoblieNoTime { get; set; }

    //Active Shooter
    [DataMember]
    public string ActiveShooterID { get; set; }

    [DataMember]
    public bool BackgroundOnOFF { get; set; }

    /// <summary>
    /// Kept as a string rather than a DateTime, so its format is whatever the writer used.
    /// </summary>
    [DataMember]
    public string ASMessageTime { get; set; }

    [DataMember]
    public bool ASInitiated { get; set; }

    [DataMember]
    public bool ASResolved { get; set; }

    /// <summary>
    /// Entry and exit each have their own reported flag, timezone offset, distance and list of
    /// report times.
    /// </summary>
    [DataMember]
    public bool GeofenceEntryReported { get; set; }

    [DataMember]
    public bool GeofenceExitReported { get; set; }

    [DataMember]
    public int EntryTimezoneOffset { get; set; }

    [DataMember]
    public int ExitTimezoneOffset { get; set; }

    [DataMember]
    public int EntryDistance { get; set; }

    [DataMember]
    public int ExitDistance { get; set; }

    [DataMember]
    public string ContactMobileNo { get; set; }

    [DataMember]
    public string ContactEmailId { get; set; }

    [DataMember]
    public List<DateTime> ExitReportTimes { get; set; }
  }
}
