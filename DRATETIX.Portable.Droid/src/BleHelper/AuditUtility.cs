/*
 * Sends three kinds of data to a lock over Bluetooth LE: an authentication command, a
 * configuration record and a schedule record. Each write method follows the same sequence on one
 * GATT service. It writes a length header to the characteristic ending 1501, then the payload in
 * 20-byte chunks to the one ending 1502, then a two-byte CRC to the one ending 1503. Before each
 * write it awaits the shared callback's IsCharcteristicWritten and clears IsWroteCharacteristic,
 * so the writes go out one at a time. A finished step adds 0.1 to the shared static Percent and
 * reports it to the device scanner, while some failures hand the connection to Restart.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Droid.BleHelper
{
    /// <summary>
    /// Holds only static members, so the progress value and the helpers are shared by every caller
    /// in the process.
    /// </summary>
    public class AuditUtility
    {       
        /// <summary>
        /// Progress value shared across all three write methods. Each one that completes adds 0.1,
        /// and nothing in this class ever resets it.
        /// </summary>
        public static double Percent { get; set; }
        #region writing Audit
        /// <summary>
        /// Builds a fixed-size 128-byte authentication command from the lock identifiers and the
        /// challenge, then sends the length header, the data chunks and the CRC in that order. Any
        /// exception, including a command shorter than 128 bytes, ends in Restart, which drops the
        /// connection.
        /// </summary>
        public static async Task WriteAuthenticationCommand(AuditBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, string challengeData, LockData lockData)
        {
            try
            {
                Boolean b = false;
                Helper.Print1("start authentication");               

                int retryCounter = 0;

                Helper.Print("WriteAuthenticationCommand", "Writting Authentication command");
                // Strips spaces and angle brackets so the challenge is a bare string, for example
                // "<0a 1b>" becomes "0a1b".
                challengeData= challengeData.Replace(" ","");
                challengeData= challengeData.Replace("<","");
                challengeData = challengeData.Replace(">", "");
                /****************** First writing Authentication command length ***************/
                byte[] authCommandLength = Helper.StringToByteArray("80000203");

                /****************** preparing data ***************/
                
                String challengeCr = Helper.Encrypt(challengeData,lockData.TempKey,16);
                String apSk = Helper.Encrypt(lockData.SyderoSecurityToken, lockData.SiteKey);
                
                // The three parts are concatenated as strings and lower-cased before conversion.
                // The chunk loop below reads exactly 128 bytes from the result, so a shorter
                // command makes Array.Copy throw.
                var authCommand = lockData.Duid + challengeCr + apSk;

                byte[] authCommandBytes = Helper.StringToByteArray(authCommand.ToLower());
                // The CRC covers the first 128 bytes, the same span the chunk loop sends.
                String crcValue = Helper.GenCrc16(authCommandBytes, 128).ToString("X4");
                var crcHigh = crcValue.Substring(0, 2);
                var crcLow = crcValue.Substring(2, 2);
                // Swaps the two hex byte pairs so the low byte goes first. For example, a CRC of
                // 0x1A2B formats as "1A2B" and is sent as "2B1A".
                crcValue = crcLow + crcHigh;
                // The length header is a constant here rather than computed from the command,
                // because the command size is fixed.
                BluetoothGattCharacteristic lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));
                lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                lengthCharacteristics.SetValue(authCommandLength);

                // Waits on the callback for the previous write before clearing the shared flag.
                // Clearing it afterwards is what lets the next wait track this write and not an
                // earlier one.
                b = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                /****************** writing length ***************/
                Helper.Print1("Length Writing");
                Boolean rxLengthWriteResponse = gatt.WriteCharacteristic(lengthCharacteristics);
                b = await gattCallback.IsCharcteristicWritten();
                // A write that returns false is retried while retryCounter is at most 5. That
                // allows up to six retries, or seven attempts in all, before the loop moves on
                // without an error.
                while (!rxLengthWriteResponse && retryCounter <= 5)
                {
                    retryCounter++;
                    lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));
                    lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                    lengthCharacteristics.SetValue(authCommandLength);
                    b = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    Helper.Print1("Length re-writing");
                    rxLengthWriteResponse = gatt.WriteCharacteristic(lengthCharacteristics);
                }
                // Reset so the data chunks get their own retry budget.
                retryCounter = 0;
                Helper.Print("WriteAuthenticationCommand", "rxLen chactristic written");
                /****************** write  ***************/
                int dataSrc = 0;
                // Offsets 0, 20, 40, 60, 80 and 100 each send 20 bytes, and offset 120 sends the
                // last 8. That makes 7 writes totalling 128 bytes.
                while (dataSrc <= 120)
                {
                    byte[] chunk = new byte[20];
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
                    // Data chunks use the default write type, which waits for a response. The
                    // length header above used NoResponse.
                    rxDataCharacteristics.WriteType = GattWriteType.Default;
                    Boolean writeState = rxDataCharacteristics.SetValue(chunk);
                    b =await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    Helper.Print1("data Writing");
                    bool rxDataCharResponse = gatt.WriteCharacteristic(rxDataCharacteristics);
                    while (!rxDataCharResponse && retryCounter <= 5)
                    {
                        retryCounter++;
                        rxDataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));
                        rxDataCharacteristics.WriteType = GattWriteType.Default;
                        writeState = rxDataCharacteristics.SetValue(chunk);
                        b = await gattCallback.IsCharcteristicWritten();
                        gattCallback.IsWroteCharacteristic = false;
                        Helper.Print1("data re-writing");
                        rxDataCharResponse = gatt.WriteCharacteristic(rxDataCharacteristics);
                    }
                    // Only logs how many retries the chunk needed. Either way the loop continues
                    // with the next chunk and a fresh counter.
                    if (retryCounter > 0)
                    {
                        Helper.Print("WriteServerCommand", $"{retryCounter} times failed to write data");
                        Helper.Print($"WriteServerCommand{retryCounter} times failed to write data");
                        retryCounter = 0;
                    }
                    
                    retryCounter = 0;
                    dataSrc = dataSrc + 20;
                }
                Helper.Print("WriteAuthenticationCommand", "rxData charactristic wriiten");
                /****************** write CRC  ***************/
                BluetoothGattCharacteristic rxCrcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));
                // No write type is set on the CRC characteristic here, so it keeps whatever type
                // it already has.
                rxCrcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                b = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                Helper.Print1("crc Writing");
                Boolean rxCrcCharResponse = gatt.WriteCharacteristic(rxCrcCharacteristics);
                // CRC retries reuse the same characteristic object with its value already set.
                while (!rxCrcCharResponse && retryCounter <= 5)
                {
                    retryCounter++;
                    b = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    Helper.Print1("data crc- re writing");
                    rxCrcCharResponse = gatt.WriteCharacteristic(rxCrcCharacteristics);
                }
                retryCounter = 0;
                Helper.Print("WriteAuthenticationCommand", "rxCrc charactristic wriiten");
                Helper.Print("WriteAuthenticationCommand", "Authentication data wriiten now");

                
                // The Percent increment sits inside the argument list, so progress advances only
                // when a scanner exists.
                if (BleScanUtil.DeviceScanner != null)
                        BleScanUtil.DeviceScanner.SetDoorUnlockState(lockData.ReaderDetails, Percent=Percent+0.1);

                Helper.Print1("end authentication");
            }
            catch (Exception ex)
            {
                // Restart is posted before logging, so the disconnect runs later on the main
                // thread.
                Restart(gatt);
                Helper.Print("WriteAuthenticationCommand", "Error :" + ex.Message);
            }
        }

        /// <summary>
        /// Builds a JSON configuration record with the current local time and the reader number,
        /// encrypts it, and sends it as a length header, 20-byte chunks and a CRC. Unlike the other
        /// two methods, a failure here is only logged and the connection is not restarted.
        /// </summary>
        public static async Task WriteConfig(AuditBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, LockData lockData)
        {
            try
            {
                Boolean b = false;
                Helper.Print1("start config");
                int retryCounter = 0;
                
                // The null-conditional reads tolerate a missing lockData, but lockData.TempKey
                // below would then throw and land in the catch.
                var readerNumber = lockData?.ReaderDetails?.ReaderNumber;
                var model = lockData?.ReaderDetails?.Model;
                // Timestamp down to milliseconds in local time, 17 digits, for example
                // "20240101093005123".
                var time = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");

                var configStr = "{\"config\":{\"relock\": 5,\"dstEnable\": 1,\"dstStart\": \"3022\",\"dstEnd\": \"B012\",\"bprEn\": \"T\",\"rtcTime\": \"" + time + "\",\"jagSectors\": 4,\"lockId\": " + readerNumber + ",\"groupIds\": [9999]}}";
                Helper.Print(configStr);
                byte[] recordBytes = System.Text.Encoding.Default.GetBytes(configStr);
                // The hex form is used only to log its length, which is twice the byte count.
                var recordHex = BitConverter.ToString(recordBytes);
                Helper.Print("length of config record is : " + recordBytes.Length);
                recordHex = recordHex.Replace("-", "");
                Helper.Print("length of hexString is : " + recordHex.Length);
                var configData = Helper.Encrypt2(configStr, lockData.TempKey);
                Helper.Print("Length of encrypted config record is " + configData.Length);
                // The encrypted result is lower-cased and converted to bytes. These bytes, not the
                // plain JSON, are what gets chunked and checksummed.
                var configBytes = Helper.StringToByteArray(configData.ToLower());   
                Helper.Print(configBytes.Length.ToString());
           
                // The header is a full 20-byte buffer. For example, 96 encrypted bytes give 0x60,
                // 0x00 in bytes 0 and 1, followed by the two type bytes and 16 zero bytes.
                byte[] configLength = new Byte[20];
                // Only the two lowest bytes of the length are kept, low byte first on a
                // little-endian device, so lengths above 65535 would be truncated.
                Buffer.BlockCopy(BitConverter.GetBytes(configBytes.Length), 0, configLength, 0, 2);
                configLength[2] = 0x02; //Command Type
                configLength[0x03] = 0x04; //Data Type

                b = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                BluetoothGattCharacteristic lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));
                lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                lengthCharacteristics.SetValue(configLength);
                Helper.Print1("Length Writing");
                Boolean rxLengthWriteResponse = gatt.WriteCharacteristic(lengthCharacteristics);
                // Length retries resend the same characteristic object and do not look it up
                // again.
                while (!rxLengthWriteResponse && retryCounter <= 5)
                {
                    retryCounter++;
                    b = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic =false;
                    Helper.Print1("Length re-Writing");
                    rxLengthWriteResponse = gatt.WriteCharacteristic(lengthCharacteristics);
                }
                retryCounter = 0;
                Helper.Print("WriteConfig", "rxLen chactristic written");
                /****************** write  ***************/
                int chunkSize = 20;
                int i = 0;
                while (i < configBytes.Length)
                {
                    byte[] chunk = new byte[20];
                    // For example, with 50 bytes the chunks hold 20, 20 and 10 bytes. The chunk
                    // buffer is always 20 bytes, so the last write is padded with 10 zero bytes.
                    // Empty input sends no chunks.
                    chunkSize = configBytes.Length > (i + 20) ? 20 : configBytes.Length - i;
                    Array.Copy(configBytes, i, chunk, 0, chunkSize);                    
                    b = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;

                    BluetoothGattCharacteristic rxDataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));
                    rxDataCharacteristics.WriteType = GattWriteType.Default;
                    Boolean writeState = rxDataCharacteristics.SetValue(chunk);
                    Helper.Print1("data writing");
                    bool rxDataCharResponse = gatt.WriteCharacteristic(rxDataCharacteristics);
                    while (!rxDataCharResponse && retryCounter <= 5)
                    {
                        retryCounter++;
                        b = await gattCallback.IsCharcteristicWritten();
                        gattCallback.IsWroteCharacteristic = false;
                        rxDataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));
                        rxDataCharacteristics.WriteType = GattWriteType.Default;
                        writeState = rxDataCharacteristics.SetValue(chunk);
                        Helper.Print1("data re-writing");
                        rxDataCharResponse = gatt.WriteCharacteristic(rxDataCharacteristics);
                    }
                    if (retryCounter > 0)
                    {
                        Helper.Print("WriteConfig", $"{retryCounter} times failed to write data");
                        Helper.Print1($"WriteConfig {retryCounter} times failed to write data");
                        retryCounter = 0;
                    }
                    retryCounter = 0;
                    i = i + 20;
                }
                Helper.Print("WriteConfig", "rxData charactristic wriiten");
                /****************** calculate CRC ***************/
                String crcValue = Helper.GenCrc16(configBytes, configBytes.Length).ToString("X4");                
                var crcHigh = crcValue.Substring(0, 2);
                var crcLow = crcValue.Substring(2, 2);
                crcValue = crcLow + crcHigh;
                Helper.Print("CRC   " + crcValue);
                /****************** write CRC  ***************/

                b = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                BluetoothGattCharacteristic rxCrcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));
                // The CRC is written with NoResponse, as the length header is.
                rxCrcCharacteristics.WriteType = GattWriteType.NoResponse;
                rxCrcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                Helper.Print1("data crc-writing");
                Boolean rxCrcCharResponse = gatt.WriteCharacteristic(rxCrcCharacteristics);
                while (!rxCrcCharResponse && retryCounter <= 5)
                {
                    retryCounter++;
                    b = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    rxCrcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));
                    rxCrcCharacteristics.WriteType = GattWriteType.NoResponse;
                    rxCrcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                    rxCrcCharResponse = gatt.WriteCharacteristic(rxCrcCharacteristics);
                }
                retryCounter = 0;
                Helper.Print("WriteConfig", "rxCrc charactristic written");
                Helper.Print1("Done writing Config");
                // Progress is counted only when every write above got past its retries without
                // throwing.
                if (BleScanUtil.DeviceScanner != null)
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(lockData.ReaderDetails, Percent=Percent+0.1);
                Helper.Print1("end config");
            }
            catch (Exception ex)
            {
                Helper.Print("EXCEPTION ************************");
                // Logs the reader description when it is available and does not disconnect.
                LogWriter.WriteLog(LogType.ERROR, "Tour.WriteConfig", string.Format("exception for:{0}", lockData?.ReaderDetails?.Description), ex);
            }  
        }

        /// <summary>
        /// Sends a fixed JSON schedule record, encrypted with the lock's temporary key, using the
        /// same length-chunk-CRC sequence as WriteConfig. Failures are logged and followed by
        /// Restart.
        /// </summary>
        public static async Task WriteSchedule(AuditBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, LockData lockData)
        {
            try
            {
                Boolean b = false;
                Helper.Print1("start schedule");
                int retryCounter = 0; 

                // The record is a constant. Only the encryption key varies between locks.
                var scheduleStr = "{\"db\":[{\"schedules\":[{\"days\": [\"Su\",\"Mo\",\"Tu\",\"We\",\"Th\",\"Fr\",\"Sa\"],\"strtHr\": 0, \"strtMn\": 0, \"lngth\": 1439 }] }] }";
                Helper.Print(scheduleStr);
                byte[] recordBytes = System.Text.Encoding.Default.GetBytes(scheduleStr);
                var recordHex = BitConverter.ToString(recordBytes);
                Helper.Print("length of scheduledb record is : " + recordBytes.Length);
                recordHex = recordHex.Replace("-", "");
                Helper.Print("length of hexString is : " + recordHex.Length);
                var scheduleData = Helper.Encrypt2(scheduleStr, lockData.TempKey);
                Helper.Print("Length of encrypted schedule record is " + scheduleData.Length);
                var scheduleBytes = Helper.StringToByteArray(scheduleData.ToLower());
                Helper.Print(scheduleBytes.Length.ToString());
                /****************** First writing length ***************/
                byte[] scheduleLength = new Byte[20];
                // Same 20-byte header layout as in WriteConfig: a two-byte length, then the
                // command and data type bytes, then zeros.
                Buffer.BlockCopy(BitConverter.GetBytes(scheduleBytes.Length), 0, scheduleLength, 0, 2);
                scheduleLength[2] = 0x02; //Command Type
                scheduleLength[0x03] = 0x04; //Data Type

                /***********  wrining on length characteristics ********/
                b = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                BluetoothGattCharacteristic lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));
                lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                lengthCharacteristics.SetValue(scheduleLength);
                Helper.Print1("Length Writing");
                Boolean rxLengthWriteResponse = gatt.WriteCharacteristic(lengthCharacteristics);
                while (!rxLengthWriteResponse && retryCounter <= 5)
                {
                    retryCounter++;
                    b = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    lengthCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1501"));
                    lengthCharacteristics.WriteType = GattWriteType.NoResponse;
                    lengthCharacteristics.SetValue(scheduleLength);
                    Helper.Print1("Length re-Writing");
                    rxLengthWriteResponse = gatt.WriteCharacteristic(lengthCharacteristics);
                }

                retryCounter = 0;
                Helper.Print("WriteSchedule", "rxLen chactristic written");
                /****************** write  ***************/
                int chunkSize = 20;
                int i = 0;
                while (i < scheduleBytes.Length)
                {
                    byte[] chunk = new byte[20];
                    chunkSize = scheduleBytes.Length > (i + 20) ? 20 : scheduleBytes.Length - i;
                    Array.Copy(scheduleBytes, i, chunk, 0, chunkSize);
                    /***********  writing data chacterestics ********/
                    BluetoothGattCharacteristic rxDataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));
                    rxDataCharacteristics.WriteType = GattWriteType.Default;
                    Boolean writeState = rxDataCharacteristics.SetValue(chunk);
                    // In this loop the flag is cleared and the chunk written first, and the
                    // callback is awaited after the write.
                    gattCallback.IsWroteCharacteristic = false;
                    Helper.Print1("data Writing");
                    bool rxDataCharResponse = gatt.WriteCharacteristic(rxDataCharacteristics);
                    b = await gattCallback.IsCharcteristicWritten();
                    while (!rxDataCharResponse && retryCounter <= 5)
                    {
                        retryCounter++;
                        b = await gattCallback.IsCharcteristicWritten();
                        gattCallback.IsWroteCharacteristic = false;
                        rxDataCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1502"));
                        rxDataCharacteristics.WriteType = GattWriteType.Default;
                        writeState = rxDataCharacteristics.SetValue(chunk);
                        Helper.Print1("data re-Writing");
                        rxDataCharResponse = gatt.WriteCharacteristic(rxDataCharacteristics);
                    }
                    if (retryCounter > 0)
                    {
                        Helper.Print("WriteSchedule", $"{retryCounter} times failed to write data");
                        Helper.Print1($"WriteSchedule {retryCounter} times failed to write data");
                        retryCounter = 0;
                    }
                    retryCounter = 0;
                    i = i + 20;
                }
                /****************** calculate CRC ***************/
                String crcValue = Helper.GenCrc16(scheduleBytes, scheduleBytes.Length).ToString("X4");                
                var crcHigh = crcValue.Substring(0, 2);
                var crcLow = crcValue.Substring(2, 2);
                crcValue = crcLow + crcHigh;
                Helper.Print("CRC   " + crcValue);
                /****************** write CRC  ***************/
                b = await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                BluetoothGattCharacteristic rxCrcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));
                rxCrcCharacteristics.WriteType = GattWriteType.NoResponse;
                rxCrcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                Helper.Print1("crc Writing");
                Boolean rxCrcCharResponse = gatt.WriteCharacteristic(rxCrcCharacteristics);
                while (!rxCrcCharResponse && retryCounter <= 5)
                {
                    retryCounter++;
                    b = await gattCallback.IsCharcteristicWritten();
                    gattCallback.IsWroteCharacteristic = false;
                    rxCrcCharacteristics = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1503"));
                    rxCrcCharacteristics.WriteType = GattWriteType.NoResponse;
                    rxCrcCharacteristics.SetValue(Helper.StringToByteArray(crcValue));
                    Helper.Print1("crc re- Writing");
                    rxCrcCharResponse = gatt.WriteCharacteristic(rxCrcCharacteristics);
                }
                retryCounter = 0;
                Helper.Print("WriteSchedule", "rxCrc charactristic wriiten");
                Helper.Print("Done writing Schedule");
                Helper.Print1("end schedule");
                // Progress is reported after the final log lines, again only when a scanner
                // exists.
                if (BleScanUtil.DeviceScanner != null)
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(lockData.ReaderDetails, Percent=Percent+0.1);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.ERROR, "Tour.WriteSchedule", string.Format("exception for:{0}", lockData?.ReaderDetails?.Description), ex);
                // Restart runs after the error is logged.
                Restart(gatt);
            }
        }

        /// <summary>
        /// Tears down a GATT connection asynchronously and marks the manager as disconnected.
        /// Exceptions while scheduling or inside the teardown are logged and not rethrown.
        /// </summary>
        internal static void Restart(BluetoothGatt gatt)
        {
            try
            {
                // Posts to the main looper with a 20 ms delay, so the caller returns before the
                // disconnect happens.
                var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
                handler.PostDelayed(new Java.Lang.Runnable(() =>
                {
                    // If gatt is null nothing runs, and IsConnected is left unchanged.
                    if (gatt != null)
                    {
                        try
                        {
                            Helper.Print("TourUtility-Restart", "Calling Gatt Disconnect");
                            gatt.Disconnect();
                            // Pauses 200 ms between Disconnect and Close. This blocks the main
                            // thread for that time.
                            System.Threading.Thread.Sleep(200);
                            Helper.Print("TourUtility-Restart", "Calling Gatt Close");
                            gatt.Close();
                            gatt = null;
                        }
                        catch (System.Exception ex)
                        {
                            Android.Util.Log.Debug("TourUtility-Restart", ex.Message);
                        }
                        finally
                        {
                            // Runs even when Disconnect or Close throws, so the connection flag is
                            // always cleared once a non-null gatt was handled.
                            DroidBleManager.IsConnected = false;
                        }
                    }
                }), 20);
            }
            catch (Exception ex)
            {
                // Catches only failures in creating or posting the runnable. Errors during the
                // teardown itself are logged inside the runnable.
                Helper.Print("Restart", "Error: " + ex.Message);
            }
        }
        #endregion
    }
}
