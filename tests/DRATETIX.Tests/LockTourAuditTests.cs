using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Acr.UserDialogs;
using Android.App;
using Android.Bluetooth;
using DRATETIX.Portable;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>Configuring a lock (a tour) and auditing a lock by the property manager, with the lock in range.</summary>
    public class LockTourAuditTests : IDisposable
    {
        const string Serial = "00A1B2C3D4E5F601";
        OfflineLock door;

        // Where the app keeps audits it could not upload.
        static string Personal => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public void Dispose()
        {
            if (door != null)
            {
                AndroidHost.TakeOutOfRange(door);
            }
        }

        [Fact]
        public void TheManagerConfiguresTheLockInRangeAndTheBackendMarksItConfigured()
        {
            using (var app = new AppHarness())
            {
                var locks = LocksInRange(app);
                Assert.Equal("A-101 Door Lock", locks.NoTourDoors.Single().Description);

                var progress = Confirm(app, () => locks.TourCommand.Execute(locks.NoTourDoors[0]));

                Assert.True(app.WaitFor(() => progress.TxtTitle == "Successful", 30000));
                Assert.Equal(new[] { 3001, 3004, 3005 }, door.TourUsers);
                Assert.True(app.WaitFor(() => AppHarness.State.TourAcks.Count == 1));
                Assert.Equal(Serial, AppHarness.State.TourAcks[0].LockSerial);
                Assert.True(AppHarness.State.Readers.Single(r => r.ReaderId == 9003).Configured);
            }
        }

        [Fact]
        public void TheManagerAuditsTheLockAndTheBackendStoresItsUnlockEvents()
        {
            using (var app = new AppHarness())
            {
                var locks = LocksInRange(app);
                var time = Unlocked(door, 3001);
                // The lock's last record is an event with no cardholder beside it.
                var last = DateTime.UtcNow.AddMinutes(-1);
                door.Audits.Add(new KeyValuePair<string, DateTime>("05030000", last));

                var progress = Confirm(app, () => locks.AuditCommand.Execute(locks.NoTourDoors[0]));

                Assert.True(app.WaitFor(() => progress.TxtTitle == "Successful", 30000));
                var audit = AppHarness.State.Audits.Single();
                Assert.Equal(Serial, audit.LockSerial);
                Assert.Equal(new[] { ("05020000", "00000BB9", time), ("05030000", null, last.ToString("yyyyMMddHHmmss")) },
                    audit.Events.Select(e => (e.LockEvent, e.EventValue, e.EventTime)));
                Assert.Empty(door.Audits);
            }
        }

        [Fact]
        public void AuditsTheBackendCannotTakeAreKeptAndSentAtTheNextStart()
        {
            using (var app = new AppHarness())
            {
                var locks = LocksInRange(app);
                Unlocked(door, 3005);

                var progress = Confirm(app, () => locks.AuditCommand.Execute(locks.NoTourDoors[0]), offline: true);

                Assert.True(app.WaitFor(() => progress.Message == "Unable to push Audits to API.", 30000));
                Assert.Single(Directory.GetFiles(Personal, $"Audit_{Serial}_*.json"));
                Assert.Empty(AppHarness.State.Audits);

                Environment.SetEnvironmentVariable("DRATETIX_API_URL", app.Backend.Url);
                app.Launch();

                Assert.True(app.WaitFor(() => AppHarness.State.Audits.Count == 1));
                Assert.Equal("00000BBD", AppHarness.State.Audits[0].Events.Single().EventValue);
                Assert.True(app.WaitFor(() => Directory.GetFiles(Personal, "Audit_*").Length == 0));
            }
        }

        [Fact]
        public void RetryOnTheProgressPageSendsTheKeptAuditsOnceTheBackendAnswers()
        {
            using (var app = new AppHarness())
            {
                var locks = LocksInRange(app);
                Unlocked(door, 3001);
                var progress = Confirm(app, () => locks.AuditCommand.Execute(locks.NoTourDoors[0]), offline: true);
                Assert.True(app.WaitFor(() => progress.IsAuditButtonVisible, 30000));

                Environment.SetEnvironmentVariable("DRATETIX_API_URL", app.Backend.Url);
                app.Do(() => progress.RetryAuditPush.Execute(null));

                Assert.True(app.WaitFor(() => progress.TxtTitle == "Successful"));
                Assert.Single(AppHarness.State.Audits);
                Assert.Empty(Directory.GetFiles(Personal, "Audit_*"));
            }
        }

        [Fact]
        public void TheTourAcknowledgmentNamesTheOwnerTheLockKeysWereIssuedFor()
        {
            using (var app = new AppHarness())
            {
                // The lock belongs to the management company (enterprise 100), not to its community 1001.
                AppHarness.State.Readers.Single(r => r.ReaderId == 9003).CompanyID = 100;
                var locks = LocksInRange(app);

                Confirm(app, () => locks.TourCommand.Execute(locks.NoTourDoors[0]));

                Assert.True(app.WaitFor(() => AppHarness.State.TourAcks.Count == 1, 30000));
                Assert.Equal(100, AppHarness.State.TourAcks[0].InstId);
            }
        }

        /// <summary>The lock logs an opening: the unlock event and the cardholder, at one time.</summary>
        static string Unlocked(OfflineLock door, int cardHolderId)
        {
            var time = DateTime.UtcNow.AddMinutes(-5);
            door.Audits.Add(new KeyValuePair<string, DateTime>("05020000", time));
            door.Audits.Add(new KeyValuePair<string, DateTime>(cardHolderId.ToString("X8"), time));
            return time.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Signs in as the property manager, picks Harbor Point (1001), puts its offline lock in range and opens
        /// Configure Lock from Home; returns the page's view model once it lists the lock (door).
        /// </summary>
        AuditTourViewModel LocksInRange(AppHarness app)
        {
            var reader = AppHarness.State.Readers.Single(r => r.ReaderId == 9003);
            door = new OfflineLock(reader.SerialNumber, reader.ReaderDesignator, reader.SiteKey, reader.ReaderId);
            var home = (HomeViewModel)app.SignIn("paula@harbor.example", "5550100003", pick: "Harbor Point").BindingContext;
            AndroidHost.PutInRange(door);
            app.Do(() => home.AuditTourButtonCommand.Execute(null));
            var locks = (AuditTourViewModel)app.WaitForPage<AuditTourPage>().BindingContext;
            app.WaitFor(() => locks.NoTourDoors.Count > 0, 20000);
            return locks;
        }

        /// <summary>
        /// Runs a command that asks for confirmation, answers Confirm, and returns the progress page it opens.
        /// Offline: the phone loses the backend once the lock's keys are in hand.
        /// </summary>
        static AuditTourInProgressViewModel Confirm(AppHarness app, Action command, bool offline = false)
        {
            UserDialogs.ConfirmAnswer = true;
            try
            {
                app.Do(command);
                var progress = (AuditTourInProgressViewModel)app.WaitForPage<AuditTourProgress>().BindingContext;
                if (offline)
                {
                    Environment.SetEnvironmentVariable("DRATETIX_API_URL", "http://127.0.0.1:" + ClosedPort());
                }
                return progress;
            }
            finally
            {
                UserDialogs.ConfirmAnswer = false;
            }
        }

        internal static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
