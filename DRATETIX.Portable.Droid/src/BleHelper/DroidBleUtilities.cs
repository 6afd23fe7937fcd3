/*
 * Provides Android-side helpers for reader interactions: sound and vibration feedback for an
 * action, and the GATT characteristic payload for a reader. Notify picks a sound by action type
 * and respects the ringer mode. After two seconds a background task releases the player and
 * cancels vibration. GetCharacteristicData looks the reader up in App.BLEReaderDetails by MAC
 * address, finds today's key and passes the pieces to CardEncryption. It returns null when the
 * reader or key is missing or anything throws.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Models;
using System.Threading.Tasks;
using Debug = Android.Util.Log;
namespace DRATETIX.Portable.Droid.BleHelper
{
    public class DroidBleUtilities
    {
        public static void Notify(Context appContext, string contentText, ActionType actionType)
        {
            // LightDark actions produce no feedback.
            if (actionType == ActionType.LightDark)
            {
                return;
            }

            try
            {
                var toPlayRing = true;
                var toVibrate = true;
                var audioManager = (AudioManager)appContext.GetSystemService(Context.AudioService);
                // Silent mode gives neither sound nor vibration, Vibrate mode gives vibration
                // only, and Normal gives both.
                switch (audioManager.RingerMode)
                {
                    case RingerMode.Silent:
                        toPlayRing = false;
                        toVibrate = false;
                        break;
                    case RingerMode.Vibrate:
                        toPlayRing = false;
                        break;
                    case RingerMode.Normal:
                        break;
                }
                if (!toPlayRing && !toVibrate)
                {
                    return;
                }

                var mp = new MediaPlayer();
                Vibrator vib = null;
                // ButtonPressed never requests the vibrator service.
                if (toVibrate && actionType != ActionType.ButtonPressed)
                {
                    vib = appContext.GetSystemService(Context.VibratorService) as Vibrator;
                }
                if (toPlayRing)
                {
                    switch (actionType)
                    {
                        case ActionType.OkFourBeep:
                            mp = MediaPlayer.Create(appContext, Resource.Raw.BleUnlock);
                            break;
                        case ActionType.Validation:
                            mp = MediaPlayer.Create(appContext, Resource.Raw.BleValidation);
                            break;
                        case ActionType.Error:
                            Debug.Debug("galdarix", "doorerror");
                            mp = MediaPlayer.Create(appContext, Resource.Raw.BleError);
                            break;
                        case ActionType.ButtonPressed:
                            mp = MediaPlayer.Create(appContext, Resource.Raw.BleError);
                            toVibrate = false;
                            break;
                    }
                    // Only actions other than ButtonPressed start playback.
                    if (actionType != ActionType.ButtonPressed)
                    {
                        mp.Start();
                    }
                }
                if (toVibrate)
                {
                    // Vibrates for 500 ms; the delayed task below cancels the vibration at 2 s if
                    // it is still running.
                    vib.Vibrate(500);
                }
                if (actionType != ActionType.ButtonPressed)
                {
                    // Cleanup runs 2000 ms later off the calling thread, stopping and releasing
                    // the player so its native resources are freed.
                    Task.Run(async () =>
                    {
                        await Task.Delay(2000);
                        if (mp != null)
                        {
                            mp.Stop();
                            mp.Release();
                            mp.Dispose();
                        }
                        if (vib != null)
                        {
                            vib.Cancel();
                        }
                    });
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Get the characteristic data
        /// Does the reader is in whitelist and there is a valid key for today
        /// </summary>
        /// <param name="readerMacAddress">Address of the reader</param>
        /// <param name="rssi">Rssi value</param>
        /// <returns>characteristic byte</returns>
        public static byte[] GetCharacteristicData(string readerMacAddress, short rssi)
        {
            byte[] retByte = null;
            try
            {
                // Keys are matched on the UTC date, so near midnight the key chosen can differ
                // from the local calendar day.
                var date = DateTime.UtcNow.Date;
                // The expression string is only written to the console; the lookup below uses
                // LINQ.
                string expression = $"Date = {date} AND ReaderMacAddress ={readerMacAddress}";
                Console.WriteLine("Expression: " + expression);

                // MAC addresses are compared without regard to case, readers with blank addresses
                // are skipped, and the first match wins.
                var bLEReaderDetails = App.BLEReaderDetails.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.ReaderMacAddress) && x.ReaderMacAddress.Equals(readerMacAddress, StringComparison.OrdinalIgnoreCase));

                if (bLEReaderDetails != null)
                {
                    var validKeys = bLEReaderDetails.ValidKeys;

                    var validKey = validKeys.FirstOrDefault(x => x.ValidDate.Date.Equals(date.Date));
                    if (validKey != null)
                    {
                        // Fresh time bytes are stored on the reader entry before use, so the entry
                        // keeps the bytes of the latest payload.
                        bLEReaderDetails.TimeBytes = CardEncryption.GetTimeByte(false);
                        retByte = CardEncryption.GetGattCharacteristicData(bLEReaderDetails.TimeBytes, App.appData.VirtualCard, validKey.BleKey, rssi, DoorAction.DoorCredential, false);
                    }
                    else
                    {
                        Console.WriteLine("No BLE key found for today for this reader");
                        //Empty for no valid key for today
                    }
                }
                else
                {
                    Console.WriteLine("Reader not in whitelist");
                    //Empty for reader not in whitelist
                }
            }
            catch (Exception ex)
            {

            }
            // Null means the reader is not whitelisted, there is no key for today, or an exception
            // was thrown and swallowed.
            return retByte;
        }
    }
}
