/*
 * Handles Firebase token refreshes by storing the new token in App.appData and sending it to the
 * server. OnTokenRefresh starts the work on a background task and returns at once.
 * SendRegistrationToServer saves and uploads the token only for a registered, validated device.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Concrete;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Droid.Service
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            // StartNew with an async lambda yields a nested task that is not kept, so failures
            // surface only through the catch inside SendRegistrationToServer.
            Task.Factory.StartNew(async () =>
            {
                var refreshedToken = FirebaseInstanceId.Instance?.Token;
                Log.Debug(TAG, "Refreshed token: " + refreshedToken);
                await SendRegistrationToServer(refreshedToken);
            });
        }

        async Task SendRegistrationToServer(string token)
        {
            try
            {
                if (string.IsNullOrEmpty(token))
                    return;
                if (App.appData == null)
                    App.appData = Task.Run(async () => await StorageHelper.Read<AppProperties>(string.Empty)).Result;
                // Tokens arriving before registration and validation are not stored; they are
                // dropped here.
                if (App.appData == null || (!App.appData.IsRegistered || !App.appData.IsValidated))
                    return;
                // The token is stored locally before the server call, so the messaging service's
                // registration-id check passes even if the upload fails.
                App.appData.DeviceRegistrationId = token;
                await StorageHelper.Write<AppProperties>(App.appData, string.Empty);
                var requestEntity = new DeviceRegistrationId
                {
                    RegistrationId = token
                };
                IRegisterManager service = new RegisterationManager();
                var result = await service?.UpdateDeviceRegistrationId(requestEntity);
            }
            catch (Exception error)
            {
                Log.Debug("SendRegistrationToServer", error.Message);
            }
        }
    }
}
