// Stands in for the DRATETIX backend's data store: everything kept in memory, seeded from seed.json.
using System.Security.Cryptography;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using Newtonsoft.Json;

namespace DRATETIX.Api
{
    public class EnterpriseRecord
    {
        public int EnterpriseId { get; set; }
        public string Name { get; set; }
        public List<KeyValueResponse> Configurations { get; set; } = new List<KeyValueResponse>();
        public List<EnterpriseSubscription> Subscriptions { get; set; } = new List<EnterpriseSubscription>();
    }

    public class CommunityRecord
    {
        public int CommunityId { get; set; }
        public int EnterpriseId { get; set; }
        public string CommunityNumber { get; set; }
        public string Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string IosRadius { get; set; }
        public string AndroidRadius { get; set; }
        public List<AccessProfilePermission> AccessProfiles { get; set; } = new List<AccessProfilePermission>();
    }

    public class ApartmentRecord
    {
        public int ApartmentId { get; set; }
        public int CommunityId { get; set; }
        public string Name { get; set; }
        public int Pets { get; set; }
    }

    public class UserRecord
    {
        public int UserId { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public UserType UserType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ProfileImageUrl { get; set; }
        public List<int> ManagedCommunityIds { get; set; } = new List<int>();
        public bool IsRegistered { get; set; }
        public string Pin { get; set; }
        public string TempPin { get; set; }
        public DateTime? TempPinIssuedUtc { get; set; }
        public string DeviceRegistrationId { get; set; }
        public List<GetUserPreferences> Preferences { get; set; }
        public string FullName => $"{FirstName} {LastName}".Trim();
    }

    /// <summary>A user's record in one apartment (resident) or at the company (property manager: ApartmentId 0).</summary>
    public class CardholderRecord
    {
        public int CardHolderId { get; set; }
        public int UserId { get; set; }
        public int ApartmentId { get; set; }
        public int CommunityId { get; set; }
        public ResidentType ResidentType { get; set; }
        public string MoveInDate { get; set; }
        public string MoveOutDate { get; set; }
        public int CardId { get; set; }
        public string ExternalNumber { get; set; }
        public string VirtualCard { get; set; }
    }

    public class ReaderRecord
    {
        public int ReaderId { get; set; }
        public int CommunityId { get; set; }
        public int CompanyID { get; set; }
        public int ReaderType { get; set; }
        public string Description { get; set; }
        public string ReaderDesignator { get; set; }
        public string SerialNumber { get; set; }
        public int? vObjectID { get; set; }
        public short PresenceRssi { get; set; }
        public short FastScanRssi { get; set; }
        public short ActionRssi { get; set; }
        public short Sensitivity { get; set; }
        public string BLEOfflineGuid { get; set; }
        public bool NCBLEIntentRequired { get; set; }
        public List<int> AssignedCardHolderIds { get; set; } = new List<int>();
        /// <summary>Offline locks: the lock's site key (hex, 32 bytes: the app reads a key under 60 characters as base64) and whether it guards an apartment.</summary>
        public string SiteKey { get; set; }
        public bool IsResidential { get; set; }
        /// <summary>Offline locks: the last temp key handed out, the key counter, and whether a tour was acknowledged.</summary>
        public string TempKey { get; set; }
        public long Counter { get; set; }
        public bool Configured { get; set; }
        /// <summary>BLE key per UTC day ("yyyy-MM-dd" → GUID), made on first use.</summary>
        public Dictionary<string, string> BleKeys { get; set; } = new Dictionary<string, string>();
        public bool IsOfflineLock => (ReaderType & 0x2000000) != 0;
    }

    public class TokenRecord
    {
        public string Token { get; set; }
        public int UserId { get; set; }
        /// <summary>0 for a session token (ValidateUser): it stands for all the user's cardholders.</summary>
        public int CardHolderId { get; set; }
        public bool Revoked { get; set; }
        public DateTime IssuedUtc { get; set; }
    }

    public class ServiceRequestRecord
    {
        public int OwnerCardHolderId { get; set; }
        public DateTime UpdatedUtc { get; set; }
        public RequestService Request { get; set; }
    }

    public class NotificationRecord
    {
        public int UserId { get; set; }
        public NotificationHistory Notification { get; set; }
    }

    public class SentEmail
    {
        public string To { get; set; }
        public string TempPin { get; set; }
        public DateTime TimeUtc { get; set; }
    }

    public class DeviceRegistration
    {
        public int UserId { get; set; }
        public string Token { get; set; }
        public string RegistrationId { get; set; }
        public DateTime TimeUtc { get; set; }
    }

    public class GeofenceReport
    {
        public int UserId { get; set; }
        public List<string> TokenList { get; set; }
        public List<int> BuildingIdList { get; set; }
        public DateTime TimeUtc { get; set; }
    }

    public class AccessLogEntry
    {
        /// <summary>"UnlatchDoor" (remote unlock), "OfflineAccess" (reported by the app after a lock opened) or "Seed".</summary>
        public string Kind { get; set; }
        public int UserId { get; set; }
        public int CardHolderId { get; set; }
        public int ReaderId { get; set; }
        public int? vObjectId { get; set; }
        public string LockSerial { get; set; }
        public bool Success { get; set; }
        public EntryLockoutCode EntryLockoutCode { get; set; }
        public string DeviceTime { get; set; }
        public DateTime TimeUtc { get; set; }
    }

    public class TourAck
    {
        public string LockSerial { get; set; }
        public int InstId { get; set; }
        public int UserId { get; set; }
        public DateTime TimeUtc { get; set; }
    }

    public class AuditRecord
    {
        public string LockSerial { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int BuildingOffsetTime { get; set; }
        public List<LockEventData> Events { get; set; }
        public int UserId { get; set; }
        public DateTime TimeUtc { get; set; }
    }

    public class StaffVendorRecord
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public AddStaffVendorRequest Request { get; set; }
        public DateTime TimeUtc { get; set; }
    }

    /// <summary>Seed line for access already logged before the start (feeds Glimpse).</summary>
    public class SeedAccess
    {
        public int ReaderId { get; set; }
        public int CardHolderId { get; set; }
        public int MinutesAgo { get; set; }
    }

    /// <summary>
    /// The backend's whole state. The first group of members comes from seed.json; the second is filled by requests.
    /// Handlers run one at a time under Sync; a test reads it after the app's call has returned.
    /// </summary>
    public class State
    {
        [JsonIgnore] public readonly object Sync = new object();

        // Seeded
        public string ServiceUuId { get; set; }
        public string AppLatestVersion { get; set; }
        public List<DeviceAttribute> DeviceAttributes { get; set; } = new List<DeviceAttribute>();
        public List<GetUserPreferences> DefaultPreferences { get; set; } = new List<GetUserPreferences>();
        public List<EnterpriseRecord> Enterprises { get; set; } = new List<EnterpriseRecord>();
        public List<CommunityRecord> Communities { get; set; } = new List<CommunityRecord>();
        public List<ApartmentRecord> Apartments { get; set; } = new List<ApartmentRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<CardholderRecord> Cardholders { get; set; } = new List<CardholderRecord>();
        public List<ReaderRecord> Readers { get; set; } = new List<ReaderRecord>();
        public List<NotificationRecord> Notifications { get; set; } = new List<NotificationRecord>();
        public List<SeedAccess> RecentAccess { get; set; } = new List<SeedAccess>();

        // Filled by requests
        public List<TokenRecord> Tokens { get; set; } = new List<TokenRecord>();
        public List<SentEmail> SentEmails { get; set; } = new List<SentEmail>();
        public List<GuestInformation> Guests { get; set; } = new List<GuestInformation>();
        public List<ServiceRequestRecord> ServiceRequests { get; set; } = new List<ServiceRequestRecord>();
        public Dictionary<int, byte[]> Images { get; set; } = new Dictionary<int, byte[]>();
        public List<DeviceRegistration> DeviceRegistrations { get; set; } = new List<DeviceRegistration>();
        public List<GeofenceReport> GeofenceReports { get; set; } = new List<GeofenceReport>();
        public List<AccessLogEntry> AccessLog { get; set; } = new List<AccessLogEntry>();
        public List<TourAck> TourAcks { get; set; } = new List<TourAck>();
        public List<AuditRecord> Audits { get; set; } = new List<AuditRecord>();
        public List<StaffVendorRecord> StaffVendors { get; set; } = new List<StaffVendorRecord>();

        private int nextId = 1;

        public static State Load(string path)
        {
            var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(path));
            var ids = state.Notifications.Select(n => n.Notification.NotificationId)
                .Concat(state.Cardholders.Select(c => c.CardHolderId))
                .Concat(state.Readers.Select(r => r.ReaderId))
                .Concat(state.Apartments.Select(a => a.ApartmentId))
                .Concat(state.Communities.Select(c => c.CommunityId));
            state.nextId = ids.DefaultIfEmpty(0).Max() + 1;
            foreach (var user in state.Users)
            {
                user.Preferences ??= state.DefaultPreferences.Select(p => new GetUserPreferences { ID = p.ID, Value = p.Value, Name = p.Name }).ToList();
            }
            foreach (var seen in state.RecentAccess)
            {
                var reader = state.Reader(seen.ReaderId);
                state.AccessLog.Add(new AccessLogEntry
                {
                    Kind = "Seed",
                    UserId = state.Cardholder(seen.CardHolderId)?.UserId ?? 0,
                    CardHolderId = seen.CardHolderId,
                    ReaderId = seen.ReaderId,
                    vObjectId = reader?.vObjectID,
                    Success = true,
                    TimeUtc = DateTime.UtcNow.AddMinutes(-seen.MinutesAgo)
                });
            }
            return state;
        }

        public int NextId() => nextId++;

        public UserRecord User(int userId) => Users.FirstOrDefault(u => u.UserId == userId);
        public UserRecord UserByEmail(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
        public CardholderRecord Cardholder(int id) => Cardholders.FirstOrDefault(c => c.CardHolderId == id);
        public CommunityRecord Community(int id) => Communities.FirstOrDefault(c => c.CommunityId == id);
        public ApartmentRecord Apartment(int id) => Apartments.FirstOrDefault(a => a.ApartmentId == id);
        public EnterpriseRecord Enterprise(int id) => Enterprises.FirstOrDefault(e => e.EnterpriseId == id);
        public ReaderRecord Reader(int id) => Readers.FirstOrDefault(r => r.ReaderId == id);
        public TokenRecord Token(string token) => string.IsNullOrWhiteSpace(token) ? null : Tokens.FirstOrDefault(t => t.Token == token.Trim());

        /// <summary>The reader's BLE key for a UTC day, made (a new GUID) the first time it is asked for.</summary>
        public string BleKey(ReaderRecord reader, DateTime utcDate)
        {
            var day = utcDate.ToString("yyyy-MM-dd");
            if (!reader.BleKeys.TryGetValue(day, out var key))
            {
                key = Guid.NewGuid().ToString();
                reader.BleKeys[day] = key;
            }
            return key;
        }

        public string BleKey(int readerId) { lock (Sync) { return BleKey(Reader(readerId), DateTime.UtcNow.Date); } }

        /// <summary>Marks a token revoked: AuthorizeReader then answers TokenStatus.Revoked and other calls refuse it.</summary>
        public void Revoke(string token) { lock (Sync) { var t = Token(token); if (t != null) t.Revoked = true; } }

        /// <summary>Adds a notification to a user's history (what a push would also carry).</summary>
        public NotificationHistory AddNotification(int userId, string subject, string body)
        {
            lock (Sync)
            {
                var n = new NotificationHistory { NotificationId = NextId(), Subject = subject, Body = body, NotificationDate = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") };
                Notifications.Add(new NotificationRecord { UserId = userId, Notification = n });
                return n;
            }
        }

        public static string RandomHex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        public static string RandomDigits(int count) => string.Concat(Enumerable.Range(0, count).Select(_ => RandomNumberGenerator.GetInt32(10)));
    }
}
