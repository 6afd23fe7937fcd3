/*
 * Reacts to Bluetooth adapter state changes by updating the door tile and starting or stopping
 * scanning, depending on which page is on top of the navigation stack. The work runs on a
 * background task, with tile updates posted to the main thread because ReaderToDisplay raises UI
 * events; any exception is logged and swallowed.
 */
using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Droid.BleHelper;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.Droid.BroadcastReceivers
{
    [BroadcastReceiver]
    [IntentFilter(new[] { BluetoothAdapter.ActionStateChanged })]
    public class BluetoothStatusReceiver : BroadcastReceiver
    {
      public override void OnReceive(Context context, Intent intent)
        {
            // OnReceive returns at once; the new state is read from the default adapter rather
            // than from the intent's extras.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var action = intent.Action;

                    if (!action.Equals(BluetoothAdapter.ActionStateChanged)) return;

                    var adapter = BluetoothAdapter.DefaultAdapter;

                    var currentState = adapter.State;
                    var app = Xamarin.Forms.Application.Current;
                    // Without a main page, a navigation stack, a top page or a registered scanner
                    // there is nothing to update, so the broadcast is ignored.
                    if (app == null || app.MainPage == null || app.MainPage.Navigation == null || app.MainPage.Navigation.NavigationStack == null) return;
                    var currentPage=app?.MainPage?.Navigation?.NavigationStack?.LastOrDefault();

                    if (currentPage == null||BleScanUtil.DeviceScanner==null) return;
                    switch (currentState)
                    {
                        // On the home and audit-tour pages, turning Bluetooth on shows an empty
                        // Bluetooth-on tile, sets the scanner enabled and restarts scanning.
                        case State.On:// Bluetooth is on.
                            if (currentPage is HomePage || currentPage is AuditTourPage)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails { IsBluetoothOn = true, Status = ActionType.None };
                                });
                                BleScanUtil.DeviceScanner.IsEnabled = true;
                                BleScanUtil.Start();

                                
                            }
                            break;
                        case State.Off:// Bluetooth is off.
                            // On those same pages, turning Bluetooth off shows a Bluetooth-off
                            // tile and stops scanning; the enabled flag is cleared through
                            // App.DeviceScanner rather than BleScanUtil.DeviceScanner.
                            if (currentPage is HomePage || currentPage is AuditTourPage)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails { IsBluetoothOn = false, Status = ActionType.None };
                                 });
                                App.DeviceScanner.IsEnabled = false;
                                BleScanUtil.Stop();
                            }
                            else if (currentPage is AuditTourProgress) {

                                // On the tour progress page, scanning is left as it is and only
                                // the GATT connection is dropped.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails { IsBluetoothOn = false, Status = ActionType.None };
                                });
                                DroidBleManager.Current.DisconnectGattConnection();
                            }
                            break;
                        // TurningOff and any other states cause no action.
                        case State.TurningOff:
                            //bluetooth turning off
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Debug(nameof(BluetoothStatusReceiver) + ":" + nameof(OnReceive) + " ", ex.Message);
                }
            });
        }
    }
}
