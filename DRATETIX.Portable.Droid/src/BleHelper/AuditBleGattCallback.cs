/*
 * Runs one Bluetooth LE session with an audit reader on Android: it connects with retries,
 * discovers services, subscribes to notifications, answers the reader's authentication challenge,
 * sends a configuration and a schedule, then pulls audit records page by page until the reader
 * reports none newer. Android delivers each step as a BluetoothGattCallback event, so the class is
 * a chain of handlers linked by shared flags: each handler starts the next GATT request and the
 * reply arrives in another handler. Reader frames arrive in three parts (a length header, data
 * chunks of up to 20 bytes, and a CRC), which OnCharacteristicChanged reassembles, checks,
 * acknowledges and routes by the header's destination byte. Writes are spaced by
 * IsCharcteristicWritten, which waits on a flag that OnCharacteristicWrite sets. Two timers bound
 * the session: one retries the connection every 8 s, the other tears the session down 25 s after
 * services are found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace DRATETIX.Portable.Droid.BleHelper
{
    /// <summary>
    /// One instance serves one reader session. The progress flags (haveConnected,
    /// isServiceDiscoverd, isAuthenticated, isServerCmdWritten) are only ever set and never reset
    /// here, so a second Connected event on the same instance is disconnected at once.
    /// </summary>
    public class AuditBleGattCallback : BluetoothGattCallback
    {
        #region Localdata
        /// <summary>
        /// The reader being served. It is first taken from the constructor's audit data, then
        /// replaced in OnConnectionStateChange by the App.BLEReaderDetails entry whose MAC address
        /// matches the connected device, which is null if no entry matches.
        /// </summary>
        private BLEReaderDetails currentReader;
        /// <summary>
        /// The last GATT client passed to OnConnectionStateChange; DisconnectTimerTick closes this
        /// one.
        /// </summary>
        private BluetoothGatt Gatt;
        /// <summary>
        /// Audit records gathered across every page the reader sends; NoAudits pushes or saves the
        /// whole list.
        /// </summary>
        private List<Audits> m_audits = new List<Audits>();
        /// <summary>
        /// Service holding the framed transfer characteristics ending 1504 to 1508; set in
        /// OnServicesDiscovered.
        /// </summary>
        private BluetoothGattService dataService;
        /// <summary>
        /// Hex text of the most recent data chunk only, not of the whole frame. The CRC step hands
        /// it to the authentication command and searches it for the reader's serial number.
        /// </summary>
        private string challengeData;
        /// <summary>
        /// One-shot guard: the authentication command is written at most once per instance.
        /// </summary>
        private bool isAuthenticated;
        /// <summary>
        /// One-shot guard for the configuration write that follows authentication.
        /// </summary>
        private bool isServerCmdWritten;

        /// <summary>
        /// Frame length from the header's first two bytes, read little-endian. It sizes RxBuffer
        /// and is compared with bytesread when the CRC arrives.
        /// </summary>
        private short Rxlength;
        private byte Rxencrypt;
        /// <summary>
        /// Destination byte of the current frame. At the CRC step it decides whether the frame is
        /// treated as an authentication challenge or as a server command.
        /// </summary>
        private Destination RxDest;
        /// <summary>
        /// Reassembly buffer for the current frame; reallocated by every header, which discards any
        /// frame still in progress.
        /// </summary>
        private Byte[] RxBuffer;
        /// <summary>
        /// Number of bytes copied into RxBuffer so far; reset by each header.
        /// </summary>
        private int bytesread;
        private AuditingData auditData;
        /// <summary>
        /// Set by the first Connected event. Once set, reconnect ticks stop retrying, and any later
        /// Connected event disconnects.
        /// </summary>
        private bool haveConnected;
        private StreamWriter auditWriter;
        /// <summary>
        /// While prelimdbSent is set and preliminaryAudit is clear, the reader's next ACK on 1504
        /// writes the schedule and starts the first audit round. Setting preliminaryAudit then
        /// keeps that from happening twice.
        /// </summary>
        private bool prelimdbSent;
        private bool preliminaryAudit;
        private BluetoothGattService generalService;
        /// <summary>
        /// Set when an encrypted reply is expected. The CRC step decrypts RxBuffer only while this
        /// is set, and clears it.
        /// </summary>
        private bool dataRequested;
        /// <summary>
        /// Set once the audit-page request has been written. While it is set, a decrypted frame is
        /// parsed as JSON audits and the next page is requested.
        /// </summary>
        private bool auditsrequested;
        private string status;
        string fullfilename;
        string filename;
        private Java.IO.File auditfile;
        #endregion

        #region Public properties
        public bool IsConnected { get; set; } = false;
        /// <summary>
        /// Starts true, so the first IsCharcteristicWritten wait returns at once. It is cleared
        /// before each write and set again by OnCharacteristicWrite.
        /// </summary>
        public bool IsWroteCharacteristic { get; set; } = true;
        /// <summary>
        /// Only the very first length header of the session is forced to be an authentication
        /// challenge, whatever its destination byte says.
        /// </summary>
        private bool firstconnection = true;
        /// <summary>
        /// Shared by all instances; NoAudits writes the retrieved count here.
        /// </summary>
        public static string Status { get; set; } = string.Empty;
        /// <summary>
        /// One-shot reconnect timer; each tick stops it and re-arms it only when it starts another
        /// attempt.
        /// </summary>
        private Timer ReconnectTimer { get; set; }
        /// <summary>
        /// Session deadline timer; created unarmed on connect and armed after service discovery.
        /// </summary>
        private Timer DisconnectTimer { get; set; }
        public OfflineLockDetail syderoLockDetails { get; set; }
        public bool IsTileClicked { get; set; }

        /// <summary>
        /// The first OnServicesDiscovered call sets this, and later calls return at once, even when
        /// that first discovery failed.
        /// </summary>
        bool isServiceDiscoverd;
        /// <summary>
        /// Delay in ms from service discovery until DisconnectTimer ends the session.
        /// Authentication, configuration and every audit page must fit in these 25 s.
        /// </summary>
        int connectionWaitTimeinMs = 25000;
        /// <summary>
        /// Delay in ms between reconnect checks; the constructor also uses it as the delay before
        /// the first check.
        /// </summary>
        int checkConnectionTime = 8000;
        #endregion


        #region Status
        /// <summary>
        /// Has an empty body, so the call from NoAudits changes nothing.
        /// </summary>
        public void UpdateStatus(object state)
        {
        }
        /// <summary>
        /// Ends the session once the reader reports no newer audits. The upload runs on a
        /// background task while DisconnectGatt is called right away, so the disconnect does not
        /// wait for the push. When PushAuditLockData returns false, the list is saved through
        /// AuditHelper under the personal folder with the reader's serial number, and the tile
        /// shows AuditsCollected. Otherwise the tile shows UnexpectedException at full progress
        /// with the current retry count.
        /// </summary>
        public void NoAudits(Object state, BluetoothGatt gatt)
        {
            Helper.Print("No More Audits...  Here is what I have...");
            Status = "Retrieved " + this.m_audits.Count.ToString() + " Audits";
            UpdateStatus(null);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var result = BleScanUtil.DeviceScanner.PushAuditLockData(m_audits);
                    if (!result)
                    {
                        var saveData = new DRATETIX.Portable.Helpers.AuditHelper(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)).SaveAuditDetails(m_audits, currentReader.SerialNumber);
                        // The tile is a UI-bound object, so the update is marshalled to the main
                        // thread; any error in it is ignored.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    Status = ActionType.AuditsCollected,
                                    IsBluetoothOn = true,
                                };
                            }
                            catch
                            {
                            }
                        });
                    }
                    else
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    IsBluetoothOn = true,
                                    Status = ActionType.UnexpectedException,
                                    ProgressValue = 1,
                                    RetryCounter = reConnectCounter,
                                };
                            }
                            catch
                            {
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Helper.Print("NoAudits", null, LogType.ERROR, ex);
                }
            });
            DisconnectGatt(gatt);
            // The list is not cleared afterwards; it still holds every page retrieved in this
            // session.
            foreach (Audits audits in m_audits)
            {
                Helper.Print("EVENT: " + audits.Event + " TIME: " + audits.Time);

            }
        }
        /// <summary>
        /// A bounded wait rather than a check. It polls every 10 ms while IsWroteCharacteristic is
        /// false, for at most 300 ms (30 polls), and returns true either way. Callers use it to
        /// space GATT writes, because Android's GATT client runs one request at a time. A write
        /// whose completion never sets the flag costs 300 ms, and the next write then goes ahead
        /// anyway.
        /// </summary>
        public async Task<bool> IsCharcteristicWritten()
        {
            int waitTime = 300;
            while (!IsWroteCharacteristic && waitTime > 0)
            {
                await Task.Delay(10);
                waitTime = waitTime - 10;
            }
            return true;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Keeps the reader and the audit data, whose TempKey is used for every encrypt and decrypt
        /// in the session. It arms ReconnectTimer once for 8000 ms; if no Connected event has
        /// arrived by then, the tick starts retrying.
        /// </summary>
        public AuditBleGattCallback(AuditingData aData)
        {
            // A null aData gives a null reader.
            currentReader = aData?.ReaderDetails;
            auditData = aData;
            ReconnectTimer = new System.Threading.Timer(ReconnectTimerTick, null, checkConnectionTime, Timeout.Infinite);
        }

        #endregion

        /// <summary>
        /// Attempt number shown on the tile. Attempts run while it is at most 5: ticks seeing 1 to
        /// 5 reconnect and raise it, and the tick that sees 6 gives up.
        /// </summary>
        int reConnectCounter = 1;
        #region Timer
        /// <summary>
        /// Reconnect loop. Each tick first stops the timer so that ticks cannot overlap while an
        /// attempt runs. It then either reconnects and re-arms for another 8000 ms, or shows
        /// UnableToConnect and disposes the timer. Trace: a tick seeing 1 shows "(1)", sets the
        /// counter to 2 and reconnects; the tick seeing 5 reconnects and sets it to 6; the next
        /// tick takes the else branch.
        /// </summary>
        private void ReconnectTimerTick(object state)
        {
            Task.Run(() =>
            {
                try
                {
                    ReconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    if (!haveConnected && reConnectCounter <= 5)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.ReaderToDisplay != null && currentReader != null)
                            {
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    IsBluetoothOn = true,
                                    Status = ActionType.CheckingReader,
                                    RetryCounter = reConnectCounter,
                                    Message = $"Failed to connect. Trying again... ({reConnectCounter})"

                                };
                            }
                        });
                        IDeviceScanCallback scanCallback = null;
                        // Lollipop and later use the newer scanner callback; both variants look up
                        // devices they have already seen by MAC address.
                        if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                        {
                            scanCallback = DeviceScanCallbackL.Current;
                        }
                        else
                        {
                            scanCallback = DeviceScanCallback.Current;
                        }

                        Thread.Sleep(300);
                        reConnectCounter++;
                        // Only devices already seen by the scanner can be found. When the lookup
                        // returns null, this tick ends, and the timer stopped above is not
                        // re-armed.
                        BluetoothDevice device = scanCallback.GetDeviceByMacAddress(auditData.ReaderDetails?.ReaderMacAddress);

                        if (device == null)
                            return;
                        // ConnectGatt is posted to the main looper with this instance as the
                        // callback, so the new connection's events come back to the same flags and
                        // counters. From Lollipop on, the LE transport is requested explicitly.
                        Handler handler = new Handler(Looper.MainLooper);
                        handler.Post(new Java.Lang.Runnable(() =>
                        {
                            if (BleScanUtil.DeviceScanner != null)
                            {
                                try
                                {
                                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                                    {
                                        DroidBleManager.Current.BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, this, BluetoothTransports.Le);
                                    }
                                    else
                                    {
                                        DroidBleManager.Current.BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, this);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Helper.Print("ConnectToDevice", null, LogType.ERROR, ex);
                                }
                            }
                        }));
                        // Re-arms for the next check; if a Connected event comes first,
                        // OnConnectionStateChange disposes the timer.
                        ReconnectTimer.Change(checkConnectionTime, Timeout.Infinite);
                    }
                    else
                    {
                        // Reached after five attempts, or on a tick that finds a connection
                        // already made, which can happen when a GATT error re-arms the timer after
                        // connecting.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.ReaderToDisplay != null && currentReader != null)
                            {
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    IsBluetoothOn = true,
                                    RSSI = currentReader.EPRSSI,
                                    Status = ActionType.UnableToConnect,
                                    Message = "Not able to connect with device. Please try again.."
                                };
                            }
                        });

                        ReconnectTimer.Dispose();
                        ReconnectTimer = null;
                    }
                } catch (Exception ex) { Android.Util.Log.Debug("DRATETIX", ex.Message); }
                
            });
        }


        /// <summary>
        /// Session deadline. It is armed for 25 s in OnServicesDiscovered and disposed by
        /// DisconnectGatt, so it fires only when the exchange stalls. It stops itself, closes Gatt
        /// and shows the failure on the tile. It does nothing only when there is neither a GATT
        /// client nor a connection.
        /// </summary>
        private void DisconnectTimerTick(Object state)
        {
            DisconnectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            Task.Run(() =>
            {
                if (Gatt == null && IsConnected == false) return;

                DisconnectGatt(Gatt);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.ReaderToDisplay != null && currentReader != null)
                    {
                        BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                        {
                            Description = currentReader.Description,
                            Id = currentReader.ReaderId,
                            IsBluetoothOn = true,
                            RSSI = currentReader.EPRSSI,
                            Status = ActionType.UnableToConnect,
                            Message = "Operation has been failed. Please try again"
                        };
                    }

                });
                Helper.Print("DisconnectTimerTick", "Operation is stuck so we terminated connection now.", LogType.INFO);
            });
        }
        #endregion



        /// <summary>
        /// Starts one audit-page round. It blocks the calling thread for 500 ms, marks an encrypted
        /// reply as expected, enables notification on the configuration characteristic and reads
        /// it. The value arrives in OnCharacteristicRead, which decides whether to request a page
        /// or finish.
        /// </summary>
        private void GetAudits(BluetoothGatt gatt)
        {
            Thread.Sleep(500);

            Helper.Print("Requesting Audits");
            dataRequested = true;
            BluetoothGattService service = gatt.GetService(Java.Util.UUID.FromString("52052C11-E701-4782-99F2-8CE88DBB1500".ToLower()));
            BluetoothGattCharacteristic configCharacteristic = service.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F7-8CE88DBB1502".ToLower()));
            gatt.SetCharacteristicNotification(configCharacteristic, true);
            bool m = gatt.ReadCharacteristic(configCharacteristic);
        }

        /// <summary>
        /// Builds an encrypted command frame for security revisions above 2. Byte 0 is the low byte
        /// of data length plus 2, and bytes 1 and 2 hold the CRC16 of the data. The data follows,
        /// and the frame is zero-padded to a multiple of 16 bytes before Helper.Encrypt with
        /// TempKey, whose hex result is turned back into bytes. Only the low byte of the length is
        /// kept, so lengths above 253 data bytes wrap.
        /// </summary>
        private Byte[] GetConfigBytes(String strData)
        {
            #region Generate Byte Array for sending data to reader

            Byte[] secondCharacteristicCommand;
            Byte[] configData;
            configData = Helper.StringToByteArray(strData);
            var dataLength = configData.Length;

            var crc = Helper.GenCrc16(configData, configData.Length);
            byte[] crcbyte = System.BitConverter.GetBytes(crc);
            Byte[] crcBytes = new Byte[2];
            // BitConverter gives the ushort in little-endian order on Android, so crcBytes[0] is the
            // low byte.
            Array.Copy(crcbyte, crcBytes, crcbyte.Length);

            // Three header bytes precede the data.
            var frameLength = dataLength + 3;
            // Padding is 16 minus the remainder, so a frame already at a multiple of 16 still gets
            // 16 more bytes. Example for "02": one data byte gives a 4-byte frame, 12 bytes of
            // padding and 16 in all, with byte 0 = 3.
            var modulus = frameLength % 16;
            var padding = 16 - modulus;
            var paddedLength = frameLength + padding;
            secondCharacteristicCommand = new byte[paddedLength];
            byte[] bytelength = System.BitConverter.GetBytes(dataLength + 2);
            secondCharacteristicCommand[0] = bytelength[0];
            secondCharacteristicCommand[1] = crcBytes[0];
            secondCharacteristicCommand[2] = crcBytes[1];


            Array.Copy(configData, 0, secondCharacteristicCommand, 3, configData.Length);
            System.Console.WriteLine("Padded Hex String : " + BitConverter.ToString(secondCharacteristicCommand));
            var hexString = Helper.Encrypt(secondCharacteristicCommand, auditData.TempKey);
            return Helper.StringToByteArray(hexString);
            #endregion
        }

        /// <summary>
        /// Builds the same frame as GetConfigBytes for the fixed command "02", except that byte 0
        /// holds the padded frame length instead of data length plus 2: here 16 rather than 3.
        /// </summary>
        private Byte[] GetAuditRequestBytes()
        {
            Byte[] secondCharacteristicCommand;
            Byte[] configData;
            configData = Helper.StringToByteArray("02");
            var dataLength = configData.Length;

            var crc = Helper.GenCrc16(configData, configData.Length);
            byte[] crcbyte = System.BitConverter.GetBytes(crc);
            Byte[] crcBytes = new Byte[2];
            Array.Copy(crcbyte, crcBytes, crcbyte.Length);

            var frameLength = dataLength + 3;
            var modulus = frameLength % 16;
            var padding = 16 - modulus;
            var paddedLength = frameLength + padding;
            secondCharacteristicCommand = new byte[paddedLength];
            byte[] bytelength = System.BitConverter.GetBytes(secondCharacteristicCommand.Length);
            secondCharacteristicCommand[0] = bytelength[0];
            secondCharacteristicCommand[1] = crcBytes[0];
            secondCharacteristicCommand[2] = crcBytes[1];

            Array.Copy(configData, 0, secondCharacteristicCommand, 3, configData.Length);

            var hexString = Helper.Encrypt(secondCharacteristicCommand, auditData.TempKey);
            return Helper.StringToByteArray(hexString);
        }


        #region Overrides

        /// <summary>
        /// Handles the configuration read started by GetAudits. Bytes 8 to 11 hold the reader's
        /// newest audit timestamp. A positive value means more audits remain, so the "02" request
        /// is written back to the same characteristic and auditsrequested marks the next frame as
        /// an audit page. Zero or a negative value ends the session through NoAudits.
        /// </summary>
        public override async void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            int retryCounter = 0;
            base.OnCharacteristicRead(gatt, characteristic, status);
            string sUUID = characteristic.Uuid.ToString().ToUpper();
            if (sUUID == "52052C11-E701-4782-99F7-8CE88DBB1502")
            {
                // A failed read, or one too short for the timestamp, ends the session as a failed
                // service discovery does.
                if (status != GattStatus.Success || characteristic.GetValue() == null || characteristic.GetValue().Length < 12)
                {
                    DisconnectGatt(gatt);
                    return;
                }
                int lastTimestamp;
                // Revisions 2 and below send the value in clear and little-endian, which is how
                // BitConverter reads it on Android.
                if (currentReader.SecurityRevision <= 2)
                {
                    byte[] valueBytes = new Byte[12];
                    Array.Copy(characteristic.GetValue(), 0, valueBytes, 0, 12);
                    lastTimestamp = System.BitConverter.ToInt32(valueBytes, 8);
                }
                else
                {
                    // Later revisions encrypt the value with TempKey and hold the timestamp
                    // big-endian, so the four bytes are reversed before reading. Example:
                    // decrypted bytes 8 to 11 of 00 00 01 00 become 00 01 00 00, which reads as
                    // 256.
                    var decryp = Helper.DecryptBytes(characteristic.GetValue(), auditData.TempKey);
                    byte[] timestampbytereverse = new Byte[4];
                    Array.Copy(decryp, 8, timestampbytereverse, 0, 4);
                    var timestampbyte = timestampbytereverse.Reverse().ToArray();
                    lastTimestamp = System.BitConverter.ToInt32(timestampbyte, 0);

                }

                if (lastTimestamp > 0)
                {
                    Helper.Print("Requesting Audits");
                    dataRequested = true;
                    BluetoothGattCharacteristic configCharacteristic = generalService.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F7-8CE88DBB1502"));
                    configCharacteristic.WriteType = GattWriteType.Default;

                    // Revisions up to 2 get the clear one-byte request; later ones get the 16-byte
                    // encrypted frame from GetConfigBytes.
                    if (currentReader.SecurityRevision <= 2)
                    {
                        configCharacteristic.SetValue(Helper.StringToByteArray("02"));
                    }
                    else
                    {
                        configCharacteristic.SetValue(GetConfigBytes("02"));
                    }
                    // Waits out the previous write before clearing the flag; OnCharacteristicWrite
                    // sets it again when a write it recognises completes.
                    bool preventplayhead = await IsCharcteristicWritten();
                    IsWroteCharacteristic = false;
                    var writeResponse = gatt.WriteCharacteristic(configCharacteristic);

                    // The write is retried up to 6 more times while WriteCharacteristic reports it
                    // could not start. Each retry sends the same form as the first write.
                    while (!writeResponse && retryCounter <= 5)
                    {
                        retryCounter++;
                        preventplayhead = await IsCharcteristicWritten();
                        IsWroteCharacteristic = false;
                        configCharacteristic = generalService.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F7-8CE88DBB1502"));
                        configCharacteristic.WriteType = GattWriteType.Default;
                        configCharacteristic.SetValue(currentReader.SecurityRevision <= 2 ? Helper.StringToByteArray("02") : GetConfigBytes("02"));
                        writeResponse = gatt.WriteCharacteristic(configCharacteristic);
                    }
                    retryCounter = 0;
                    auditsrequested = true;
                }
                else
                {
                    // NoAudits disconnects. Clearing both flags means any frame still arriving is
                    // neither decrypted nor parsed as audits.
                    NoAudits(null, gatt);
                    auditsrequested = false;
                    dataRequested = false;
                }
            }
        }

        /// <summary>
        /// Handles connection changes for the first connect and for every retry. An error status
        /// tears the client down and re-arms the reconnect timer at 400 ms, and the switch on
        /// newState still runs afterwards. The first Connected event starts service discovery,
        /// stops scanning, updates the tile, creates the unarmed DisconnectTimer and disposes
        /// ReconnectTimer.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            Android.Util.Log.Debug("TourBleGattCallback-OnConnectionStateChange", "OnConnectionStateChange is called");
            try
            {
                Gatt = gatt;
                // Replaces the reader with the entry whose MAC address matches this device,
                // compared case-insensitively; the result is null if none matches.
                currentReader = App.BLEReaderDetails
                       .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.ReaderMacAddress)
                                       && x.ReaderMacAddress.Equals(gatt.Device.Address, StringComparison.InvariantCultureIgnoreCase));
                if (status != GattStatus.Success)
                {
                    DroidBleManager.IsConnected = false;
                    Helper.Print("TourBleGattCallback-OnConnectionStateChange", $"Got GATT error with GattStatus as : {status.ToString()}", LogType.INFO);
                    Helper.Print("TourBleGattCallback-OnConnectionStateChange", $"Gatt Error with GattStatus as {status.ToString()}", LogType.INFO);
                    if ((int)status == 133)
                    {
                        Helper.Print("TourBleGattCallback-OnConnectionStateChange", $"Trying to unregister device from runtime", LogType.INFO);
                        // For status 133 the managed wrapper of the client is unregistered from
                        // the runtime before the disconnect.
                        gatt?.UnregisterFromRuntime();
                    }

                    // isError makes DisconnectGatt close the client even though IsConnected was
                    // never set for this failed attempt.
                    DisconnectGatt(gatt, true);
                    // Retries sooner than the usual 8 s. The tick reconnects only while
                    // haveConnected is false and the counter is at most 5.
                    ReconnectTimer?.Change(400, Timeout.Infinite);
                }

                switch (newState)
                {
                    case ProfileState.Connected:
                        DroidBleManager.Current.BluetoothGatt = gatt;
                        Helper.Print("TourBleGattCallback-OnConnectionStateChange", $"gatt connected successfully", logtype: LogType.INFO);
                        // One connection per instance: any Connected event after the first is
                        // disconnected at once.
                        if (haveConnected)
                        {
                            DisconnectGatt(gatt);
                        }
                        else
                        {
                            IsConnected = haveConnected = true;
                            if (gatt != null)
                            {
                                Handler handler = new Handler(Looper.MainLooper);
                                DroidBleManager.IsConnected = true;
                                BleScanUtil.Stop();
                                // DiscoverServices is posted to the main looper; its result
                                // arrives in OnServicesDiscovered.
                                handler.Post(new Java.Lang.Runnable(() =>
                                {
                                    gatt.DiscoverServices();
                                }));
                                if (BleScanUtil.DeviceScanner != null)
                                {
                                    BleScanUtil.DeviceScanner.IsEnabled = false;
                                    // Tile progress steps: 0.2 on connect, 0.35 after services are
                                    // found, 0.45 once the notification chain reaches its last
                                    // characteristic.
                                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.2);
                                }
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    IsBluetoothOn = true,
                                    RSSI = currentReader.EPRSSI,
                                    Status = ActionType.Connected
                                };
                                // Created unarmed here; OnServicesDiscovered arms it, which gives
                                // the whole exchange 25 s.
                                DisconnectTimer = new System.Threading.Timer(DisconnectTimerTick, null, Timeout.Infinite, Timeout.Infinite);

                                
                                // Now connected, so reconnect attempts stop for good.
                                ReconnectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                                ReconnectTimer?.Dispose();
                                ReconnectTimer = null;
                                
                                
                            }
                            else
                            {
                                Helper.Print("TourBleGattCallback-OnConnectionStateChange", $"GATT is null ******************Starting Scan in*****************", logtype: LogType.INFO);
                            }
                        }
                        break;
                    case ProfileState.Disconnected:
                        Helper.Print("OnConnectionStateChange", "Gatt disconnected", logtype: LogType.INFO);
                        // Only the shared manager flag is cleared here; this instance's
                        // IsConnected stays as DisconnectGatt left it.
                        DroidBleManager.IsConnected = false;
                        break;
                    case ProfileState.Disconnecting:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("OnConnectionStateChange", "error in OnConnectionStateChange: " + ex.Message);
                LogWriter.WriteLog(LogType.ERROR, "OnConnectionStateChange", "error in OnConnectionStateChange", ex);
            }

        }

        /// <summary>
        /// Runs only once per instance, because the guard is set before the status is checked.
        /// After a successful discovery it arms the 25 s DisconnectTimer, looks up the data and
        /// general services, and starts the notification chain with the length characteristic
        /// ending 1505, which OnDescriptorWrite continues. When the data service is absent it
        /// returns early with the timer already armed, so the session ends when the timer fires.
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            try
            {
                if (isServiceDiscoverd)
                {
                    return;
                }

                isServiceDiscoverd = true;
                if (status != GattStatus.Success)
                {
                    DisconnectGatt(gatt);
                    return;
                }


                DisconnectTimer.Change(connectionWaitTimeinMs, Timeout.Infinite);


                dataService = gatt.GetService(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1500"));
                generalService = gatt.GetService(Java.Util.UUID.FromString("52052C11-E701-4782-99F2-8CE88DBB1500"));
                if (dataService == null)
                    return;

                if (BleScanUtil.DeviceScanner != null)
                {
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.35);
                }

                BluetoothGattCharacteristic characteristic = dataService.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1505".ToLower()));
                CharactersticRegistration(characteristic, gatt);
                Helper.Print("OnDescriptorWrite", "txLenChar set characteristic notification started", LogType.INFO);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.ERROR, "OnServicesDiscovered", string.Empty, ex);
            }
        }

        /// <summary>
        /// Continues the subscription chain one characteristic at a time: 1505, then 1506, then
        /// 1507, then 1504. Each step starts only after the previous descriptor write has
        /// completed, because Android's GATT client runs one request at a time. The status is not
        /// checked, so a failed write still moves the chain on. After 1504 nothing further is
        /// requested here; the session continues when the reader sends a length header on 1505.
        /// </summary>
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            string sUUID = descriptor.Characteristic.Uuid.ToString().ToUpper();

            if (sUUID == "52052C11-E701-4782-99F5-8CE88DBB1505")
            {
                Helper.Print("OnDescriptorWrite", "txLenChar set characteristic notification done..", LogType.INFO);

                BluetoothGattCharacteristic characteristic = descriptor.Characteristic.Service.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1506".ToLower()));
                CharactersticRegistration(characteristic, gatt);
                Helper.Print("OnDescriptorWrite", "txDataChar set characteristic notification started", LogType.INFO);
                return;
            }
            if (sUUID == "52052C11-E701-4782-99F5-8CE88DBB1506")
            {
                Helper.Print("OnDescriptorWrite", "txDataChar txLenChar set characteristic notification done..", LogType.INFO);
                BluetoothGattCharacteristic characteristic = descriptor.Characteristic.Service.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1507".ToLower()));
                CharactersticRegistration(characteristic, gatt);
                Helper.Print("OnDescriptorWrite", "txCrcChar set characteristic notification started", LogType.INFO);
                return;
            }
            if (sUUID == "52052C11-E701-4782-99F5-8CE88DBB1507")
            {
                Helper.Print("OnDescriptorWrite", "txCrcChar txLenChar set characteristic notification done..", LogType.INFO);

                BluetoothGattCharacteristic characteristic = descriptor.Characteristic.Service.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1504".ToLower()));
                CharactersticRegistration(characteristic, gatt);
                Helper.Print("OnDescriptorWrite", "rxAckChar set characteristic notification started", LogType.INFO);
                if (BleScanUtil.DeviceScanner != null)
                {
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.45);
                }
                return;
            }
            if (sUUID == "52052C11-E701-4782-99F7-8CE88DBB1502")
            {
                Android.Util.Log.Debug("DRATETIX", "Set config notify");
            }
        }

        /// <summary>
        /// Enables local delivery for the four data-service characteristics without writing their
        /// descriptors, so the reader is not asked to send anything. First throws if any of them is
        /// absent.
        /// </summary>
        public void SetNotify(BluetoothGatt gatt, BluetoothGattService service)
        {
            Helper.Print("In DiscoveredCharacteristic:DataService");

            BluetoothGattCharacteristic txLenChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1505");
            gatt.SetCharacteristicNotification(txLenChar, true);


            BluetoothGattCharacteristic txDataChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1506");
            gatt.SetCharacteristicNotification(txDataChar, true);

            BluetoothGattCharacteristic txCrcChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1507");
            gatt.SetCharacteristicNotification(txCrcChar, true);

            BluetoothGattCharacteristic rxAckChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1504");
            gatt.SetCharacteristicNotification(rxAckChar, true);
            LogWriter.WriteLog(LogType.INFO, "DiscoveredCharacteristic", "Characteristics discovered");
        }

        /// <summary>
        /// Receives reader frames and drives the protocol from them. A length header on 1505 resets
        /// reassembly; data chunks on 1506 fill RxBuffer unless a chunk is a status marker; the CRC
        /// on 1507 checks the frame, answers on 1508 and routes the frame by destination. A value
        /// on 1504 is the reader's acknowledgement, which after configuration triggers the schedule
        /// write and the first audit round. The codes written to 1508 are 01 for a valid frame, 02
        /// for a CRC mismatch, 03 when fewer bytes arrived than announced and 04 when more arrived.
        /// </summary>
        public override async void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            Helper.Print("OnCharacteristicChanged", "OnCharacteristicChanged", logtype: LogType.INFO);
            base.OnCharacteristicChanged(gatt, characteristic);

            if (characteristic.GetValue() != null)
            {
                string characteristicUUID = characteristic.Uuid.ToString().ToUpper();
                switch (characteristicUUID)
                {
                    case "52052C11-E701-4782-99F5-8CE88DBB1505":
                        String headerHex = System.BitConverter.ToString(characteristic.GetValue()).Replace("-", "");
                        Helper.Print("OnCharacteristicChanged", $"Lock Sent - Length - {headerHex}", logtype: LogType.INFO);
                        // Header layout: bytes 0 and 1 are the length, little-endian; byte 2 goes
                        // to Rxencrypt; byte 3 is the destination. A header of four bytes or fewer
                        // leaves the previous values in place. Example: a header starting 2D 00
                        // announces 45 bytes.
                        if (characteristic.GetValue().Length > 4)
                        {
                            Rxlength = System.BitConverter.ToInt16(characteristic.GetValue(), 0);
                            Rxencrypt = characteristic.GetValue()[2];
                            RxDest = (Destination)characteristic.GetValue()[3];
                        }
                        if (firstconnection)
                        {
                            if (RxDest != Destination.AuthChallenge)
                            {
                                Helper.Print("OnCharacteristicChanged", "Lock really meant to say that it is a challenge... changing ", logtype: LogType.INFO);
                                RxDest = Destination.AuthChallenge;
                            }
                        }
                        firstconnection = false;

                        RxBuffer = new Byte[Rxlength];
                        bytesread = 0;
                        break;
                    case "52052C11-E701-4782-99F5-8CE88DBB1506":
                        Byte[] dataBytes = characteristic.GetValue();
                        challengeData = System.BitConverter.ToString(dataBytes).Replace("-", "");



                        Helper.Print("OnCharacteristicChanged", $"Lock Sent - Data - {challengeData}", logtype: LogType.INFO);

                        // Status markers are handled by OnChallengeReceived and are never copied
                        // into RxBuffer.
                        if (OnChallengeReceived(challengeData, gatt))
                        {
                            return;
                        }
                        else
                        {
                            try
                            {
                                // Copies at most 20 bytes per chunk, no more than remain, and no
                                // more than the chunk holds. Trace for Rxlength 45: 20 bytes at
                                // offset 0, 20 at offset 20, then 5 at offset 40, leaving
                                // bytesread at 45.
                                int bytestoread = (Rxlength > bytesread + 20) ? 20 : Rxlength - bytesread;
                                if (bytestoread > characteristic.GetValue().ToArray().Length)
                                {
                                    bytestoread = characteristic.GetValue().ToArray().Length;
                                }
                                Buffer.BlockCopy(characteristic.GetValue().ToArray(), 0, RxBuffer, bytesread, bytestoread);
                                bytesread += bytestoread;

                            }
                            catch (Exception ex)
                            {
                                // An error here, such as a chunk arriving before any header while
                                // RxBuffer is still null, is logged and the chunk is dropped.
                                LogWriter.WriteLog(LogType.ERROR, "CarData", "Error parsing data", ex);
                            }
                        }
                        break;
                    case "52052C11-E701-4782-99F5-8CE88DBB1507":
                        Helper.Print("OnCharacteristicChanged", $"Lock Sent - CRC - {challengeData}", logtype: LogType.INFO);

                        // The frame is checked only when exactly the announced number of bytes has
                        // arrived.
                        if (bytesread == Rxlength)
                        {
                            var crc16 = Helper.GenCrc16(RxBuffer, bytesread);
                            byte[] dataPartialArray = new Byte[characteristic.GetValue().Length];
                            Array.Copy(characteristic.GetValue().ToArray(), 0, dataPartialArray, 0, characteristic.GetValue().Length);
                            // The CRC16 over the received bytes must equal the first two bytes of
                            // the CRC value, read little-endian.
                            if (crc16 == (ushort)System.BitConverter.ToInt16(dataPartialArray, 0))
                            {

                                // ACK 01 uses a write with response; the error ACKs below use
                                // NoResponse.
                                BluetoothGattCharacteristic ackCharacteristic = dataService.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1508".ToLower()));
                                ackCharacteristic.WriteType = GattWriteType.Default;
                                ackCharacteristic.SetValue(Helper.StringToByteArray("01"));
                                bool prevent = await IsCharcteristicWritten();
                                IsWroteCharacteristic = false;
                                var writeResponse = gatt.WriteCharacteristic(ackCharacteristic);

                                // Replies to our own requests are encrypted with TempKey. The
                                // authentication exchange arrives while dataRequested is clear, so
                                // it is not decrypted.
                                if (dataRequested)
                                {
                                    dataRequested = false;
                                    var decryptedData = Helper.Decrypt(RxBuffer, auditData.TempKey);

                                    if (auditsrequested)
                                    {
                                        // An audit page is JSON with an "audits" array of objects
                                        // carrying "event" and "time", and each becomes an Audits
                                        // record. The next round then starts at once, and
                                        // returning here skips the destination routing below.
                                        JObject jObject = JObject.Parse(decryptedData);
                                        foreach (JToken audit in jObject.SelectTokens("audits").Children())
                                        {
                                            var auditRecord = new Audits
                                            {
                                                Event = (string)audit["event"],
                                                Time = (string)audit["time"]
                                            };

                                            m_audits.Add(auditRecord);
                                            Helper.Print("EVENT: " + auditRecord.Event + " TIME: " + auditRecord.Time);
                                        }
                                        Helper.Print("Requesting Audits");
                                        GetAudits(gatt);
                                        return;
                                    }

                                    // A decrypted reply that is not an audit page sets both flags,
                                    // which keeps the 1504 handler from writing the schedule.
                                    if (!prelimdbSent)
                                    {
                                        prelimdbSent = true;
                                        preliminaryAudit = true;
                                    }
                                }

                                //Authentication time
                                if (RxDest == Destination.AuthChallenge)
                                {
                                    // The challenge frame's last chunk (challengeData) is passed
                                    // to WriteAuthenticationCommand once. isAuthenticated is set
                                    // before the await, so a repeated challenge is ignored.
                                    Helper.Print("Challange data......");
                                    LogWriter.WriteLog(LogType.INFO, "OnCharacteristicChanged", $"AuthChallenge found, write security token for:{currentReader.Description}");
                                    if (!isAuthenticated)
                                    {
                                        AuditUtility.Percent = 0.40;
                                        isAuthenticated = true;
                                        await AuditUtility.WriteAuthenticationCommand(this, dataService, gatt, challengeData, auditData);


                                    }
                                }
                                else if (RxDest == Destination.ServerCommand || RxDest == Destination.BLECommandAuth)
                                {
                                    // A server-command reply is accepted only if the last chunk's
                                    // hex text contains the reader's serial number, compared
                                    // case-insensitively.
                                    Helper.Print("Authenticated......");
                                    if (!isServerCmdWritten && challengeData.ToLower().Contains(currentReader.SerialNumber.ToLower()))
                                    {
                                        isServerCmdWritten = true;
                                        LogWriter.WriteLog(LogType.INFO, "OnCharacteristicChanged", $"Authenticated, writing server command to open door:{currentReader.Description}");
                                        // After WriteConfig the flags arm the next stage.
                                        // dataRequested expects an encrypted reply, and
                                        // prelimdbSent with preliminaryAudit clear lets the
                                        // reader's next ACK on 1504 start the schedule write and
                                        // the audit rounds.
                                        await AuditUtility.WriteConfig(this, dataService, gatt, auditData);
                                        auditsrequested = false;
                                        dataRequested = true;
                                        prelimdbSent = true;
                                        preliminaryAudit = false;
                                    }
                                }
                                ackCharacteristic = null;
                            }
                            else
                            {
                                // On a CRC mismatch the frame is answered with 02 and its contents
                                // are not used.
                                BluetoothGattCharacteristic ackCharacteristic = dataService.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1508".ToLower()));
                                ackCharacteristic.WriteType = GattWriteType.NoResponse;
                                ackCharacteristic.SetValue(Helper.StringToByteArray("02"));
                                bool prevent = await IsCharcteristicWritten();
                                IsWroteCharacteristic = false;
                                var writeResponse = gatt.WriteCharacteristic(ackCharacteristic);
                                ackCharacteristic = null;
                            }
                        }

                        if (bytesread > Rxlength) //This should never happen
                        {
                            BluetoothGattCharacteristic ackCharacteristic = dataService.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1508".ToLower()));
                            ackCharacteristic.WriteType = GattWriteType.NoResponse;
                            ackCharacteristic.SetValue(Helper.StringToByteArray("04"));
                            bool prevent = await IsCharcteristicWritten();
                            IsWroteCharacteristic = false;
                            var writeResponse = gatt.WriteCharacteristic(ackCharacteristic);

                        }
                        else if (bytesread < Rxlength)
                        {
                            BluetoothGattCharacteristic ackCharacteristic = dataService.GetCharacteristic(Java.Util.UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1508".ToLower()));
                            ackCharacteristic.WriteType = GattWriteType.NoResponse;
                            ackCharacteristic.SetValue(Helper.StringToByteArray("03"));
                            bool prevent = await IsCharcteristicWritten();
                            IsWroteCharacteristic = false;
                            var writeResponse = gatt.WriteCharacteristic(ackCharacteristic);
                        }
                        break;
                    case "52052C11-E701-4782-99F5-8CE88DBB1504":
                        String ackHex = System.BitConverter.ToString(characteristic.GetValue()).Replace("-", "");
                        Helper.Print("OnCharacteristicChanged", $"Lock Sent - ACK of {ackHex}", logtype: LogType.INFO);
                        Byte[] ackdata = new Byte[characteristic.GetValue().Length];
                        Buffer.BlockCopy(characteristic.GetValue(), 0, ackdata, 0, characteristic.GetValue().Length);
                        Helper.Print("Lock Sent - ACK of " + BitConverter.ToString(ackdata));
                        // After the configuration write, the first ACK writes the schedule and
                        // starts audit retrieval; setting preliminaryAudit blocks any repeat.
                        if (prelimdbSent && !preliminaryAudit)
                        {
                            await AuditUtility.WriteSchedule(this, dataService, gatt, auditData);
                            preliminaryAudit = true;
                            GetAudits(gatt);
                        }
                        break;

                }
            }
        }
        /// <summary>
        /// Sets IsWroteCharacteristic when a write to one of the four listed characteristics
        /// completes, which ends an IsCharcteristicWritten wait early. Writes to any other
        /// characteristic leave the flag alone, so that wait runs its full 300 ms. The status is
        /// not checked.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            String characteristicUUID = characteristic.Uuid.ToString().ToUpper();
            switch (characteristicUUID)
            {
                case "52052C11-E701-4782-99F5-8CE88DBB1508":
                    IsWroteCharacteristic = true;
                    Helper.Print1("We ACKed Lock");
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1501":
                    IsWroteCharacteristic = true;
                    Helper.Print1("We Wrote Length Char to Lock");
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1502":
                    IsWroteCharacteristic = true;
                    Helper.Print1("We Wrote Data to Lock");
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1503":
                    IsWroteCharacteristic = true;
                    Helper.Print1("We Wrote CRC to Lock");
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Checks one chunk's hex text against three markers and returns true on a match, so the
        /// caller does not buffer that chunk. FAIL shows an authentication failure with Id 0 and
        /// disconnects. ACED clears the selected reader, marks the manager disconnected and
        /// disconnects. ACEF is consumed with no other effect. Any other text, or null, returns
        /// false.
        /// </summary>
        private bool OnChallengeReceived(String challengeData, BluetoothGatt gatt)
        {
            Helper.Print("OnChallengeReceived", $"challengeData :{challengeData}", logtype: LogType.INFO);
            bool retVal = false;
            switch (challengeData?.ToUpper())
            {
                case "FAIL":
                    retVal = true;
                    BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                    {
                        Description = "Authentication Failed.",
                        Id = 0,
                        Status = ActionType.UnableToConnect,
                        IsBluetoothOn = true
                    };
                    DisconnectGatt(gatt);
                    break;
                case "ACED":
                    retVal = true;
                    Helper.Print("OnChallengeReceived", "Hurray ******* Door open at:" + DateTime.Now, logtype: LogType.INFO);
                    App.appData.SelectedReaderId = 0;
                    DroidBleManager.IsConnected = false;
                    DisconnectGatt(gatt);
                    break;
                case "ACEF":
                    retVal = true;
                    break;
            }
            return retVal;
        }



        /// <summary>
        /// Subscribes to one characteristic in two steps. SetCharacteristicNotification enables
        /// local delivery, and writing the standard Client Characteristic Configuration descriptor
        /// (0x2902) tells the reader to send. 1506 uses notifications; every other characteristic
        /// uses indications, which the stack confirms for each value. A characteristic without that
        /// descriptor makes this throw; the error is logged and the chain stops there.
        /// </summary>
        private void CharactersticRegistration(BluetoothGattCharacteristic characteristic, BluetoothGatt gatt)
        {
            try
            {
                var x = gatt.SetCharacteristicNotification(characteristic, true);
                BluetoothGattDescriptor descriptor = characteristic.GetDescriptor(Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                characteristic.AddDescriptor(descriptor);
                if (characteristic.Uuid.ToString().ToLower() == "52052C11-E701-4782-99F5-8CE88DBB1506".ToLower())
                    descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
                else
                    descriptor.SetValue(BluetoothGattDescriptor.EnableIndicationValue.ToArray());
                // Completion arrives in OnDescriptorWrite, which starts the next subscription.
                gatt.WriteDescriptor(descriptor);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.ERROR, "CharactersticRegistration", "Error  in disconnecting GATT. :", ex);
            }

        }

        /// <summary>
        /// Posts the teardown to the main looper after 20 ms, so the call returns before anything
        /// is closed. The client is disconnected and closed only while IsConnected is true or when
        /// isError is passed. In every case DisconnectTimer is disposed and both connected flags
        /// end false, so a later call without isError only clears the timer.
        /// </summary>
        private void DisconnectGatt(BluetoothGatt gatt, bool isError = false)
        {
            try
            {
                Handler handler = new Handler(Looper.MainLooper);
                handler.PostDelayed(new Java.Lang.Runnable(() =>
                {
                    try
                    {
                        // Disconnect and close happen while IsConnected is true, or after a
                        // failed connection attempt. The 200 ms gap lets the disconnect start
                        // before Close releases the client.
                        if (gatt != null && (IsConnected || isError))
                        {
                            Helper.Print("TourBleGattCallback-DisconnectGatt", "Calling Gatt Disconnect", logtype: LogType.INFO);
                            gatt?.Disconnect();
                            System.Threading.Thread.Sleep(200);
                            Helper.Print("TourBleGattCallback-DisconnectGatt", "Calling Gatt Close", logtype: LogType.INFO);
                            gatt?.Close();
                            gatt = null;
                            IsConnected = false;
                        }

                        if (DisconnectTimer != null)
                        {
                            DisconnectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                            DisconnectTimer?.Dispose();
                            DisconnectTimer = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Android.Util.Log.Debug("DisconnectGatt", ex.Message);
                        LogWriter.WriteLog(LogType.ERROR, "TourBleGattCallback-DisconnectGatt", "Error  in disconnecting GATT. :", ex);
                    }
                    finally
                    {
                        DroidBleManager.IsConnected = IsConnected = false;
                    }

                }), 20);
            }
            catch (Exception gatte)
            {
                Android.Util.Log.Debug("DisconnectGatt", gatte.Message);
                LogWriter.WriteLog(LogType.ERROR, "DisconnectGatt", "Error  in disconnecting GATT. :", gatte);
            }


        }

        /// <summary>
        /// Stops and disposes both timers and clears their fields, so no further tick is scheduled;
        /// any error is ignored. The null checks allow for timers that OnConnectionStateChange or
        /// DisconnectGatt have already cleared.
        /// </summary>
        public void DisposeTimers()
        {
            try
            {
                if (ReconnectTimer != null)
                {
                    ReconnectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                    ReconnectTimer?.Dispose();
                    ReconnectTimer = null;
                }

                if (DisconnectTimer != null)
                {
                    DisconnectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                    DisconnectTimer?.Dispose();
                    DisconnectTimer = null;
                }
            }
            catch { };
        }


    }
}
