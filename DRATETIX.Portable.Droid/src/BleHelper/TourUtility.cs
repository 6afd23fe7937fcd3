using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using Newtonsoft.Json;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Droid.BleHelper
{
    /// <summary>
    /// Static helpers that tour a lock over BLE: authentication, configuration, schedule and the
    /// touring records, five to a packet. As in AuditUtility, each record is sent as a length
    /// header, 20-byte data chunks and a byte-swapped CRC16.
    /// </summary>
    public class TourUtility
    {
        public const string DataService = "52052C11-E701-4782-99F5-8CE88DBB1500";
        // What the lock sends: length header, data and CRC, and its acknowledgement of our writes.
        public const string txLenChar = "52052C11-E701-4782-99F5-8CE88DBB1505";
        public const string txDataChar = "52052C11-E701-4782-99F5-8CE88DBB1506";
        public const string txCrcChar = "52052C11-E701-4782-99F5-8CE88DBB1507";
        public const string rxAckChar = "52052C11-E701-4782-99F5-8CE88DBB1504";
        // What the app writes: length header, data and CRC, and its acknowledgement of lock frames.
        public const string txLenCode = "52052C11-E701-4782-99F5-8CE88DBB1501";
        public const string txDataCode = "52052C11-E701-4782-99F5-8CE88DBB1502";
        public const string txCrcCode = "52052C11-E701-4782-99F5-8CE88DBB1503";
        public const string rxAckCode = "52052C11-E701-4782-99F5-8CE88DBB1508";
        const int TourRecordsInChunk = 5;

        public static double Percent { get; set; }

        #region writing Tour
        /// <summary>
        /// Sends the Duid, the challenge encrypted with TempKey and the security token encrypted
        /// with SiteKey, 128 bytes in all, after the fixed header 80 00 02 03.
        /// </summary>
        public static async Task WriteAuthenticationCommand(TourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, string challengeData, TouringData touringData)
        {
            try
            {
                challengeData = challengeData.Replace(" ", "").Replace("<", "").Replace(">", "");
                String challengeCr = Helper.Encrypt(challengeData, touringData.TempKey, 16);
                String apSk = Helper.Encrypt(touringData.SyderoSecurityToken, touringData.SiteKey);
                byte[] authCommandBytes = Helper.StringToByteArray((touringData.Duid + challengeCr + apSk).ToLower()).Take(128).ToArray();
                await WriteRecord(gattCallback, dataService, gatt, Helper.StringToByteArray("80000203"), authCommandBytes, false);
                SetProgress(touringData);
            }
            catch (Exception ex)
            {
                AuditUtility.Restart(gatt);
                Helper.Print("TourUtility.WriteAuthenticationCommand", "Error :" + ex.Message);
            }
        }

        public static async Task WriteConfig(TourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, TouringData touringData)
        {
            var time = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var configStr = "{\"config\":{\"relock\": 5,\"dstEnable\": 1,\"dstStart\": \"3022\",\"dstEnd\": \"B012\",\"bprEn\": \"T\",\"rtcTime\": \"" + time + "\",\"jagSectors\": 4,\"lockId\": " + touringData?.ReaderDetails?.ReaderNumber + ",\"groupIds\": [9999]}}";
            await WriteEncryptedRecord(gattCallback, dataService, gatt, touringData, configStr, nameof(WriteConfig));
        }

        public static async Task WriteSchedule(TourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, TouringData touringData)
        {
            var scheduleStr = "{\"db\":[{\"schedules\":[{\"days\": [\"Su\",\"Mo\",\"Tu\",\"We\",\"Th\",\"Fr\",\"Sa\"],\"strtHr\": 0, \"strtMn\": 0, \"lngth\": 1439 }] }] }";
            await WriteEncryptedRecord(gattCallback, dataService, gatt, touringData, scheduleStr, nameof(WriteSchedule));
        }

        /// <summary>
        /// Sends the next five touring records from LastTourIndex and moves LastTourIndex past them.
        /// </summary>
        public static async Task WriteTouringData(TourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, TouringData touringData)
        {
            var records = touringData.TouringCommand.Skip(touringData.LastTourIndex).Take(TourRecordsInChunk).ToList();
            var tourStr = JsonConvert.SerializeObject(new { db = new[] { new { users = records } } });
            touringData.LastTourIndex += records.Count;
            await WriteEncryptedRecord(gattCallback, dataService, gatt, touringData, tourStr, nameof(WriteTouringData));
        }
        #endregion

        #region writing records
        /// <summary>
        /// Encrypts the record with TempKey and sends it after a header holding its length (16-bit
        /// little-endian), command type 0x02 and data type 0x04.
        /// </summary>
        static async Task WriteEncryptedRecord(TourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, TouringData touringData, string record, string source)
        {
            try
            {
                Helper.Print(record);
                var recordBytes = Helper.StringToByteArray(Helper.Encrypt2(record, touringData.TempKey).ToLower());
                byte[] header = new Byte[20];
                Buffer.BlockCopy(BitConverter.GetBytes(recordBytes.Length), 0, header, 0, 2);
                header[2] = 0x02; //Command Type
                header[3] = 0x04; //Data Type
                await WriteRecord(gattCallback, dataService, gatt, header, recordBytes, true);
                SetProgress(touringData);
            }
            catch (Exception ex)
            {
                AuditUtility.Restart(gatt);
                LogWriter.WriteLog(LogType.ERROR, "Tour." + source, string.Format("exception for:{0}", touringData?.ReaderDetails?.Description), ex);
            }
        }

        /// <summary>
        /// Writes the header, then the data in 20-byte chunks (the last one zero-padded when asked),
        /// then the CRC of the data, low byte first.
        /// </summary>
        static async Task WriteRecord(TourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, byte[] header, byte[] data, bool padLastChunk)
        {
            await WriteCharacteristic(gattCallback, dataService, gatt, txLenCode, header, GattWriteType.NoResponse);
            for (int i = 0; i < data.Length; i += 20)
            {
                int size = Math.Min(20, data.Length - i);
                byte[] chunk = new byte[padLastChunk ? 20 : size];
                Array.Copy(data, i, chunk, 0, size);
                await WriteCharacteristic(gattCallback, dataService, gatt, txDataCode, chunk, GattWriteType.Default);
            }
            String crcValue = Helper.GenCrc16(data, data.Length).ToString("X4");
            crcValue = crcValue.Substring(2, 2) + crcValue.Substring(0, 2);
            await WriteCharacteristic(gattCallback, dataService, gatt, txCrcCode, Helper.StringToByteArray(crcValue), GattWriteType.NoResponse);
        }

        /// <summary>
        /// Waits for the previous write, then writes, retrying up to six times while the write
        /// cannot be queued.
        /// </summary>
        static async Task WriteCharacteristic(TourBleGattCallback gattCallback, BluetoothGattService dataService, BluetoothGatt gatt, string uuid, byte[] value, GattWriteType writeType)
        {
            int retryCounter = 0;
            bool written;
            do
            {
                await gattCallback.IsCharcteristicWritten();
                gattCallback.IsWroteCharacteristic = false;
                BluetoothGattCharacteristic characteristic = dataService.GetCharacteristic(UUID.FromString(uuid));
                characteristic.WriteType = writeType;
                characteristic.SetValue(value);
                written = gatt.WriteCharacteristic(characteristic);
            }
            while (!written && retryCounter++ <= 5);
        }

        static void SetProgress(TouringData touringData)
        {
            if (BleScanUtil.DeviceScanner != null)
                BleScanUtil.DeviceScanner.SetDoorUnlockState(touringData.ReaderDetails, Percent = Percent + 0.1);
        }
        #endregion
    }
}
