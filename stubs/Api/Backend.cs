// Stands in for the DRATETIX backend's REST API: every endpoint the app's managers call, under any host and path prefix.
using System.Globalization;
using System.Security.Cryptography;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace DRATETIX.Api
{
    /// <summary>A running backend: stop it (or dispose it) when done.</summary>
    public sealed class BackendHost : IDisposable
    {
        private readonly WebApplication app;
        private bool stopped;

        internal BackendHost(WebApplication app, string url)
        {
            this.app = app;
            Url = url;
        }

        public string Url { get; }

        public void WaitForShutdown() => app.WaitForShutdown();

        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public void Dispose() => Stop();
    }

    /// <summary>A refusal the app shows: HTTP 200, IsSuccess=false, this Message (and Reply as Data when the app needs one).</summary>
    public class Refusal : Exception
    {
        public Refusal(string message, object reply = null, TokenStatus tokenStatus = TokenStatus.None) : base(message)
        {
            Reply = reply;
            TokenStatus = tokenStatus;
        }

        public object Reply { get; }
        public TokenStatus TokenStatus { get; }
    }

    public class BadRequest : Exception
    {
        public BadRequest(string message) : base(message) { }
    }

    public static class Backend
    {
        public const string TokenHeader = "SecurityToken";
        public const string NoLongerRegistered = "You are no longer registered on this device";
        public const string WrongPin = "Please enter correct PIN.";
        public const string TooManyFriends = "You can not add more than 10 friends and family members.";
        public static readonly TimeSpan TempPinLifetime = TimeSpan.FromMinutes(15);

        /// <summary>The in-memory store of the backend last started.</summary>
        public static State State { get; private set; }

        /// <summary>Loads the seed (seed.json beside the assembly unless a path is given) and starts answering on url.</summary>
        public static BackendHost Start(string url, string seedPath = null)
        {
            seedPath ??= Path.Combine(Path.GetDirectoryName(typeof(Backend).Assembly.Location), "seed.json");
            State = State.Load(seedPath);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            app.Run(Handle);
            app.StartAsync().GetAwaiter().GetResult();
            return new BackendHost(app, url);
        }

        #region Transport

        private static readonly Dictionary<string, Func<Call, object>> Routes = new Dictionary<string, Func<Call, object>>(StringComparer.OrdinalIgnoreCase)
        {
            ["POST ValidateUser"] = ValidateUser,
            ["POST RegisterUser"] = RegisterUser,
            ["POST GetApartmentsCommunities"] = GetApartmentsCommunities,
            ["POST RegisterNewApartment"] = RegisterNewApartment,
            ["POST AuthorizeReader"] = AuthorizeReader,
            ["POST UserInGeofence"] = UserInGeofence,
            ["PUT UpdateDeviceRegistrationId"] = UpdateDeviceRegistrationId,
            ["GET ForgotPin"] = ForgotPin,
            ["POST ValidateTempPin"] = ValidateTempPin,
            ["POST ChangePin"] = ChangePin,
            ["GET GuestList"] = GuestList,
            ["POST AddGuest"] = AddGuest,
            ["POST EditGuestRecords"] = EditGuestRecords,
            ["POST DeleteGuestRecords"] = DeleteGuestRecords,
            ["PUT EditMultipleGuestRecords"] = EditMultipleGuestRecords,
            ["POST AddRequestService"] = AddRequestService,
            ["GET RequestServiceList"] = RequestServiceList,
            ["POST RequestServiceList"] = RequestServiceListNotCached,
            ["PUT EditRequestService"] = EditRequestService,
            ["POST EditRequestService"] = EditRequestServiceWithoutId,
            ["DELETE DeleteRequestService"] = DeleteRequestService,
            ["GET GetNotificationHistory"] = GetNotificationHistory,
            ["POST Glimpse"] = Glimpse,
            ["GET CommunitySettings"] = CommunitySettings,
            ["POST CommunitySettings"] = SelectCommunity,
            ["POST AddStaffVendor"] = AddStaffVendor,
            ["GET Resident"] = Resident,
            ["GET ResidentDetail"] = ResidentDetail,
            ["GET EnterpriseConfiguration"] = EnterpriseConfiguration,
            ["GET UserPreferences"] = UserPreferences,
            ["POST UserPrefernces"] = SetUserPreferences,
            ["POST UnlatchDoor"] = UnlatchDoor,
            ["POST OfflineLockInfo"] = OfflineLockInfo,
            ["POST ReportOfflineAccess"] = ReportOfflineAccess,
            ["POST SyderoKey"] = SyderoKey,
            ["POST SyderoLockTour"] = SyderoLockTour,
            ["POST SyderoLockTourAcknowledgment"] = SyderoLockTourAcknowledgment,
            ["POST AuditLockData"] = AuditLockData,
            ["GET AKReportsList"] = AKReportsList,
        };

        private static async Task Handle(HttpContext http)
        {
            var state = State;
            var segments = (http.Request.Path.Value ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length >= 2 && segments[^2].Equals("images", StringComparison.OrdinalIgnoreCase))
            {
                await ServeImage(http, state, segments[^1]);
                return;
            }
            var name = segments.Length == 0 ? string.Empty : segments[^1];
            if (!Routes.TryGetValue(http.Request.Method + " " + name, out var handler))
            {
                http.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            string body;
            using (var reader = new StreamReader(http.Request.Body))
            {
                body = await reader.ReadToEndAsync();
            }
            object reply;
            try
            {
                lock (state.Sync)
                {
                    reply = handler(new Call(http, body, state));
                }
            }
            catch (Refusal refusal)
            {
                reply = new ServiceResponse<object> { IsSuccess = false, Message = refusal.Message, TokenStatus = refusal.TokenStatus, Data = refusal.Reply };
            }
            catch (Exception ex) when (ex is BadRequest || ex is JsonException)
            {
                http.Response.StatusCode = StatusCodes.Status400BadRequest;
                await http.Response.WriteAsync(ex.Message);
                return;
            }
            http.Response.StatusCode = StatusCodes.Status200OK;
            http.Response.ContentType = "application/json; charset=utf-8";
            await http.Response.WriteAsync(JsonConvert.SerializeObject(reply));
        }

        private static async Task ServeImage(HttpContext http, State state, string file)
        {
            byte[] bytes = null;
            if (file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) && int.TryParse(file[..^4], out var id))
            {
                lock (state.Sync)
                {
                    state.Images.TryGetValue(id, out bytes);
                }
            }
            if (bytes == null)
            {
                http.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            http.Response.ContentType = "image/png";
            await http.Response.Body.WriteAsync(bytes);
        }

        /// <summary>One request: its body, query, own base URL and the caller the token names.</summary>
        private sealed class Call
        {
            public Call(HttpContext http, string body, State state)
            {
                Http = http;
                Body = body;
                State = state;
            }

            public HttpContext Http { get; }
            public string Body { get; }
            public State State { get; }
            public string OwnBaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}";

            public T Read<T>()
            {
                if (string.IsNullOrWhiteSpace(Body))
                    throw new BadRequest("A JSON body is required.");
                var value = JsonConvert.DeserializeObject<T>(Body);
                if (value == null)
                    throw new BadRequest("A JSON body is required.");
                return value;
            }

            public string Query(string name) => Http.Request.Query[name].ToString();

            public Session Auth()
            {
                var token = State.Token(Http.Request.Headers[TokenHeader].ToString());
                if (token == null)
                    throw new Refusal(NoLongerRegistered);
                if (token.Revoked)
                    throw new Refusal(NoLongerRegistered, null, TokenStatus.Revoked);
                var user = State.User(token.UserId);
                if (user == null)
                    throw new Refusal(NoLongerRegistered);
                return new Session(State, token, user);
            }
        }

        /// <summary>What a token reaches: its cardholder (or all the user's for a session token), their apartments and communities.</summary>
        private sealed class Session
        {
            public Session(State s, TokenRecord token, UserRecord user)
            {
                Token = token;
                User = user;
                Cardholders = token.CardHolderId > 0
                    ? s.Cardholders.Where(c => c.CardHolderId == token.CardHolderId).ToList()
                    : s.Cardholders.Where(c => c.UserId == user.UserId).ToList();
                var communityIds = Cardholders.Select(c => c.CommunityId).ToList();
                if (token.CardHolderId == 0 || Cardholders.Any(c => c.ApartmentId == 0))
                    communityIds.AddRange(user.ManagedCommunityIds);
                Communities = communityIds.Distinct().Select(s.Community).Where(c => c != null).ToList();
                Households = new HashSet<string>(Cardholders.Select(Household));
            }

            public TokenRecord Token { get; }
            public UserRecord User { get; }
            public List<CardholderRecord> Cardholders { get; }
            public CardholderRecord Cardholder => Cardholders.FirstOrDefault();
            public List<CommunityRecord> Communities { get; }
            public HashSet<string> Households { get; }
            public bool InCommunity(int communityId) => Communities.Any(c => c.CommunityId == communityId);
        }

        /// <summary>The household a cardholder belongs to: the apartment, or the cardholder alone when it has none.</summary>
        private static string Household(CardholderRecord c) => c == null ? "none" : c.ApartmentId > 0 ? "a" + c.ApartmentId : "c" + c.CardHolderId;

        private static ServiceResponse<T> Ok<T>(T data, string message = "Success") => new ServiceResponse<T> { IsSuccess = true, Message = message, Data = data };

        private static ServiceResponse<string> Done(string message) => Ok(message, message);

        #endregion

        #region Sign-in, PINs, registration

        private static object ValidateUser(Call c)
        {
            var req = c.Read<ValidateUserRequest>();
            var mobile = new string((req.MobileNumber ?? string.Empty).Where(char.IsDigit).ToArray());
            var user = c.State.UserByEmail(req.EmailId);
            if (user == null || user.Mobile != mobile)
                throw new Refusal("We could not find a user with this email address and mobile number.", new ValidateUserResponse());
            SendTempPin(c.State, user);
            var token = NewToken(c.State, user, 0);
            return Ok(new ValidateUserResponse { SecurityToken = token.Token, IsRegistered = user.IsRegistered, UserType = user.UserType });
        }

        private static object RegisterUser(Call c)
        {
            var s = c.Auth();
            var req = c.Read<RegisterUserRequest>();
            CheckTempPin(s.User, req.TemporaryPin);
            if (string.IsNullOrWhiteSpace(req.NewPin))
                throw new Refusal("Please enter a new PIN.");
            var cardholder = c.State.Cardholders.FirstOrDefault(x => x.UserId == s.User.UserId);
            if (cardholder == null)
                throw new Refusal("No card is set up for you yet. Please contact your property manager.");
            s.User.Pin = req.NewPin.Trim();
            s.User.IsRegistered = true;
            s.User.TempPin = null;
            s.User.TempPinIssuedUtc = null;
            if (!string.IsNullOrWhiteSpace(req.DeviceRegistrationID))
                RegisterDevice(c.State, s, req.DeviceRegistrationID);
            return Ok(Registration(c.State, s.User, cardholder, NewToken(c.State, s.User, cardholder.CardHolderId)));
        }

        private static object GetApartmentsCommunities(Call c)
        {
            var s = c.Auth();
            c.Read<GetApartmentsCommunitiesRequest>();
            var user = s.User;
            var own = c.State.Cardholders.Where(x => x.UserId == user.UserId).ToList();
            var pmCard = own.FirstOrDefault(x => x.ApartmentId == 0);
            var data = new GetApartmentsCommunitiesResponse
            {
                PropertyManagerDetails = user.ManagedCommunityIds.Count == 0 ? null : new PropertyManagerDetails
                {
                    CardHolderId = pmCard?.CardHolderId ?? 0,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    MobileNumber = user.Mobile,
                    EmailId = user.Email,
                    ProfileImageUrl = user.ProfileImageUrl,
                    CommunityNumber = c.State.Community(pmCard?.CommunityId ?? user.ManagedCommunityIds[0])?.CommunityNumber
                },
                CommunityList = user.ManagedCommunityIds.Select(c.State.Community).Where(x => x != null).Select(CommunityOf).ToList(),
                ApartmentList = own.Where(x => x.ApartmentId > 0).Select(x => ApartmentOf(c.State, x)).ToList()
            };
            return Ok(data);
        }

        private static object RegisterNewApartment(Call c)
        {
            var s = c.Auth();
            var req = c.Read<RegisterNewApartmentRequest>();
            if (req.UserDetails == null || (req.UserDetails.NewPin ?? string.Empty).Trim() != s.User.Pin)
                throw new Refusal(WrongPin);
            var cardholder = c.State.Cardholder(req.ApartmentCardHolderId);
            if (cardholder == null || cardholder.UserId != s.User.UserId || cardholder.ApartmentId == 0)
                throw new Refusal("This apartment is not registered to you.");
            if (!string.IsNullOrWhiteSpace(req.UserDetails.DeviceRegistrationID))
                RegisterDevice(c.State, s, req.UserDetails.DeviceRegistrationID);
            return Ok(Registration(c.State, s.User, cardholder, NewToken(c.State, s.User, cardholder.CardHolderId)));
        }

        private static object UpdateDeviceRegistrationId(Call c)
        {
            var s = c.Auth();
            var req = c.Read<DeviceRegistrationId>();
            if (string.IsNullOrWhiteSpace(req.RegistrationId))
                throw new Refusal("The device registration id is missing.");
            RegisterDevice(c.State, s, req.RegistrationId);
            return Done("Device registration id updated.");
        }

        private static object ForgotPin(Call c)
        {
            var s = c.Auth();
            SendTempPin(c.State, s.User);
            return Done("A temporary PIN has been sent to your email address.");
        }

        private static object ValidateTempPin(Call c)
        {
            var s = c.Auth();
            var req = c.Read<ValidateTempPinRequest>();
            CheckTempPin(s.User, req.TempPin);
            if (string.IsNullOrWhiteSpace(req.NewPin))
                throw new Refusal("Please enter a new PIN.");
            s.User.Pin = req.NewPin.Trim();
            s.User.TempPin = null;
            s.User.TempPinIssuedUtc = null;
            return Done("PIN successfully changed");
        }

        private class ChangePinRequest
        {
            public string OldPin { get; set; }
            public string NewPin { get; set; }
        }

        private static object ChangePin(Call c)
        {
            var s = c.Auth();
            var req = c.Read<ChangePinRequest>();
            if ((req.OldPin ?? string.Empty).Trim() != s.User.Pin)
                throw new Refusal(WrongPin);
            if (string.IsNullOrWhiteSpace(req.NewPin))
                throw new Refusal("Please enter a new PIN.");
            s.User.Pin = req.NewPin.Trim();
            return Done("PIN successfully changed");
        }

        private static void SendTempPin(State state, UserRecord user)
        {
            user.TempPin = State.RandomDigits(6);
            user.TempPinIssuedUtc = DateTime.UtcNow;
            state.SentEmails.Add(new SentEmail { To = user.Email, TempPin = user.TempPin, TimeUtc = DateTime.UtcNow });
            Console.WriteLine($"[DRATETIX.Api] email to {user.Email}: your temporary PIN is {user.TempPin}");
        }

        private static void CheckTempPin(UserRecord user, string tempPin)
        {
            if (user.TempPin == null || (tempPin ?? string.Empty).Trim() != user.TempPin)
                throw new Refusal(WrongPin);
            if (DateTime.UtcNow - user.TempPinIssuedUtc > TempPinLifetime)
                throw new Refusal("Your temporary PIN has expired. Please tap Resend to get a new one.");
        }

        private static TokenRecord NewToken(State state, UserRecord user, int cardHolderId)
        {
            var token = new TokenRecord { Token = Guid.NewGuid().ToString("N") + State.RandomHex(8), UserId = user.UserId, CardHolderId = cardHolderId, IssuedUtc = DateTime.UtcNow };
            state.Tokens.Add(token);
            return token;
        }

        private static void RegisterDevice(State state, Session s, string registrationId)
        {
            s.User.DeviceRegistrationId = registrationId;
            state.DeviceRegistrations.Add(new DeviceRegistration { UserId = s.User.UserId, Token = s.Token.Token, RegistrationId = registrationId, TimeUtc = DateTime.UtcNow });
        }

        private static RegisterUserResponse Registration(State state, UserRecord user, CardholderRecord card, TokenRecord token)
        {
            var community = state.Community(card.CommunityId);
            var enterprise = state.Enterprise(community?.EnterpriseId ?? 0);
            return new RegisterUserResponse
            {
                SecurityToken = token.Token,
                VirtualCard = card.VirtualCard,
                Pin = int.TryParse(user.Pin, out var pin) ? pin : 0,
                CardholderDetails = new CardholderDetails
                {
                    CardHolderId = card.CardHolderId,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    ProfileImageUrl = user.ProfileImageUrl,
                    MobileNumber = user.Mobile,
                    EmailId = user.Email,
                    CommunityNumber = community?.CommunityNumber,
                    BuildingId = card.CommunityId,
                    ResidentType = card.ResidentType,
                    InstId = card.ApartmentId > 0 ? card.ApartmentId : card.CommunityId,
                    OwnerInstId = card.CommunityId,
                    EnterpriseId = enterprise?.EnterpriseId ?? 0,
                    EnterpriseName = enterprise?.Name,
                    AppLatestVersion = state.AppLatestVersion
                },
                CardDetails = new CardDetails { CardId = card.CardId, ExternalNumber = card.ExternalNumber, VirtualCard = card.VirtualCard }
            };
        }

        #endregion

        #region Readers, geofence, remote unlock

        private static object AuthorizeReader(Call c)
        {
            var s = c.Auth();
            c.Read<AuthorizeReaderRequest>();
            var today = DateTime.UtcNow.Date;
            var assignedTo = new HashSet<int>(s.Cardholders.Select(x => x.CardHolderId));
            var residentCard = s.Cardholders.FirstOrDefault(x => x.ApartmentId > 0);
            var pmCard = s.Cardholders.FirstOrDefault(x => x.ApartmentId == 0);
            var readers = c.State.Readers.Where(r => s.InCommunity(r.CommunityId)).Select(r => new ReaderDetails
            {
                ReaderId = r.ReaderId,
                ReaderType = r.ReaderType,
                CompanyID = r.CompanyID,
                IsAssigned = r.AssignedCardHolderIds.Any(assignedTo.Contains),
                ValidKeys = new List<ValidKey> { new ValidKey { BleKey = c.State.BleKey(r, today), ValidDate = today.ToString("yyyy-MM-dd") } },
                PresenceRssi = r.PresenceRssi,
                FastScanRssi = r.FastScanRssi,
                ActionRssi = r.ActionRssi,
                Sensitivity = r.Sensitivity,
                BLEOfflineGuid = r.BLEOfflineGuid,
                NCBLEIntentRequired = r.NCBLEIntentRequired,
                vObjectID = r.vObjectID,
                BuildingId = r.CommunityId,
                Description = r.Description,
                ReaderDesignator = r.ReaderDesignator,
                SerialNumber = r.SerialNumber
            }).ToList();
            var data = new AuthorizeReaderResponse
            {
                ServiceUuId = c.State.ServiceUuId,
                CommunityList = s.Communities.Select(CommunityOf).ToList(),
                ReaderDetails = readers,
                DeviceAttributeList = c.State.DeviceAttributes,
                EnterpriseSubscriptionList = s.Communities.Select(x => x.EnterpriseId).Distinct().Select(c.State.Enterprise)
                    .Where(e => e != null).SelectMany(e => e.Subscriptions).ToList(),
                ModulePermissionList = new List<ModulePermission>(),
                ResidentDetails = residentCard == null ? null : ResidentOf(c.State, residentCard),
                PropertyManager = pmCard == null || s.User.ManagedCommunityIds.Count == 0 ? null : ManagerOf(c.State, s.User, pmCard)
            };
            return Ok(data);
        }

        private static object UserInGeofence(Call c)
        {
            var s = c.Auth();
            var req = c.Read<UserInGeofenceRequest>();
            c.State.GeofenceReports.Add(new GeofenceReport
            {
                UserId = s.User.UserId,
                TokenList = req.TokenList ?? new List<string>(),
                BuildingIdList = req.BuildingIdList ?? new List<int>(),
                TimeUtc = DateTime.UtcNow
            });
            return Ok(true);
        }

        private static object UnlatchDoor(Call c)
        {
            var s = c.Auth();
            var req = c.Read<UnlatchDoorRequest>();
            var reader = c.State.Reader(req.ReaderId);
            if (reader == null || !s.InCommunity(reader.CommunityId))
                throw new Refusal("This door is not known.");
            var card = s.Cardholders.FirstOrDefault(x => reader.AssignedCardHolderIds.Contains(x.CardHolderId));
            c.State.AccessLog.Add(new AccessLogEntry
            {
                Kind = "UnlatchDoor",
                UserId = s.User.UserId,
                CardHolderId = card?.CardHolderId ?? s.Cardholder?.CardHolderId ?? 0,
                ReaderId = reader.ReaderId,
                vObjectId = reader.vObjectID,
                Success = card != null,
                TimeUtc = DateTime.UtcNow
            });
            if (card == null)
                throw new Refusal("You are not authorized to open this door.");
            return Done($"{reader.Description} unlocked.");
        }

        #endregion

        #region Guests

        private static bool IsUpcoming(GuestInformation g)
        {
            return string.IsNullOrWhiteSpace(g.DepartureDate)
                || !DateTime.TryParse(g.DepartureDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var departure)
                || departure >= DateTime.Now;
        }

        private static List<GuestInformation> GuestsOf(State state, Session s) =>
            state.Guests.Where(g => s.Households.Contains(Household(state.Cardholder(g.AddedBy)))).ToList();

        private static object GuestList(Call c)
        {
            var s = c.Auth();
            var guests = GuestsOf(c.State, s);
            foreach (var g in guests)
                g.IsUpcoming = IsUpcoming(g);
            return Ok(new GuestResponse
            {
                GuestDetailsList = guests,
                MultipleScheduleTime = guests.SelectMany(g => g.GuestMultipleScheduleTime ?? new List<GuestMultipleScheduleTime>()).ToList()
            });
        }

        private static object AddGuest(Call c)
        {
            var s = c.Auth();
            var req = c.Read<AddGuestRequest>();
            var people = req.GuestDetails ?? new List<UserBasicInformation>();
            if (people.Count == 0)
                throw new Refusal("Please add at least one person.");
            var card = s.Cardholder ?? throw new Refusal("No card is set up for you yet. Please contact your property manager.");
            if (req.GuestType == GuestType.FF && GuestsOf(c.State, s).Count(g => g.GuestType == GuestType.FF) + people.Count > 10)
                throw new Refusal(TooManyFriends);
            foreach (var person in people)
            {
                c.State.Guests.Add(new GuestInformation
                {
                    GuestId = c.State.NextId(),
                    FirstName = person.FirstName,
                    LastName = person.LastName,
                    Mobile = person.MobileNumber,
                    EmailId = person.EmailId,
                    ArrivalDate = req.ArrivalDateTime,
                    DepartureDate = req.DepartureDateTime,
                    Recurring = req.Recurring ?? new List<Days>(),
                    IsPrivate = req.IsPrivate,
                    NotifyAtCheckIn = req.NotifyAtCheckIn,
                    GuestType = req.GuestType,
                    Notes = req.Notes,
                    AddedBy = card.CardHolderId,
                    GuestMultipleScheduleTime = req.MultipleScheduleTime ?? new List<GuestMultipleScheduleTime>()
                });
            }
            return Done("Record saved.");
        }

        private static GuestInformation OwnedGuest(State state, Session s, int guestId) =>
            GuestsOf(state, s).FirstOrDefault(g => g.GuestId == guestId) ?? throw new Refusal("This record was not found.");

        private static object EditGuestRecords(Call c)
        {
            var s = c.Auth();
            var req = c.Read<EditGuestRequest>();
            var guest = OwnedGuest(c.State, s, req.GuestId);
            guest.FirstName = req.FirstName;
            guest.LastName = req.LastName;
            guest.Mobile = req.MobileNumber;
            guest.EmailId = req.EmailId;
            guest.ArrivalDate = req.ArrivalDateTime;
            guest.DepartureDate = req.DepartureDateTime;
            guest.Recurring = req.Recurring ?? new List<Days>();
            guest.IsPrivate = req.IsPrivate;
            guest.NotifyAtCheckIn = req.NotifyAtCheckIn;
            guest.GuestType = req.GuestType;
            guest.Notes = req.Notes;
            if (req.MultipleScheduleTime != null)
                guest.GuestMultipleScheduleTime = req.MultipleScheduleTime;
            return Done("Record saved.");
        }

        private static object DeleteGuestRecords(Call c)
        {
            var s = c.Auth();
            var req = c.Read<SoloRequest<int>>();
            c.State.Guests.Remove(OwnedGuest(c.State, s, req.RequestData));
            return Done("Record deleted.");
        }

        private static object EditMultipleGuestRecords(Call c)
        {
            var s = c.Auth();
            var req = c.Read<EditMultipleGuestRequest>();
            var guests = (req.GuestIdList ?? new List<int>()).Select(id => OwnedGuest(c.State, s, id)).ToList();
            if (guests.Count == 0)
                throw new Refusal("Please select atleast one visitor !");
            foreach (var guest in guests)
            {
                guest.ArrivalDate = req.ArrivalDateTime;
                guest.DepartureDate = req.DepartureDateTime;
            }
            return Done("Records saved.");
        }

        #endregion

        #region Service requests

        private static DateTime NowToMs()
        {
            var now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        }

        private static string Stamp(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);

        private static DateTime? ParseUtc(string text) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var t) ? t : (DateTime?)null;

        private static List<string> StoreImages(Call c, List<string> base64List)
        {
            var urls = new List<string>();
            foreach (var base64 in base64List ?? new List<string>())
            {
                if (string.IsNullOrWhiteSpace(base64))
                    continue;
                byte[] bytes;
                try
                {
                    bytes = Convert.FromBase64String(base64);
                }
                catch (FormatException)
                {
                    throw new BadRequest("An image is not valid Base64.");
                }
                var id = c.State.NextId();
                c.State.Images[id] = bytes;
                urls.Add($"{c.OwnBaseUrl}/images/{id}.png");
            }
            return urls;
        }

        private static List<ServiceRequestRecord> RequestsOf(State state, Session s) =>
            state.ServiceRequests.Where(r => s.Households.Contains(Household(state.Cardholder(r.OwnerCardHolderId)))).ToList();

        private static object AddRequestService(Call c)
        {
            var s = c.Auth();
            var req = c.Read<RequestServiceRequest>();
            if (string.IsNullOrWhiteSpace(req.Title) || string.IsNullOrWhiteSpace(req.Description))
                throw new Refusal("Please enter a subject heading and a description.");
            var card = s.Cardholder ?? throw new Refusal("No card is set up for you yet. Please contact your property manager.");
            var now = NowToMs();
            c.State.ServiceRequests.Add(new ServiceRequestRecord
            {
                OwnerCardHolderId = card.CardHolderId,
                UpdatedUtc = now,
                Request = new RequestService
                {
                    RequestId = c.State.NextId(),
                    RaisedBy = s.User.FullName,
                    Title = req.Title,
                    Description = req.Description,
                    DateTime = Stamp(now),
                    ServiceRequestStatus = "Open",
                    ImageUrl = StoreImages(c, req.ImageBase64StringList)
                }
            });
            return Done("Your service request has been successfully submitted.");
        }

        private static object RequestServiceList(Call c)
        {
            var s = c.Auth();
            var since = ParseUtc(c.Query("lastUpdateDateTime"));
            var list = RequestsOf(c.State, s).Where(r => since == null || r.UpdatedUtc > since.Value)
                .OrderByDescending(r => r.UpdatedUtc).Select(r => r.Request).ToList();
            return Ok(new RequestServiceResponse { RequestServiceList = list });
        }

        /// <summary>POST RequestServiceList {RequestData: ids the app holds}: the live requests it does not hold yet.</summary>
        private static object RequestServiceListNotCached(Call c)
        {
            var s = c.Auth();
            var held = new HashSet<int>(c.Read<SoloRequest<List<int>>>().RequestData ?? new List<int>());
            var list = RequestsOf(c.State, s).Where(r => !held.Contains(r.Request.RequestId) && r.Request.ServiceRequestStatus != "Deleted")
                .Select(r => r.Request).ToList();
            return Ok(new RequestServiceResponse { RequestServiceList = list });
        }

        private static ServiceRequestRecord OwnedRequest(State state, Session s, int id) =>
            RequestsOf(state, s).FirstOrDefault(r => r.Request.RequestId == id && r.Request.ServiceRequestStatus != "Deleted")
            ?? throw new Refusal("This service request was not found.");

        private static object EditRequestService(Call c)
        {
            var s = c.Auth();
            var req = c.Read<EditRequestServiceRequest>();
            var record = OwnedRequest(c.State, s, req.MessageID);
            var body = req.ServiceRequest ?? throw new BadRequest("ServiceRequest is required.");
            if (string.IsNullOrWhiteSpace(body.Title) || string.IsNullOrWhiteSpace(body.Description))
                throw new Refusal("Please enter a subject heading and a description.");
            foreach (var url in record.Request.ImageUrl)
            {
                var file = url.Substring(url.LastIndexOf('/') + 1);
                if (int.TryParse(Path.GetFileNameWithoutExtension(file), out var imageId))
                    c.State.Images.Remove(imageId);
            }
            record.UpdatedUtc = NowToMs();
            record.Request.Title = body.Title;
            record.Request.Description = body.Description;
            record.Request.ImageUrl = StoreImages(c, body.ImageBase64StringList);
            record.Request.DateTime = Stamp(record.UpdatedUtc);
            return Done("Your service request has been updated.");
        }

        /// <summary>POST EditRequestService carries no request id, so it can name no request to edit.</summary>
        private static object EditRequestServiceWithoutId(Call c)
        {
            c.Auth();
            c.Read<RequestServiceRequest>();
            throw new Refusal("Please choose the service request to edit.");
        }

        private static object DeleteRequestService(Call c)
        {
            var s = c.Auth();
            var record = OwnedRequest(c.State, s, c.Read<SoloRequest<int>>().RequestData);
            record.UpdatedUtc = NowToMs();
            record.Request.ServiceRequestStatus = "Deleted";
            record.Request.DateTime = Stamp(record.UpdatedUtc);
            return Done("Your service request has been deleted.");
        }

        #endregion

        #region Notifications, preferences, configuration, Glimpse

        private static object GetNotificationHistory(Call c)
        {
            var s = c.Auth();
            var since = ParseUtc(c.Query("lastUpdateDateTime"));
            var list = c.State.Notifications.Where(n => n.UserId == s.User.UserId)
                .Where(n => since == null || ParseUtc(n.Notification.NotificationDate) > since.Value)
                .Select(n => n.Notification).OrderByDescending(n => n.NotificationDate).ToList();
            return Ok(new NotificationHistoryResponse { NotificationHistoryList = list });
        }

        private static object Glimpse(Call c)
        {
            var s = c.Auth();
            var req = c.Read<GlimpseRequest>();
            var duration = req.Duration > 0 ? req.Duration : 120;
            var interval = req.Interval > 0 ? req.Interval : 15;
            var end = NowToMs();
            var start = end.AddMinutes(-duration);
            var known = new HashSet<int>(c.State.Readers.Where(r => r.vObjectID.HasValue && s.InCommunity(r.CommunityId)).Select(r => r.vObjectID.Value));
            var data = new GlimpseResponse();
            foreach (var id in (req.vObjectIds ?? new List<int>()).Where(known.Contains).Distinct())
            {
                var item = new GlimpseData { vObjectId = id };
                for (var from = start; from < end; from = from.AddMinutes(interval))
                {
                    var to = from.AddMinutes(interval);
                    item.GlimpseInfoList.Add(new GlimpseInfo
                    {
                        StartTime = from,
                        EndTime = to,
                        UserCount = c.State.AccessLog.Where(a => a.Success && a.vObjectId == id && a.TimeUtc >= from && a.TimeUtc < to)
                            .Select(a => a.CardHolderId).Distinct().Count()
                    });
                }
                data.GlimpseDataList.Add(item);
            }
            return Ok(data);
        }

        /// <summary>The communities a companyId names (a community or an enterprise id) within the token's reach.</summary>
        private static List<CommunityRecord> CompanyCommunities(Call c, Session s, string companyId)
        {
            int.TryParse(companyId, out var id);
            var list = s.Communities.Where(x => x.CommunityId == id || x.EnterpriseId == id).ToList();
            if (list.Count == 0)
                throw new Refusal("You are not authorized for this company.");
            return list;
        }

        private static object CommunitySettings(Call c)
        {
            var s = c.Auth();
            var communities = CompanyCommunities(c, s, c.Query("companyId"));
            return Ok(new CommunitySettingsResponse
            {
                AuxFieldList = new List<AuxField>(),
                AccessProfilePermissionList = communities.SelectMany(x => x.AccessProfiles).ToList()
            });
        }

        /// <summary>POST CommunitySettings {RequestData: CommunityId}: whether the token reaches that community.</summary>
        private static object SelectCommunity(Call c)
        {
            var s = c.Auth();
            var id = c.Read<SoloRequest<int>>().RequestData;
            if (!s.InCommunity(id))
                throw new Refusal("You are not authorized for this community.", false);
            return Ok(true);
        }

        private static object AddStaffVendor(Call c)
        {
            var s = c.Auth();
            var req = c.Read<AddStaffVendorRequest>();
            if (string.IsNullOrWhiteSpace(req.FirstName) || string.IsNullOrWhiteSpace(req.LastName) || string.IsNullOrWhiteSpace(req.EmailId))
                throw new Refusal("Please enter the first name, last name and email address.");
            CompanyCommunities(c, s, req.InstId.ToString());
            req.StaffVendorId = c.State.NextId();
            c.State.StaffVendors.Add(new StaffVendorRecord { Id = req.StaffVendorId, UserId = s.User.UserId, Request = req, TimeUtc = DateTime.UtcNow });
            return Done($"{req.Category} saved.");
        }

        private static object Resident(Call c)
        {
            var s = c.Auth();
            var ids = new HashSet<int>(CompanyCommunities(c, s, c.Query("companyId")).Select(x => x.CommunityId));
            var list = c.State.Cardholders.Where(x => x.ApartmentId > 0 && ids.Contains(x.CommunityId)).Select(x =>
            {
                var user = c.State.User(x.UserId);
                return new Resident
                {
                    CardHolderId = x.CardHolderId,
                    FirstName = user?.FirstName,
                    LastName = user?.LastName,
                    MobileNumber = user?.Mobile,
                    EmailId = user?.Email,
                    ProfileImageUrl = user?.ProfileImageUrl,
                    CommunityNumber = c.State.Community(x.CommunityId)?.CommunityNumber,
                    BuildingId = x.CommunityId,
                    ResidentType = x.ResidentType,
                    ApartmentName = c.State.Apartment(x.ApartmentId)?.Name
                };
            }).ToList();
            return Ok(new ResidentListResponse { ResidentList = list });
        }

        private static object ResidentDetail(Call c)
        {
            var s = c.Auth();
            int.TryParse(c.Query("residentId"), out var id);
            var card = c.State.Cardholder(id);
            if (card == null || card.ApartmentId == 0 || !s.InCommunity(card.CommunityId))
                throw new Refusal("This resident was not found.");
            return Ok(new ResidentDetailsResponse { ResidentDetails = ResidentOf(c.State, card) });
        }

        private static object EnterpriseConfiguration(Call c)
        {
            var s = c.Auth();
            int.TryParse(c.Query("enterpriseId"), out var id);
            var reachable = s.Communities.Select(x => x.EnterpriseId).Distinct().ToList();
            if (id == 0)
                id = reachable.FirstOrDefault();
            var enterprise = reachable.Contains(id) ? c.State.Enterprise(id) : null;
            if (enterprise == null)
                throw new Refusal("You are not authorized for this enterprise.");
            return Ok(new EnterpriseConfigurationResponse { EnterpriseConfigurations = enterprise.Configurations });
        }

        private static object UserPreferences(Call c)
        {
            var s = c.Auth();
            return Ok(new UserPreferencesResponse { UserPreferencesList = s.User.Preferences });
        }

        private static object SetUserPreferences(Call c)
        {
            var s = c.Auth();
            var req = c.Read<UserPreferncesRequest>();
            foreach (var pref in req.UserPreferences ?? new List<UserPreferences>())
            {
                var kept = s.User.Preferences.FirstOrDefault(p => p.ID == pref.ID);
                if (kept == null)
                {
                    kept = new GetUserPreferences { ID = pref.ID, Name = c.State.DefaultPreferences.FirstOrDefault(p => p.ID == pref.ID)?.Name ?? $"Preference {pref.ID}" };
                    s.User.Preferences.Add(kept);
                }
                kept.Value = pref.Value;
            }
            return Ok(new UserPreferencesResponse { UserPreferencesList = s.User.Preferences }, "Preferences saved.");
        }

        #endregion

        #region Offline locks: unlock, access report, keys, tour, audit

        private static ReaderRecord FindLock(State state, string serial, int instId) =>
            state.Readers.FirstOrDefault(r => r.IsOfflineLock && string.Equals(r.SerialNumber, serial?.Trim(), StringComparison.OrdinalIgnoreCase)
                && (instId == r.CompanyID || instId == r.CommunityId));

        private static ReaderRecord ManagedLock(State state, Session s, string serial, int instId)
        {
            var reader = FindLock(state, serial, instId) ?? throw new Refusal("This lock is not known.", null);
            if (!s.InCommunity(reader.CommunityId))
                throw new Refusal("You are not authorized to configure this lock.");
            return reader;
        }

        private static byte[] SerialBytes(string serial)
        {
            var bytes = new byte[8];
            byte[] raw;
            try
            {
                raw = Convert.FromHexString(serial ?? string.Empty);
            }
            catch (FormatException)
            {
                raw = System.Text.Encoding.ASCII.GetBytes(serial ?? string.Empty);
            }
            Array.Copy(raw, bytes, Math.Min(8, raw.Length));
            return bytes;
        }

        private static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        private static byte[] BigEndian(long value, int size)
        {
            var bytes = new byte[size];
            for (var i = size - 1; i >= 0; i--, value >>= 8)
                bytes[i] = (byte)value;
            return bytes;
        }

        /// <summary>
        /// A 48-byte server command, in the clear (the app encrypts it with TempKey before sending it):
        /// [0] 01 unlock, 02 reset, 03 unlock after a sequence reset; [1..8] lock serial; [9..24] Duid (virtual card);
        /// [25..28] UTC unix seconds; [29..32] cardholder id; [33..40] key counter (all big-endian); the rest zero.
        /// </summary>
        private static string ServerCommand(byte code, ReaderRecord reader, byte[] duid, int cardHolderId)
        {
            var command = new byte[48];
            command[0] = code;
            SerialBytes(reader.SerialNumber).CopyTo(command, 1);
            duid.CopyTo(command, 9);
            BigEndian(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 4).CopyTo(command, 25);
            BigEndian(cardHolderId, 4).CopyTo(command, 29);
            BigEndian(reader.Counter, 8).CopyTo(command, 33);
            return Hex(command);
        }

        /// <summary>
        /// The 96-byte security token: AES-256-CBC (zero IV, no padding) under the lock's SiteKey of
        /// Duid(16) | TempKey(32) | counter(8) | cardholder id(4) | zeros, so the lock can recover the TempKey
        /// (the layout the app's BleUtilities.GenerateSecurityToken makes for a manager).
        /// </summary>
        private static string SecurityToken(ReaderRecord reader, byte[] duid, int cardHolderId)
        {
            var plain = new byte[96];
            duid.CopyTo(plain, 0);
            Convert.FromHexString(reader.TempKey).CopyTo(plain, 16);
            BigEndian(reader.Counter, 8).CopyTo(plain, 48);
            BigEndian(cardHolderId, 4).CopyTo(plain, 56);
            using var aes = Aes.Create();
            aes.Key = Convert.FromHexString(reader.SiteKey);
            return Hex(aes.EncryptCbc(plain, new byte[16], PaddingMode.None));
        }

        /// <summary>Hands out a fresh TempKey and moves the lock's key counter on.</summary>
        private static void NextKey(ReaderRecord reader, int increment)
        {
            reader.SiteKey ??= State.RandomHex(32);
            reader.Counter += Math.Max(1, increment);
            reader.TempKey = State.RandomHex(32);
        }

        private static object OfflineLockInfo(Call c)
        {
            var s = c.Auth();
            var req = c.Read<UnlockInfoRequest>();
            var reader = FindLock(c.State, req.LockSerial, req.LockOwnerInstId) ?? throw new Refusal("This lock is not known.");
            var card = s.Cardholders.FirstOrDefault(x => reader.AssignedCardHolderIds.Contains(x.CardHolderId)
                && (string.IsNullOrWhiteSpace(req.VirtualCard) || (Guid.TryParse(req.VirtualCard, out var vc) && Guid.TryParse(x.VirtualCard, out var own) && vc == own)));
            if (card == null)
                throw new Refusal("You are not authorized to open this lock.");
            NextKey(reader, 1);
            var duid = Guid.Parse(card.VirtualCard).ToString("n");
            var duidBytes = Convert.FromHexString(duid);
            return Ok(new UnlockOfflineLockResponse
            {
                Duid = duid,
                TempKey = reader.TempKey,
                SyderoSecurityToken = SecurityToken(reader, duidBytes, card.CardHolderId),
                UnlockServerCommand = ServerCommand(0x01, reader, duidBytes, card.CardHolderId),
                ResetServerCommand = ServerCommand(0x02, reader, duidBytes, card.CardHolderId),
                UnlockServerCommandSeq0 = ServerCommand(0x03, reader, duidBytes, card.CardHolderId)
            });
        }

        private static object ReportOfflineAccess(Call c)
        {
            var s = c.Auth();
            var req = c.Read<ReportableRequest>();
            var vObjectId = (int)(((uint)req.Major << 16) | req.Minor);
            var reader = c.State.Readers.FirstOrDefault(r => r.IsOfflineLock && string.Equals(r.SerialNumber, req.LockSerial, StringComparison.OrdinalIgnoreCase))
                ?? c.State.Readers.FirstOrDefault(r => r.vObjectID == vObjectId);
            var cardHolderId = req.CardholderDetails?.CardHolderId ?? 0;
            if (!s.Cardholders.Any(x => x.CardHolderId == cardHolderId))
                cardHolderId = s.Cardholder?.CardHolderId ?? 0;
            c.State.AccessLog.Add(new AccessLogEntry
            {
                Kind = "OfflineAccess",
                UserId = s.User.UserId,
                CardHolderId = cardHolderId,
                ReaderId = reader?.ReaderId ?? 0,
                vObjectId = reader?.vObjectID ?? vObjectId,
                LockSerial = req.LockSerial,
                Success = req.EntryLockoutCode == EntryLockoutCode.None,
                EntryLockoutCode = req.EntryLockoutCode,
                DeviceTime = req.DeviceTime,
                TimeUtc = DateTime.UtcNow
            });
            return Ok(new ResponseBase { IsSuccess = true, Message = "Access recorded." });
        }

        private static object SyderoKey(Call c)
        {
            var s = c.Auth();
            var req = c.Read<SyderoKeyRequest>();
            ReaderRecord reader;
            try
            {
                reader = ManagedLock(c.State, s, req.SerialNumber, req.InstId);
            }
            catch (Refusal refusal)
            {
                throw new Refusal(refusal.Message, new SyderoKeyResponse());
            }
            NextKey(reader, req.CounterIncrement);
            return Ok(new SyderoKeyResponse { SiteKey = reader.SiteKey, IsResidential = reader.IsResidential, TempKey = reader.TempKey, Counter = reader.Counter });
        }

        private static ulong Stamp14(DateTime t) => ulong.Parse(t.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));

        private static object SyderoLockTour(Call c)
        {
            var s = c.Auth();
            var req = c.Read<SyderoLockTourRequest>();
            var reader = ManagedLock(c.State, s, req.LockSerialNumber, req.InstId);
            if (reader.TempKey == null)
                NextKey(reader, 1);
            var records = reader.AssignedCardHolderIds.Select(c.State.Cardholder).Where(x => x != null).Select(x =>
            {
                var from = ParseUtc(x.MoveInDate) ?? DateTime.UtcNow.Date;
                var to = ParseUtc(x.MoveOutDate) ?? from.AddYears(10);
                return new SyderoLockTour
                {
                    CrSch = new List<int> { 1 },
                    UsrID = x.CardHolderId,
                    AdaEn = 0,
                    ActDtTm = Stamp14(from),
                    ExpDtTm = Stamp14(to),
                    Fnctn = "Unlock",
                    PrimeCr = Guid.Parse(x.VirtualCard).ToString("n"),
                    PrCrTyp = "BLE",
                    ScndCr = x.ExternalNumber,
                    ScndCrTyp = "Card"
                };
            }).ToList();
            return Ok(new SyderoLockTourResponse { SyderoLockTourList = records, TempKey = reader.TempKey });
        }

        private static object SyderoLockTourAcknowledgment(Call c)
        {
            var s = c.Auth();
            var req = c.Read<SyderoLockTourAcknowledgmentRequest>();
            var reader = ManagedLock(c.State, s, req.LockSerialNumber, req.InstId);
            reader.Configured = true;
            c.State.TourAcks.Add(new TourAck { LockSerial = reader.SerialNumber, InstId = req.InstId, UserId = s.User.UserId, TimeUtc = DateTime.UtcNow });
            return Ok(true);
        }

        private static object AuditLockData(Call c)
        {
            var s = c.Auth();
            var req = c.Read<AuditLockDataRequest>();
            var reader = c.State.Readers.FirstOrDefault(r => r.IsOfflineLock && string.Equals(r.SerialNumber, req.LockSerial, StringComparison.OrdinalIgnoreCase));
            if (reader == null || !s.InCommunity(reader.CommunityId))
                throw new Refusal("This lock is not known.", false);
            c.State.Audits.Add(new AuditRecord
            {
                LockSerial = reader.SerialNumber,
                Major = req.Major,
                Minor = req.Minor,
                BuildingOffsetTime = req.BuildingOffsetTime,
                Events = req.LockEventDataList ?? new List<LockEventData>(),
                UserId = s.User.UserId,
                TimeUtc = DateTime.UtcNow
            });
            return Ok(true);
        }

        #endregion

        #region Apartment keys report

        private static object AKReportsList(Call c)
        {
            var s = c.Auth();
            var today = DateTime.UtcNow.Date;
            var apartments = new HashSet<int>(s.Cardholders.Where(x => x.ApartmentId > 0).Select(x => x.ApartmentId));
            var keys = c.State.Cardholders.Where(x => apartments.Contains(x.ApartmentId) && (ParseUtc(x.MoveOutDate) ?? DateTime.MaxValue) >= today)
                .Select(x =>
                {
                    var user = c.State.User(x.UserId);
                    return new ApartmentKeys
                    {
                        CardHolderId = x.CardHolderId,
                        FirstName = user?.FirstName,
                        LastName = user?.LastName,
                        MobileNumber = user?.Mobile,
                        EmailId = user?.Email,
                        UserType = "Resident",
                        ValidityFrom = x.MoveInDate,
                        ValidityTo = x.MoveOutDate
                    };
                }).ToList();
            keys.AddRange(GuestsOf(c.State, s).Where(g => c.State.Cardholder(g.AddedBy)?.ApartmentId > 0 && IsUpcoming(g)).Select(g => new ApartmentKeys
            {
                CardHolderId = g.AddedBy,
                FirstName = g.FirstName,
                LastName = g.LastName,
                MobileNumber = g.Mobile,
                EmailId = g.EmailId,
                UserType = g.GuestType == GuestType.FF ? "Friends & Family" : "Visitor",
                ValidityFrom = g.ArrivalDate,
                ValidityTo = g.DepartureDate
            }));
            return Ok(new ApartmentKeysResponse { ApartmentKeysList = keys });
        }

        #endregion

        #region Entity shapes

        private static Community CommunityOf(CommunityRecord x) => new Community
        {
            CommunityID = x.CommunityId,
            CommunityNumber = x.CommunityNumber,
            CommunityAddress = x.Address,
            Latitude = x.Latitude,
            Longitude = x.Longitude,
            IosRadius = x.IosRadius,
            AndroidRadius = x.AndroidRadius,
            BuildingID = x.CommunityId.ToString(CultureInfo.InvariantCulture)
        };

        private static ApartmentDetails ApartmentOf(State state, CardholderRecord x)
        {
            var user = state.User(x.UserId);
            var community = state.Community(x.CommunityId);
            return new ApartmentDetails
            {
                CardHolderId = x.CardHolderId,
                FirstName = user?.FirstName,
                LastName = user?.LastName,
                MobileNumber = user?.Mobile,
                EmailId = user?.Email,
                ProfileImageUrl = user?.ProfileImageUrl,
                ApartmentId = x.ApartmentId,
                ApartmentName = state.Apartment(x.ApartmentId)?.Name,
                MoveInDate = x.MoveInDate,
                MoveOutDate = x.MoveOutDate,
                ResidentType = x.ResidentType,
                CommunityId = x.CommunityId,
                CommunityName = community?.Address,
                CommunityNumber = community?.CommunityNumber
            };
        }

        private static ResidentUser ResidentOf(State state, CardholderRecord x)
        {
            var user = state.User(x.UserId);
            var community = state.Community(x.CommunityId);
            var household = Household(x);
            return new ResidentUser
            {
                CardHolderId = x.CardHolderId,
                FirstName = user?.FirstName,
                LastName = user?.LastName,
                ProfileImageUrl = user?.ProfileImageUrl,
                MobileNumber = user?.Mobile,
                EmailId = user?.Email,
                CommunityNumber = community?.CommunityNumber,
                BuildingId = x.CommunityId,
                ResidentType = x.ResidentType,
                ApartmentName = state.Apartment(x.ApartmentId)?.Name,
                ApartmentId = x.ApartmentId,
                MoveInDate = x.MoveInDate,
                MoveOutDate = x.MoveOutDate,
                FriendsAndFamily = state.Guests.Count(g => g.GuestType == GuestType.FF && Household(state.Cardholder(g.AddedBy)) == household),
                Pets = state.Apartment(x.ApartmentId)?.Pets ?? 0,
                CommunityName = community?.Address,
                CommunityId = x.CommunityId,
                AppLatestVersion = state.AppLatestVersion,
                ExternalNumber = x.ExternalNumber,
                ParentInstID = community?.EnterpriseId ?? 0
            };
        }

        private static PropertyManager ManagerOf(State state, UserRecord user, CardholderRecord x)
        {
            var community = state.Community(x.CommunityId);
            return new PropertyManager
            {
                CardHolderId = x.CardHolderId,
                FirstName = user.FirstName,
                LastName = user.LastName,
                ProfileImageUrl = user.ProfileImageUrl,
                MobileNumber = user.Mobile,
                EmailId = user.Email,
                CommunityNumber = community?.CommunityNumber,
                BuildingId = x.CommunityId,
                ResidentType = x.ResidentType,
                CommunityName = community?.Address,
                CommunityId = x.CommunityId,
                AppLatestVersion = state.AppLatestVersion,
                ExternalNumber = x.ExternalNumber,
                ParentInstID = community?.EnterpriseId ?? 0
            };
        }

        #endregion
    }
}
