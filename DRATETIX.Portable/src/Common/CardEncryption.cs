/*
 * Builds a 20-byte BLE GATT characteristic payload: a 16-byte AES block computed from a hex-string
 * key and a 16-byte credential, then two time bytes, an action code and an RSSI byte. Callers
 * first take four bytes from GetTimeByte and pass them to GetGattCharacteristicData. That method
 * mixes those bytes into the last four key bytes and, in vkk mode, also builds the plaintext from
 * them. Hex strings are parsed by skipping every non-hex character, so dashed GUID text and bare
 * hex both parse the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DRATETIX.Entities;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Common
{
    public static class CardEncryption
    {
        /// <summary>
        /// Payload layout: bytes 0-15 are ciphertext, 16-17 are timeBytes[1] and timeBytes[0], 18
        /// is the action code and 19 is the RSSI. timeBytes must hold at least four bytes.
        /// </summary>
        public static Byte[] GetGattCharacteristicData(Byte[] timeBytes, string virtualCard, string bleKey, Int16 rssi, DoorAction Action, EntryLockoutCode entryLockoutCode, int seqNo, bool intent, bool vkkFlag)
        {
            int action = 0;
            byte[] vcB = VirtualCard(timeBytes, virtualCard, vkkFlag);
            byte[] dratetixCredBytes = ConvertKeyGuidToByteArray(bleKey);
            byte[] base64BytesF = new byte[20];
            byte[] bleSeedB = new byte[8];

            // bleSeedB holds the four time bytes twice, and only indices 4-7 are read below, so
            // the key mix uses timeBytes[0..3].
            bleSeedB[0] = timeBytes[0];
            bleSeedB[1] = timeBytes[1];
            bleSeedB[2] = timeBytes[2];
            bleSeedB[3] = timeBytes[3];
            bleSeedB[4] = timeBytes[0];
            bleSeedB[5] = timeBytes[1];
            bleSeedB[6] = timeBytes[2];
            bleSeedB[7] = timeBytes[3];

            // XORing the time into key bytes 12-15 changes the AES key whenever the time bytes
            // change, so the same key and credential give a different block each time.
            dratetixCredBytes[12 + 0] ^= bleSeedB[4];
            dratetixCredBytes[12 + 1] ^= bleSeedB[5];
            dratetixCredBytes[12 + 2] ^= bleSeedB[6];
            dratetixCredBytes[12 + 3] ^= bleSeedB[7];

            // Encryptor returns a new 20-byte array with bytes 16-19 zero, which replaces the
            // array allocated above; those four slots are filled next.
            base64BytesF = Encryptor(dratetixCredBytes, vcB);
            // The first two time bytes are written in the reverse of their order in timeBytes.
            base64BytesF[16] = timeBytes[1];
            base64BytesF[17] = timeBytes[0];

            switch (Action)
            {
                case DoorAction.Alert:
                    // Alert maps the lockout code to 2, 3 or 4, and any other code leaves the
                    // action at 0.
                    switch (entryLockoutCode)
                    {
                        case EntryLockoutCode.Timeout: action = 2; break;
                        case EntryLockoutCode.InTamper: action = 3; break;
                        case EntryLockoutCode.BatteryLow: action = 4; break;
                    }

                    // seqNo 0-3 goes into bits 3-4 as seqNo × 8. For example, BatteryLow with
                    // seqNo 2 gives 4 | 16 = 20. Any other seqNo adds nothing.
                    if (seqNo == 0)
                        action = action | 0;
                    else if (seqNo == 1)
                        action = action | 8;
                    else if (seqNo == 2)
                        action = action | 16;
                    else if (seqNo == 3)
                        action = action | 24;
                    break;

                case DoorAction.DoorCredential:
                    // A credential sent with intent uses the same code, 5, as the Intent action.
                    if (intent)
                        action = 5;
                    else
                        action = 1;
                    break;

                case DoorAction.Presence:
                    action = 0;
                    break;

                case DoorAction.Intent:
                    action = 5;
                    break;
            }

            // The largest action is 4 | 24 = 28, so this conversion cannot overflow.
            byte bytAction = Convert.ToByte(action);
            base64BytesF[18] = bytAction;

            // Convert.ToSByte throws OverflowException when rssi is outside -128..127. The byte
            // cast keeps the two's-complement bits, so -60 is stored as 0xC4.
            sbyte bRssi = Convert.ToSByte(rssi);
            base64BytesF[19] = (byte)bRssi;
            return base64BytesF;
        }

        /// <summary>
        /// This overload always uses the credential string, since vkk is off, and has no Alert
        /// case, so Alert and any unlisted action send 0.
        /// </summary>
        public static Byte[] GetGattCharacteristicData(Byte[] timeBytes, string virtualCard, string bleKey, Int16 rssi, DoorAction Action, bool intent)
        {
            int action = 0;
            byte[] vcB = VirtualCard(timeBytes, virtualCard, false);
            byte[] dratetixCredBytes = ConvertKeyGuidToByteArray(bleKey);
            byte[] base64BytesF = new byte[20];
            byte[] bleSeedB = new byte[8];

            bleSeedB[0] = timeBytes[0];
            bleSeedB[1] = timeBytes[1];
            bleSeedB[2] = timeBytes[2];
            bleSeedB[3] = timeBytes[3];
            bleSeedB[4] = timeBytes[0];
            bleSeedB[5] = timeBytes[1];
            bleSeedB[6] = timeBytes[2];
            bleSeedB[7] = timeBytes[3];

            dratetixCredBytes[12 + 0] ^= bleSeedB[4];
            dratetixCredBytes[12 + 1] ^= bleSeedB[5];
            dratetixCredBytes[12 + 2] ^= bleSeedB[6];
            dratetixCredBytes[12 + 3] ^= bleSeedB[7];

            base64BytesF = Encryptor(dratetixCredBytes, vcB);
            base64BytesF[16] = timeBytes[1];
            base64BytesF[17] = timeBytes[0];

            switch (Action)
            {
                case DoorAction.DoorCredential:
                    if (intent)
                        action = 5;
                    else
                        action = 1;

                    break;

                case DoorAction.Presence:
                    action = 0;
                    break;

                case DoorAction.Intent:
                    action = 5;
                    break;
            }

            byte bytAction = Convert.ToByte(action);
            base64BytesF[18] = bytAction;

            sbyte bRssi = Convert.ToSByte(rssi);
            base64BytesF[19] = (byte)bRssi;
            return base64BytesF;
        }

        /// <summary>
        /// Aes.Create defaults to CBC with PKCS7 padding, and the 16-byte key gives AES-128. A
        /// 16-byte input produces 32 bytes because padding adds a whole block. With the all-zero
        /// IV, the first 16 bytes equal the single-block encryption of cred, and only those are
        /// kept.
        /// </summary>
        private static byte[] Encryptor(byte[] bleKeyBytes, byte[] cred)
        {
            byte[] encrmessage = new byte[20];
            Aes aesAlg = Aes.Create();
            aesAlg.Key = bleKeyBytes;
            aesAlg.IV = new byte[16];

            using (var msEncrypt = new MemoryStream())
            {
                using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(cred, 0, cred.Length);
                        csEncrypt.FlushFinalBlock();
                        Array.Copy(msEncrypt.ToArray(), 0, encrmessage, 0, 16);
                    }
                }
            }

            return encrmessage;
        }

        /// <summary>
        /// Returns the seconds since the Unix epoch, truncated to Int32, as four bytes in platform
        /// byte order. In vkk mode the first two bytes are replaced with random ones and the other
        /// two still carry the time.
        /// </summary>
        public static byte[] GetTimeByte(bool vkkFlag)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var myDateTimeUniversal = DateTime.UtcNow;
            // ToUniversalTime leaves a UTC value unchanged, so this is just the tick difference
            // from the epoch.
            long elapsedTicks = myDateTimeUniversal.ToUniversalTime().Ticks - unixStart.Ticks;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);

            byte[] timeBytes = BitConverter.GetBytes((Int32)elapsedSpan.TotalSeconds);

            if (vkkFlag)
            {
                var vkkBytes = new byte[2];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(vkkBytes);
                }
                timeBytes[0] = vkkBytes[0];
                timeBytes[1] = vkkBytes[1];
            }

            return timeBytes;
        }

        /// <summary>
        /// In vkk mode the two time bytes are repeated eight times, so {0xAB,0xCD} gives AB CD AB
        /// CD … across all 16 bytes; otherwise the credential string is parsed.
        /// </summary>
        private static byte[] VirtualCard(byte[] timeBytes, string virtualCard, bool vkkFlag)
        {
            byte[] vc = new byte[16];

            if (vkkFlag)
            {
                for (int i = 0; i < 16; i += 2)
                {
                    vc[i] = timeBytes[0];
                    vc[i + 1] = timeBytes[1];
                }
            }
            else
            {
                vc = ConvertCredentialToBytes(virtualCard);
            }

            return vc;
        }

        /// <summary>
        /// Formats bytes as a braced list, e.g. {0x0A, 0xFF} gives "{0x0A,0xFF}", and an empty
        /// array gives "{}".
        /// </summary>
        public static string BytesToHexString(byte[] bytes)
        {
            String[] arrString = new String[bytes.Length];

            for (int i = 0; i < bytes.Length; i++)
            {
                arrString[i] = "0x" + bytes[i].ToString("X2");
            }

            return "{" + string.Join(",", arrString) + "}";
        }

        /// <summary>
        /// Each group of eight hex digits becomes a UInt32, stored from hexuint[3] down to
        /// hexuint[0], so the first group ends up in output bytes 12-15. For example, the group
        /// "00112233" placed in hexuint[3] yields bytes 12-15 = 33 22 11 00. Digits past the last
        /// full group are dropped, fewer than 32 digits leave the low entries zero, and more than
        /// 32 drive ctr2 below zero and throw IndexOutOfRangeException.
        /// </summary>
        private static byte[] ConvertCredentialToBytes(string strguid)
        {
            StringBuilder hex = new StringBuilder();
            UInt32 ctr = 0;
            UInt64[] hexuint = new UInt64[] { 0, 0, 0, 0 };
            int ctr2 = 4;
            byte[] HexByte = null;

            // for each character in the credstring
            foreach (char c in strguid)
            {
                // if the character is valid hexadecimal, add it to the sb
                if (IsHexChar(c))
                {
                    ctr++;
                    hex.Append(c);
                    // if we have 8 characters, convert to uint
                    if (0 == (ctr % 8))
                    {
                        hexuint[--ctr2] = Convert.ToUInt32(hex.ToString(), 16);
                        hex.Clear();
                    }
                }
            }

            HexByte = new byte[16];
            ConvertLongArrToCharArr(hexuint, HexByte);

            return HexByte;
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, in input order, so "0A-1B" gives 0A 1B
        /// followed by zeros. An odd final digit is dropped, and more than 32 digits overrun the
        /// 16-byte array and throw IndexOutOfRangeException.
        /// </summary>
        public static byte[] ConvertKeyGuidToByteArray(string keyGuid)
        {
            byte[] dratetixCredBytes02 = new byte[16];
            StringBuilder hex = new StringBuilder();
            UInt32 ctr = 0;
            int ctr2 = 0;

            // for each character in the credstring
            foreach (char c in keyGuid)
            {
                if (IsHexChar(c))
                {
                    ctr++;
                    hex.Append(c);
                    if (0 == (ctr % 2))
                    {
                        dratetixCredBytes02[ctr2++] = Convert.ToByte(hex.ToString(), 16);
                        hex.Clear();
                    }
                }
            }

            return dratetixCredBytes02;
        }

        /// <summary>
        /// Accepts digits and letters a-f in either case; callers skip everything else, including
        /// '-' and braces.
        /// </summary>
        private static bool IsHexChar(char ch)
        {
            return ((ch >= '0') && (ch <= '9')) ||
                ((ch >= 'a') && (ch <= 'f')) ||
                ((ch >= 'A') && (ch <= 'F'));
        }

        /// <summary>
        /// Writes the low 32 bits of each of the four values little-endian into its own four-byte
        /// slot, so arrchar must hold at least 16 bytes.
        /// </summary>
        private static void ConvertLongArrToCharArr(UInt64[] arrlong, byte[] arrchar)
        {
            // for i = 0 - 3
            for (int i = 0; i < 4; i++)
            {
                //shift the next to each of the four bytes
                arrchar[i * 4 + 3] = (Byte)((arrlong[i] >> 24) & 0xFF);
                arrchar[i * 4 + 2] = (Byte)((arrlong[i] >> 16) & 0xFF);
                arrchar[i * 4 + 1] = (Byte)((arrlong[i] >> 8) & 0xFF);
                arrchar[i * 4] = (Byte)(arrlong[i] & 0xFF);
            }
        }

        /// <summary>
        /// Parses the UUID into 16 bytes and writes them back to front as uppercase hex with no
        /// separators, so an input starting "01020304" gives a 32-character string ending
        /// "04030201".
        /// </summary>
        public static string ReverseSeviceUuid(string serviceUuid)
        {
            byte[] btUUID = ConvertKeyGuidToByteArray(serviceUuid);
            String[] arrString = new String[btUUID.Length];
            int ctr = 0;

            for (int j = (btUUID.Length - 1); j >= 0; j--)
            {
                arrString[ctr++] = "" + btUUID[j].ToString("X2") + "";
            }

            return string.Join("", arrString);
        }
    }
}
