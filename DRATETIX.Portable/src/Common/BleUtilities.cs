using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using DRATETIX.Entities;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Common
{
    public static class BleUtilities
    {
        #region SetBLEReaderDetails
        /// <summary>
        /// Builds the app's reader list from the readers and communities of one AuthorizeReader
        /// reply. A reader's BuildingId is the CommunityID of its community, which gives it its
        /// CommunityNumber and location. Key dates are read as UTC dates, the day the scanner
        /// compares them with.
        /// </summary>
        public static List<BLEReaderDetails> SetBLEReaderDetails(List<ReaderDetails> readerDetails, List<Community> communities)
        {
            var bleReaderDetails = new List<BLEReaderDetails>();
            if (readerDetails == null)
            {
                return bleReaderDetails;
            }

            foreach (var reader in readerDetails)
            {
                var community = communities?.FirstOrDefault(x => x.CommunityID == reader.BuildingId);
                bleReaderDetails.Add(new BLEReaderDetails
                {
                    ReaderId = reader.ReaderId,
                    ReaderType = reader.ReaderType,
                    CompanyID = reader.CompanyID,
                    IsAssigned = reader.IsAssigned,
                    ValidKeys = reader.ValidKeys?.Select(x => new Models.ValidKey
                    {
                        BleKey = x.BleKey,
                        ValidDate = DateTime.Parse(x.ValidDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)
                    }).ToList(),
                    PresenceRssi = reader.PresenceRssi,
                    FastScanRssi = reader.FastScanRssi,
                    ActionRssi = reader.ActionRssi,
                    Sensitivity = reader.Sensitivity,
                    BLEOfflineGuid = reader.BLEOfflineGuid,
                    NCBLEIntentRequired = reader.NCBLEIntentRequired,
                    vObjectID = reader.vObjectID,
                    BuildingId = reader.BuildingId,
                    Description = reader.Description,
                    ReaderDesignator = reader.ReaderDesignator,
                    ReaderNumber = reader.ReaderDesignator,
                    SerialNumber = reader.SerialNumber,
                    IsOfflineReader = DoorActionHelper.IsOfflineLock(reader.ReaderType),
                    BLEModeOfOperation = DoorActionHelper.ModeOfOperation(reader.ReaderType),
                    CommunityNumber = community?.CommunityNumber,
                    Latitude = community == null ? 0 : community.Latitude,
                    Longitude = community == null ? 0 : community.Longitude
                });
            }
            return bleReaderDetails;
        }
        #endregion

        #region GenerateSecurityToken
        /// <summary>
        /// The token an offline lock reads after the app's answer to its challenge: duid (16
        /// bytes), tempKey (the key the challenge answer is encrypted with), counter (8 bytes) and
        /// cardHolderId (4 bytes), big-endian, zero-filled to 96 bytes and encrypted with the
        /// lock's siteKey (AES-256-CBC, zero IV, no padding). Returned as hex, so that
        /// duid + answer + token make the 128-byte authentication frame.
        /// </summary>
        public static string GenerateSecurityToken(string duid, string siteKey, string tempKey, long counter, int cardHolderId)
        {
            var plain = new byte[96];
            var duidBytes = HexToBytes(duid);
            var tempKeyBytes = KeyToBytes(tempKey);
            Array.Copy(duidBytes, 0, plain, 0, 16);
            Array.Copy(tempKeyBytes, 0, plain, 16, 32);
            for (int i = 0; i < 8; i++)
            {
                plain[48 + i] = (byte)(counter >> (56 - 8 * i));
            }
            for (int i = 0; i < 4; i++)
            {
                plain[56 + i] = (byte)(cardHolderId >> (24 - 8 * i));
            }

            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = KeyToBytes(siteKey);
                aes.IV = new byte[16];
                using (var encryptor = aes.CreateEncryptor())
                {
                    var token = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return BitConverter.ToString(token).Replace("-", "");
                }
            }
        }

        /// <summary>
        /// A key is hex text, or base64 when it reads as base64 and is shorter than 60 characters.
        /// </summary>
        private static byte[] KeyToBytes(string key)
        {
            key = key.Trim();
            if (key.Length < 60 && key.Length % 4 == 0 && System.Text.RegularExpressions.Regex.IsMatch(key, @"^[a-zA-Z0-9\+/]*={0,3}$"))
            {
                return Convert.FromBase64String(key);
            }
            return HexToBytes(key);
        }

        private static byte[] HexToBytes(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
        #endregion

        #region User location
        /// <summary>
        /// CommunityIDs of the communities within Constants.RemoteUnlockRange metres of the user.
        /// </summary>
        public static List<int> GetCommunityIsnearUserCurrentLocaton(double userLat, double userLong, List<Community> communities, ICommunityLocation communityLocation)
        {
            return GetCommunitiesNearUser(userLat, userLong, communities, communityLocation).Select(x => x.CommunityID).ToList();
        }

        /// <summary>
        /// CommunityNumbers of the communities within Constants.RemoteUnlockRange metres of the
        /// user; readers are filtered on their CommunityNumber.
        /// </summary>
        public static List<string> GetBldgIsnearUserCurrentLocaton(double userLat, double userLong, List<Community> communities, ICommunityLocation communityLocation)
        {
            return GetCommunitiesNearUser(userLat, userLong, communities, communityLocation).Select(x => x.CommunityNumber).ToList();
        }

        private static List<Community> GetCommunitiesNearUser(double userLat, double userLong, List<Community> communities, ICommunityLocation communityLocation)
        {
            if (communities == null || communityLocation == null)
            {
                return new List<Community>();
            }
            double range = Convert.ToDouble(Constants.RemoteUnlockRange, CultureInfo.InvariantCulture);
            return communities.Where(x => communityLocation.GetCommunityCurrentLocaton(userLat, userLong, x.Latitude, x.Longitude) <= range).ToList();
        }
        #endregion

        #region ScanData
        /// <summary>
        /// Reads a reader's advertisement: its AD structures hold the service UUID (type 0x07,
        /// little-endian) and the manufacturer data (type 0xFF): company (2 bytes), Galdarix flag,
        /// model (2), flags (bit 0 DPS, bit 1 REX, bit 2 EP ack), security revision, reader id
        /// (4, big-endian), Tx power (signed), then the lock serial at payload offset 16. Returns
        /// null when the advertisement carries no manufacturer data.
        /// </summary>
        public static ScanRecord ScanData(byte[] advertisement)
        {
            if (advertisement == null)
            {
                return null;
            }
            ScanRecord scanRecord = null;
            string serviceUuid = null;
            int index = 0;
            while (index + 1 < advertisement.Length && advertisement[index] > 0)
            {
                int length = advertisement[index];
                int type = advertisement[index + 1];
                int start = index + 2;
                if (start + length - 1 > advertisement.Length)
                {
                    break;
                }
                if (type == 0x07 && length == 17)
                {
                    var uuid = new byte[16];
                    Array.Copy(advertisement, start, uuid, 0, 16);
                    Array.Reverse(uuid);
                    string hex = BitConverter.ToString(uuid).Replace("-", string.Empty);
                    serviceUuid = string.Format("{0}-{1}-{2}-{3}-{4}", hex.Substring(0, 8), hex.Substring(8, 4), hex.Substring(12, 4), hex.Substring(16, 4), hex.Substring(20));
                }
                else if (type == 0xFF && length >= 13)
                {
                    byte flags = advertisement[start + 5];
                    short txPower = (sbyte)advertisement[start + 11];
                    scanRecord = new ScanRecord
                    {
                        GaldarixFlag = advertisement[start + 2],
                        DPSFlag = (flags & 0x01) != 0,
                        REXFlag = (flags & 0x02) != 0,
                        EPAckFlag = (flags & 0x04) != 0,
                        ReaderId = (advertisement[start + 7] << 24) | (advertisement[start + 8] << 16) | (advertisement[start + 9] << 8) | advertisement[start + 10],
                        TxPower = txPower,
                        CalculatedTX = txPower
                    };
                }
                index += length + 1;
            }
            if (scanRecord != null)
            {
                scanRecord.ServiceUUID = serviceUuid;
            }
            return scanRecord;
        }
        #endregion
    }
}
