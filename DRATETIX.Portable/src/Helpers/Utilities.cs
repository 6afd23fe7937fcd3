/*
 * Collects static helpers used by pages and view models, several of which show alerts or navigate
 * as a side effect. The response check clears and saves the app data and pushes the login page
 * when the account is no longer registered. The network check alerts when offline, and the
 * location prompt may open device settings. The touring builder serializes a slice of at most five
 * records, starting at a stored index, into a command string.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DRATETIX.Portable.Helpers
{
    public static class Utilities
    {
        #region StripMilliseconds
        public static TimeSpan StripMilliseconds(this TimeSpan time)
        {
            // Drops everything below one second, so 1.02:03:04.567 becomes 1.02:03:04.
            return new System.TimeSpan(time.Days, time.Hours, time.Minutes, time.Seconds);
        }
        #endregion
        #region class: GenericUtilities
        public static class GenericUtilities<T>
        {
            #region Check for valid  token
            public static bool IsValidToken(ServiceResponse<T> response)
            {
                if (response == null)
                {
                    return false;
                }
                // The server message must equal the constant with its trailing periods removed,
                // compared case-sensitively.
                if (response != null && !response.IsSuccess && response.Message.Equals(ConstantMessages.NoLongerRegister.TrimEnd('.')))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NoLongerRegister, ConstantMessages.Ok);
                    });
                    // Neither the save nor the navigation is awaited, so false returns before
                    // either finishes.
                    App.appData = null;
                    StorageHelper.Write(App.appData).ConfigureAwait(true);
                    App.Current.MainPage.Navigation.PushAsync(new LoginPage());
                    return false;
                }
                return true;
            }
            #endregion
        }
        #endregion

        #region GlimpseReaderFlag
        public static bool GlimpseReaderFlag(BLEReaderDetails readerDetail)
        {
            // Returns true only when every bit of GlimseFlag is set in ReaderType, whatever other
            // bits are set.
            if ((readerDetail.ReaderType & ReaderTypeFlag.GlimseFlag) == ReaderTypeFlag.GlimseFlag)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Check Network connection
        /// <summary>
        /// will check all network connectivity
        /// </summary>
        /// <returns>bool (true if available - false if not)</returns>
        public static async Task<bool> IsConnected()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await App.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                return false;
            }
            return true;
        }

        #endregion

        public static string ObjectToString<T>(T obj)
        {
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
            serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            // Writes property names in camelCase, so a property named Name appears as name.
            return JsonConvert.SerializeObject((object)obj, serializerSettings);
        }

        public static string GetTouringDataCommand(TouringData tourCommand)
        {
            string add = "";
            // The first batch, at index 0, sends deleteAll 1, and later batches send 0.
            if(tourCommand.LastTourIndex == 0)
            {
                add = "{'db':{'usrRcrd':{'deleteAll':1,'delete':[],'update':[],'add':#DataHere#}}}";
            }
            else
            {
                add = "{'db':{'usrRcrd':{'deleteAll':0,'delete':[],'update':[],'add':#DataHere#}}}";
            }

            int chunck = 5;
            // Caps the batch at five records or at what remains. For example, 12 records from
            // index 10 gives a batch of 2.
            if (tourCommand.LastTourIndex + chunck > tourCommand.TouringCommand.Count)
            {
                chunck = tourCommand.TouringCommand.Count - tourCommand.LastTourIndex;
            }
            var newAddTouringCommand =  ObjectToString(tourCommand.TouringCommand.GetRange(tourCommand.LastTourIndex, chunck));
            // Swapping double quotes for single ones lets the Replace patterns below match, and
            // the last Replace swaps them back.
            string inputData = newAddTouringCommand.Replace("\"", "'");
            // Relies on property order, because the quote opened after actDtTm is closed before
            // expDtTm, and the one after expDtTm is closed before fnctn. Together these turn the
            // two unquoted date values into strings, and any adaEn entry is removed.
            return add.Replace("#DataHere#", inputData).Replace("'adaEn':1,", "").Replace("'adaEn':0,", "").Replace("'actDtTm':", "'actDtTm':'").Replace(",'expDtTm':", "','expDtTm':'").Replace(",'fnctn'", "','fnctn'").Replace("'", "\"");
        }

        public static async Task OpenLocationPopUp()
        {
            // Hides any loading indicator on the main thread before the confirm dialog appears.
            Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
            var response = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                Message = "Please turn on location to use this service!",
                OkText = "Settings",
                CancelText = "OK",
                Title = "GaldarixResident"
            });

            if (response)
            {
                DependencyService.Get<IDeviceInfo>().OpenSetting();
                // This flag is set only when the user chooses Settings.
                App.isLocationSetting = true;
            }
            else
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
