/*
 * Sends framed, encrypted commands to a lock reader over Bluetooth LE GATT in three writes: a
 * length header, the payload in 20-byte chunks, then a two-byte CRC. Each write sets the
 * characteristic value, awaits the callback's IsCharcteristicWritten signal, clears
 * IsWroteCharacteristic and calls WriteCharacteristic, retrying when that call returns false. Both
 * send methods raise the shared static Percent by 0.15 and report it to the scanner's unlock
 * state. On any exception they call Restart, which disconnects and closes the GATT connection on
 * the main looper and then starts scanning again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class NoTourUtility
    {
        /// <summary>
        /// Shared unlock progress value; each completed command write adds 0.15 before it is passed
        /// to SetDoorUnlockState, and nothing in this class resets it.
        /// </summary>
        public static double Percent { get; set; }

        /// <summary>
        /// Sends a server-issued command: hyphens are removed, it is encrypted with tempKey, turned
        /// from hex into bytes and sent as a 48-byte payload. When commandState is
        /// ServerCmdBLEDisconnected, a non-null ReconnectTimer is armed once after the write.
        /// </summary>
        public static async Task WriteServerCommand(NoTourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, string serverCommand, string tempKey, BLEReaderDetails currentReader, UnlockCommandState commandState,System.Threading.Timer ReconnectTimer)
        {
            try
            {
                bool status = false;
                int retryCounter = 0;

                string formattedCommand = serverCommand;
                formattedCommand = formattedCommand.Replace("-", "");

                string encyptedCmd = Helper.Encrypt(formattedCommand, tempKey);

                byte[] serverCommandBytes = Helper.StringToByteArray(encyptedCmd.ToLower());

                //Length Packet 
                var serverCommandLength = new byte[20];
                // The low two bytes of the payload length go into bytes 0-1 (low byte first on
                // little-endian devices), and the rest of the 20-byte header stays zero apart from
                // bytes 2 and 3.
                System.Buffer.BlockCopy(BitConverter.GetBytes(serverCommandBytes.Length), 0, serverCommandLength, 0, 2);
                serverCommandLength[2] = 0x02;
                serverCommandLength[3] = 0x04;

                string crcValue = Helper.GenCrc16(serverCommandBytes, serverCommandBytes.Length).ToString("X4");

                var crcValue1 = crcValue.Substring(0, 2);
                var crcValue2 = crcValue.Substring(2, 2);
                // Swaps the two hex byte pairs so the CRC goes out low byte first, e.g. "1A2B"
                // becomes "2B1A".
                crcValue = crcValue2 + crcValue1;

                //Write Header-Length info
                BluetoothGattCharacteristic lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));

                // The length header is written without response; the payload chunks below use the
                // default write type with response.
                lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                lengthCharacteristics.SetValue(serverCommandLength);
                // Waits on the callback before clearing the flag and issuing the next write, so
                // this write is sent only after IsCharcteristicWritten returns; the returned
                // status is not checked.
                status = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                bool isLengthWritten = gatt.WriteCharacteristic(lengthCharacteristics);

                // A false return from WriteCharacteristic is retried with a freshly fetched
                // characteristic; the counter runs 0..5 before incrementing, so at most six
                // retries follow the first attempt, and the code continues even if all fail.
                while (!isLengthWritten && retryCounter <= 5)
                {
                    retryCounter++;
                    lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));

                    lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                    lengthCharacteristics.SetValue(serverCommandLength);
                    status = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    isLengthWritten = gatt.WriteCharacteristic(lengthCharacteristics);
                }
                // The counter is shared by the header, chunk and CRC stages, so it must be reset
                // between them or one stage's retries would reduce the next stage's budget.
                retryCounter = 0;

                Helper.Print("WriteServerCommand", "rxLen chactristic written", LogType.Event);

                int dataSrc = 0;

                // Offsets 0, 20 and 40 send 20, 20 and 8 bytes, a fixed total of 48 bytes; a
                // shorter payload makes Array.Copy throw and leads to Restart, and bytes past 48
                // are not sent.
                while (dataSrc <= 40)
                {
                    var chunk = new byte[20];
                    if (dataSrc == 40)
                    {
                        chunk = new byte[8];
                        Array.Copy(serverCommandBytes, dataSrc, chunk, 0, 8);
                    }
                    else
                    {
                        Array.Copy(serverCommandBytes, dataSrc, chunk, 0, 20);
                    }
                    BluetoothGattCharacteristic dataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));

                    dataCharacteristics.WriteType = GattWriteType.Default;

                    dataCharacteristics.SetValue(chunk);
                    status = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    bool isDataWritten = gatt.WriteCharacteristic(dataCharacteristics);
                    while (!isDataWritten && retryCounter <= 5)
                    {
                        retryCounter++;
                        dataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));

                        dataCharacteristics.WriteType = GattWriteType.Default;

                        dataCharacteristics.SetValue(chunk);
                        status = await gattCallback.IsCharcteristicWritten();
                        gattCallback.IsWroteCharacteristic = false;
                        isDataWritten = gatt.WriteCharacteristic(dataCharacteristics);
                    }

                    // Logs the retries for this chunk and resets the counter so each chunk gets
                    // its own retry budget.
                    if (retryCounter > 0)
                    {
                        Helper.Print("WriteServerCommand", retryCounter + " times failed to write data", LogType.Event);
                        retryCounter = 0;
                    }

                    dataSrc = dataSrc + 20;
                }

                Helper.Print("WriteServerCommand", "rxData characteristic written", LogType.Event);

                BluetoothGattCharacteristic crcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));

                // The CRC characteristic's write type is not set here, so it keeps whatever type
                // the characteristic already has.
                crcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                status = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                bool isCrcDataWritten = gatt.WriteCharacteristic(crcCharacteristics);

                while (!isCrcDataWritten && retryCounter <= 5)
                {
                    retryCounter++;
                    crcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));

                    crcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                    status = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    isCrcDataWritten = gatt.WriteCharacteristic(crcCharacteristics);
                }
                retryCounter = 0;

                Helper.Print("WriteServerCommand", "rx Crc Charactristic written", LogType.Event);

                Helper.Print("WriteServerCommand", "Server command written", LogType.Event);

                if (BleScanUtil.DeviceScanner != null)
                {
                    // The assignment inside the argument raises the shared Percent by 0.15 and
                    // passes the new value, e.g. 0.30 becomes 0.45.
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, Percent = Percent+0.15);
                }

                if (commandState == UnlockCommandState.ServerCmdBLEDisconnected)
                {
                    if (ReconnectTimer != null)
                        ReconnectTimer.Change(400, Timeout.Infinite);
                }
            }
            catch (Exception ex)
            {
                Helper.Print("WriteServerCommand", "Error during writting server command", LogType.Error, ex);
                // Any failure in encryption, conversion or a GATT call ends here; the connection
                // is torn down and scanning restarts.
                Restart(gatt);
            }
        }

        /// <summary>
        /// Answers the reader's challenge with a 128-byte frame: the Duid, the challenge encrypted
        /// with the lock's TempKey, and the SyderoSecurityToken, followed by a CRC over those 128
        /// bytes.
        /// </summary>
        public static async Task WriteAuthenticationCommand(NoTourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, string challengeData, OfflineLockDetail syderoLockDetails, BLEReaderDetails currentReader)
        {
            try
            {
                bool status = false;
                int retryCounter = 0;

                Helper.Print("WriteAuthenticationCommand", "Writting Authentication command", LogType.Event);

                // Removes spaces and angle brackets so the challenge is plain hex before it is
                // encrypted.
                challengeData = challengeData.Replace(" ", "");
                challengeData = challengeData.Replace("<", "");
                challengeData = challengeData.Replace(">", "");

                //Length Packet
                var authCommandLength = Helper.StringToByteArray("80000203");

                //Encypted Challenger data , TempKey and SyderoSecurity Token
                string encyptedChallengeData = Helper.Encrypt(challengeData, syderoLockDetails.TempKey, 16);

                string securityToken = syderoLockDetails.SyderoSecurityToken;

                // The three parts are joined as hex text; the chunk loop below expects this to
                // decode to at least 128 bytes.
                string authCmdRequest = syderoLockDetails.Duid + encyptedChallengeData + securityToken;

                byte[] authCommandBytes = Helper.StringToByteArray(authCmdRequest.ToLower());

                // Unlike the server command, the CRC length is fixed at 128 rather than taken from
                // the array length, matching the number of bytes the chunk loop sends.
                string crcValue = Helper.GenCrc16(authCommandBytes, 128).ToString("X4");

                var crcValue1 = crcValue.Substring(0, 2);
                var crcValue2 = crcValue.Substring(2, 2);
                crcValue = crcValue2 + crcValue1;

                //Write Lenght Info
                BluetoothGattCharacteristic lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));

                lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                // The four header bytes 80 00 02 03 follow the same layout as the server command
                // header: the first two bytes give 128 low byte first.
                lengthCharacteristics.SetValue(authCommandLength);
                status = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                bool isLengthWritten = gatt.WriteCharacteristic(lengthCharacteristics);

                while (!isLengthWritten && retryCounter <= 5)
                {
                    retryCounter++;
                    lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));

                    lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                    lengthCharacteristics.SetValue(authCommandLength);
                    status = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    isLengthWritten = gatt.WriteCharacteristic(lengthCharacteristics);
                }

                retryCounter = 0;

                Helper.Print("WriteAuthenticationCommand", "rxLen chactristic written", LogType.Event);

                // Adds a 70 ms pause between the length header and the first data chunk.
                await Task.Delay(70);

                int dataSrc = 0;
                // Offsets 0 through 100 each send 20 bytes (120 in all) and offset 120 sends the
                // last 8, giving 128 bytes in seven writes.
                while (dataSrc <= 120)
                {
                    var chunk = new byte[20];
                    if (dataSrc == 120)
                    {
                        chunk = new byte[8];
                        Array.Copy(authCommandBytes, dataSrc, chunk, 0, 8);
                    }
                    else
                    {
                        Array.Copy(authCommandBytes, dataSrc, chunk, 0, 20);
                    }

                    BluetoothGattCharacteristic rxDataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));

                    rxDataCharacteristics.WriteType = GattWriteType.Default;

                    bool isValueSet = rxDataCharacteristics.SetValue(chunk);
                    status = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    bool isDataWritten= gatt.WriteCharacteristic(rxDataCharacteristics);
                    while (!isDataWritten && retryCounter <= 5)
                    {
                        retryCounter++;
                        rxDataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));

                        rxDataCharacteristics.WriteType = GattWriteType.Default;

                        rxDataCharacteristics.SetValue(chunk);
                        status = await gattCallback.IsCharcteristicWritten();
                        gattCallback.IsWroteCharacteristic = false;
                        isDataWritten = gatt.WriteCharacteristic(rxDataCharacteristics);
                    }

                    if (retryCounter > 0)
                    {
                        Helper.Print("WriteServerCommand", retryCounter + " times failed to write data", LogType.Event);

                        retryCounter = 0;
                    }
                    // The counter is reset after every chunk, whether or not retries happened, so
                    // each chunk's retry budget starts at zero.
                    retryCounter = 0;
                    dataSrc = dataSrc + 20;
                }
                Helper.Print("WriteAuthenticationCommand", "rxData charactristic wriiten", LogType.Event);

                BluetoothGattCharacteristic rxCrcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));

                rxCrcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                // This first CRC attempt is issued without awaiting the callback or clearing the
                // flag; only the retries below do both.
                bool isCrcWritten = gatt.WriteCharacteristic(rxCrcCharacteristics);

                while (!isCrcWritten && retryCounter <= 5)
                {
                    retryCounter++;
                    rxCrcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));

                    rxCrcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                    status = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    isCrcWritten = gatt.WriteCharacteristic(rxCrcCharacteristics);
                }

                retryCounter = 0;
                Helper.Print("WriteAuthenticationCommand", "rxCrc charactristic wriiten", LogType.Event);

                Helper.Print("WriteAuthenticationCommand", "Authentication data wriiten now", LogType.Event);

                if (BleScanUtil.DeviceScanner != null)
                {
                    // Raises the shared Percent by 0.15, as the server command does, so each
                    // successful command advances the progress value by the same amount.
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, Percent = Percent + 0.15);
                }
            }
            catch (Exception ex)
            {
                // Here the restart is scheduled before the error is logged, and only the exception
                // message is kept.
                Restart(gatt);
                Helper.Print("WriteAuthenticationCommand","Error :"+ ex.Message, LogType.Event);
            }
        }

        /// <summary>
        /// Tears down the connection and restarts scanning; the work is posted to the main looper
        /// with a 20 ms delay, so this method returns before the disconnect happens.
        /// </summary>
        static void Restart(BluetoothGatt gatt)
        {
            try
            {
                var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
                handler.PostDelayed(new Java.Lang.Runnable(() =>
                {
                    // With a null gatt nothing runs, and scanning is not restarted either.
                    if (gatt != null)
                    {
                        try
                        {
                            Helper.Print("NoTourUtility-Restart", "Calling Gatt Disconnect", LogType.Event);
                            gatt.Disconnect();
                            // Waits 200 ms between Disconnect and Close, blocking the main looper
                            // thread while it does.
                            System.Threading.Thread.Sleep(200);
                            Helper.Print("NoTourUtility-Restart", "Calling Gatt Close", LogType.Event);
                            gatt.Close();
                            // Clearing the captured variable only affects this closure; the
                            // caller's BluetoothGatt reference is unchanged.
                            gatt = null;
                        }
                        catch (Exception ex)
                        {
                            Android.Util.Log.Debug("NoTourUtility-Restart", ex.Message);
                        }
                        finally
                        {
                            // Scanning restarts even if Disconnect or Close threw, because this
                            // runs in finally.
                            BleScanUtil.Start();
                        }
                    }
                }), 20);

            }
            catch (Exception ex)
            {
                // Only errors from creating or posting the handler land here; errors inside the
                // posted runnable are caught and logged within it.
                Helper.Print("Restart","Error: "+ex.Message,LogType.Event);
            }
        }
    }
}
