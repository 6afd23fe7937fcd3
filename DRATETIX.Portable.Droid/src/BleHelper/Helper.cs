/*
 * Provides AES-256-CBC encryption and decryption with hex or base64 keys, reading of fixed offsets
 * in BLE scan bytes, a CRC-16, console and file logging, a local notification, and a background
 * sync of the push token. The cipher methods all build a RijndaelManaged with a 128-bit block and
 * a 16-byte IV, and StringToByteArray and IsBase64String turn the key into bytes. Most Encrypt
 * variants return ciphertext as an uppercase hex string with no separators.
 * RegisterDeviceRegistrationId reads and writes the shared App.appData on a thread-pool task. The
 * static count is shared by both Print overloads.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class Helper
    {
        /// <summary>
        /// Counts Print calls across both overloads and prefixes the detailed console line; it is
        /// never reset.
        /// </summary>
        public static int count;

        /// <summary>
        /// Decrypts with no padding, so the ciphertext length must be a multiple of 16 bytes or the
        /// cipher rejects the final block. The plaintext is decoded as UTF-8.
        /// </summary>
        public static string Decrypt(byte[] disguishedtextBytes, string key)
        {
            // The key is read as hex pairs, so 64 hex characters give the 32 bytes a 256-bit key
            // needs.
            var rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.None,
                IV = new byte[16],
                Key = StringToByteArray(key)
            };
            var disguisedtext = "";
            var transform = rijndaelCipher.CreateDecryptor();
            using (MemoryStream msDecrypt = new MemoryStream(disguishedtextBytes))
            {

                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, transform, CryptoStreamMode.Read))
                {
                    var fromEncrypt = new byte[disguishedtextBytes.Length];
                    // The buffer is sized to the input because unpadded CBC output is exactly as
                    // long as its input, and the read count trims it before decoding.
                    var read = csDecrypt.Read(fromEncrypt, 0, disguishedtextBytes.Length);
                    csDecrypt.Close();
                    byte[] temp = new byte[read];
                    Array.Copy(fromEncrypt, temp, read);
                    disguisedtext = Encoding.UTF8.GetString(temp);
                }
            }
            return disguisedtext;
        }

        /// <summary>
        /// Same cipher setup as Decrypt, but it returns the raw buffer sized to the ciphertext
        /// instead of decoding text.
        /// </summary>
        public static byte[] DecryptBytes(byte[] disguishedtextBytes, string key)
        {
            var rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.None,
                IV = new byte[16],
                Key = StringToByteArray(key)
            };
            var transform = rijndaelCipher.CreateDecryptor();
            var fromFEncrypt = new byte[disguishedtextBytes.Length];
            using (MemoryStream msDecrypt = new MemoryStream(disguishedtextBytes))
            {

                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, transform, CryptoStreamMode.Read))
                {
                    var read = csDecrypt.Read(fromFEncrypt, 0, disguishedtextBytes.Length);
                }
            }
            return fromFEncrypt;
        }

        /// <summary>
        /// Fire-and-forget: it returns at once, and the work runs on the thread pool, where any
        /// exception is only logged.
        /// </summary>
        public static void RegisterDeviceRegistrationId()
        {
            Task.Run(async () =>
            {
                try
                {
                    if (App.appData == null)
                    {
                        // Set only while still null, so a sign-in made during the read is kept.
                        System.Threading.Interlocked.CompareExchange(ref App.appData, Task.Run(async () =>
                        {
                            var storedData = await DRATETIX.Portable.Helpers.StorageHelper.Read<DRATETIX.Portable.Models.AppProperties>("");
                            return storedData;
                        }).Result, null);
                    }
                    // Only a registered and validated user gets a token update.
                    if (App.appData == null || App.appData.IsRegistered == false || App.appData.IsValidated == false)
                    {
                        return;
                    }
                    var last_token = App.appData.DeviceRegistrationId;
                    var fireBasetoken = Firebase.Iid.FirebaseInstanceId.Instance.GetToken("YOUR_FCM_SENDER_ID", "FCM");
                    if (!string.IsNullOrEmpty(fireBasetoken))
                    {
                        // The server is called only when the current token differs from the saved
                        // one, so repeated calls with an unchanged token make no request.
                        if (string.IsNullOrEmpty(last_token) || fireBasetoken.Equals(last_token) == false)
                        {
                            DRATETIX.Entities.Request.DeviceRegistrationId id = new DRATETIX.Entities.Request.DeviceRegistrationId();
                            id.RegistrationId = fireBasetoken;
                            DRATETIX.Portable.Services.Contracts.IRegisterManager registerManager = new DRATETIX.Portable.Services.Concrete.RegisterationManager();
                            var response = await registerManager.UpdateDeviceRegistrationId(id);
                            // The new token is saved only after the server accepts it, so a failed
                            // update leaves the old value and the next call tries again.
                            if (response != null && response.IsSuccess == true)
                            {
                                App.appData.DeviceRegistrationId = fireBasetoken;
                                await DRATETIX.Portable.Helpers.StorageHelper.Write<DRATETIX.Portable.Models.AppProperties>(App.appData, "");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Debug("RegisterDeviceRegistrationId", ex.Message);
                }
            });
        }
        /// <summary>
        /// Takes the 8 bytes at offset 39 and returns them as 16 uppercase hex characters, for
        /// example 01 AB … becomes "01AB…". An array shorter than 47 bytes makes Array.Copy throw,
        /// which is logged and yields an empty string, as does null.
        /// </summary>
        public static string GetSerialNumberFromScanData(byte[] scanAdv)
        {
            try
            {
                if (scanAdv != null)
                {
                    var d = new byte[8];
                    Array.Copy(scanAdv, 39, d, 0, 8);

                    var serialNumber = BitConverter.ToString(d.ToArray()).Replace("-", string.Empty);

                    return serialNumber;
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("GetSerialNumberFromScanData", ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns the 2 bytes at offset 26 into 4 uppercase hex characters and maps them through the
        /// table below. Unlisted codes, several listed ones, null input and a too-short array all
        /// give an empty string.
        /// </summary>
        public static string GetModelTypeFromScanData(byte[] scanAdv)
        {
            try
            {
                if (scanAdv != null)
                {
                    var secRev = new byte[2];
                    Array.Copy(scanAdv, 26, secRev, 0, 2);

                    var _model = BitConverter.ToString(secRev.ToArray()).Replace("-", string.Empty);
                    switch (_model)
                    {
                        case "0001":
                            return "BE367";
                        case "0002":
                            return "BE467";
                        case "0003":
                            return "MT20W";
                        case "0004":
                            return "";
                        case "0005":
                            return "";
                        case "0006":
                            return "";
                        case "0007":
                            return "LEMD";
                        case "0008":
                            return "";
                        case "0009":
                            return "";
                        case "000A":
                            return "";
                        default:
                            return string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("GetSerialNumberFromScanData", ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the byte at offset 29. Null or empty input gives 0, but a non-empty array shorter
        /// than 30 bytes throws here, because there is no catch.
        /// </summary>
        public static int GetSecurityRevision(byte[] scanAdv)
        {
            if (scanAdv == null || scanAdv.Length == 0)
            {
                return 0;
            }
            var d = new byte[1];
            Array.Copy(scanAdv, 29, d, 0, 1);

            var securityRevision = BitConverter.ToString(d);
            int rev;
            // The two hex digits are parsed as a decimal number: 0x12 gives "12" and then 12,
            // while 0x0A gives "0A", which fails to parse and leaves rev at 0.
            int.TryParse(securityRevision, out rev);

            return rev;
        }

        /// <summary>
        /// Always writes to LogWriter and to the console, whatever the BLE log switch says.
        /// </summary>
        public static void Print(string methodName, string message, Portable.Helpers.LogType logtype = Portable.Helpers.LogType.API, Exception ex = null)
        {
            count++;
            Portable.Helpers.LogWriter.WriteLog(logtype, methodName, message, ex, false);

            System.Console.WriteLine(string.Format("{0}  *********** {1}  **********{2}", count, methodName, message));
        }

        /// <summary>
        /// Writes to the console only when BleScanUtil.IsLogEnabled is true, and counts only the
        /// messages it writes.
        /// </summary>
        public static void Print(string message)
        {
            if(BleScanUtil.IsLogEnabled == false)
            {
                return;
            }
            count++;
            System.Console.WriteLine(message);
        }

        public static void Print1(string message)
        {
        }

        /// <summary>
        /// Uses the default PKCS7 padding, then keeps only the first data.Length ciphertext bytes.
        /// In CBC each block depends only on earlier ones, so these bytes are unchanged by the
        /// padding that is cut off.
        /// </summary>
        public static string Encrypt(byte[] data, string key)
        {
            var rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                IV = new byte[16],
            };
            // A 64-character hex key also matches the base64 pattern, so the length limit sends it
            // to the hex path, while a 44-character base64 string for 32 bytes is decoded as
            // base64.
            if (IsBase64String(key) && key.Length < 60)
            {
                rijndaelCipher.Key = Convert.FromBase64String(key);
            }
            else
            {
                rijndaelCipher.Key = StringToByteArray(key);
            }

            var transform = rijndaelCipher.CreateEncryptor();
            byte[] disguishedtextBytes = transform.TransformFinalBlock(data, 0, data.Length);
            var disguisedtext2Bytes = new byte[data.Length];
            // Example: 16 data bytes encrypt to 32 bytes (one full padding block), and the first
            // 16 are kept, giving 32 hex characters.
            Array.Copy(disguishedtextBytes, disguisedtext2Bytes, data.Length);
            var hexBytesString = BitConverter.ToString(disguisedtext2Bytes);
            hexBytesString = hexBytesString.Replace("-", "");
            return hexBytesString;
        }
        /// <summary>
        /// Copies the UTF-16 code units in memory order, two bytes per character, so "A" becomes 41
        /// 00 on a little-endian device.
        /// </summary>
        public byte[] GetBytes(string str)
        {
            var bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
        /// <summary>
        /// MSB-first CRC-16 with polynomial 0x1021, start value 0 and no final XOR, over the first
        /// nByte bytes of c. nByte must not exceed c.Length. Example: the single byte 0x01 gives
        /// 0x1021.
        /// </summary>
        public static ushort GenCrc16(byte[] c, int nByte)
        {
            ushort POLYNOMIAL = 0x1021;

            ushort PRESET_VALUE = 0x0000;


            ushort i, j;

            ushort token;

            ushort data;

            int idx = 0;

            ushort crc = PRESET_VALUE;

            for (i = 0; i < nByte; i++)
            {
                ushort cc = (ushort)(0xff & c[idx]);

                // The top byte of the running CRC is combined with the next input byte, and the
                // result is then shifted into the high byte of token.
                data = (ushort)(crc >> 8 ^ cc);

                token = (ushort)(data << 8);

                // Eight shifts process one bit each, and the polynomial is XORed in whenever the
                // bit about to leave is set.
                for (j = 0; j < 8; j++)
                {

                    if ((token & 0x8000) != 0)
                    {
                        token = (ushort)(token << 1 ^ POLYNOMIAL);
                    }

                    else
                    {
                        token <<= 1;

                    }

                }

                // crc << 8 is computed as an int, and the ushort cast drops the byte shifted out
                // of the top.
                crc = (ushort)(crc << 8 ^ token);

                idx++;

            }
            return crc;

        }

        /// <summary>
        /// Treats data as hex, not text, and encrypts it with no padding. The decoded data must
        /// therefore be a whole number of 16-byte blocks, or the final-block call throws.
        /// </summary>
        public static string Encrypt(string data, string key)
        {
            var rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.None,
                IV = new byte[16],
            };
            if (IsBase64String(key) && key.Length < 60)
            {
                rijndaelCipher.Key = Convert.FromBase64String(key);
            }
            else
            {
                rijndaelCipher.Key = StringToByteArray(key);
            }
            // Hex parsing ignores case, so lowering the case does not change the bytes.
            byte[] plainTextBytes = StringToByteArray(data.ToLower());
            var transform = rijndaelCipher.CreateEncryptor();
            byte[] disguishedtextBytes = transform.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
            var disguisedtext2Bytes = new byte[plainTextBytes.Length];
            Array.Copy(disguishedtextBytes, disguisedtext2Bytes, plainTextBytes.Length);
            var hexBytesString = BitConverter.ToString(disguisedtext2Bytes);
            hexBytesString = hexBytesString.Replace("-", "");
            return hexBytesString;
        }

        /// <summary>
        /// Checks only the shape of the string: after trimming, its length must be a multiple of 4
        /// and it may hold only base64 characters with at most three trailing '='. Null input
        /// throws.
        /// </summary>
        public static bool IsBase64String(string s)
        {

            s = s.Trim();

            return (s.Length % 4 == 0) && System.Text.RegularExpressions.Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", System.Text.RegularExpressions.RegexOptions.None);

        }

        /// <summary>
        /// Always reads the key as hex and uses PKCS7 padding, then keeps the first size ciphertext
        /// bytes. Size must not exceed the padded length, for example 32 for a 16-byte input, or
        /// Array.Copy throws.
        /// </summary>
        public static string Encrypt(string data, string key, int size)
        {
            var rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                IV = new byte[16],
                Key = StringToByteArray(key)
            };
            byte[] plainTextBytes = StringToByteArray(data.ToLower());
            var transform = rijndaelCipher.CreateEncryptor();
            byte[] disguishedtextBytes = transform.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
            var disguisedtext2Bytes = new byte[size];
            Array.Copy(disguishedtextBytes, disguisedtext2Bytes, size);
            var hexBytesString = BitConverter.ToString(disguisedtext2Bytes);
            hexBytesString = hexBytesString.Replace("-", "");
            // The console shows lowercase hex, but the caller gets the uppercase string.
            Console.WriteLine("Encrypted hex data is : " + hexBytesString.ToLower());
            return hexBytesString;
        }

        /// <summary>
        /// Converts each pair of hex characters to a byte, so "0aFF" becomes {0x0A, 0xFF}. An odd
        /// length makes the last Substring throw, and a character that is not hex makes
        /// Convert.ToByte throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                     .Where(x => x % 2 == 0)
                     .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                     .ToArray();
        }

        public static string ByteArrayToString(byte[] ba)
        {
            return Encoding.Default.GetString(ba);
        }

        /// <summary>
        /// Builds the notification on the application context so it can run without an activity,
        /// and uses the description as both the short and the expanded text.
        /// </summary>
        public static void ShowLocalNotification(string description)
        {
            var notification = new DRATETIX.Portable.Droid.Service.NotificationHelper(global::Android.App.Application.Context);
            notification.ShowNotification(new DRATETIX.Portable.Droid.Service.NotificationEntity()
            {
                ContentTitle = "Galdarix",
                ContentText = description,
                BigText = description,
                NotificationDefaults = global::Android.App.NotificationDefaults.Sound,
                SmallIcon = Resource.Drawable.kastlelogonew
            });
        }

        /// <summary>
        /// Encrypts data as text, not hex, and zero-fills the last block. The output is always a
        /// whole number of blocks, so five ASCII characters give 16 bytes and 32 hex characters.
        /// </summary>
        public static string Encrypt2(string data, string key)
        {
            var rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                IV = new byte[16],
            };
            rijndaelCipher.Padding = PaddingMode.Zeros;
            if (IsBase64String(key) && key.Length < 60)
            {
                rijndaelCipher.Key = Convert.FromBase64String(key);
            }
            else
            {
                rijndaelCipher.Key = StringToByteArray(key);
            }
            var encrypt = rijndaelCipher.CreateEncryptor();
            byte[] encrypted;
            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encrypt, CryptoStreamMode.Write))
                using (var swEncrypt = new StreamWriter(csEncrypt))
                {
                    // Disposing the writer and crypto stream at the end of this block flushes the
                    // final padded block. The memory stream must be read only after that, or the
                    // last block would be missing.
                    swEncrypt.Write(data);
                }
                encrypted = msEncrypt.ToArray();
            }

            // Convert the result bytes into hex string.
            var hex = BitConverter.ToString(encrypted).Replace("-", "");
            Console.WriteLine("Encrypted hex data is : " + hex);
            return hex;
        }

        /// <summary>
        /// Same key handling and hex decoding of data as Encrypt(string, string), but with PKCS7
        /// padding. It returns the whole ciphertext, so 16 input bytes give 32 output bytes.
        /// </summary>
        public static byte[] EncryptBA(string data, string key)
        {
            var rijndaelCipher = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                IV = new byte[16],
            };
            if (IsBase64String(key) && key.Length < 60)
            {
                rijndaelCipher.Key = Convert.FromBase64String(key);
            }
            else
            {
                rijndaelCipher.Key = StringToByteArray(key);
            }
            byte[] plainTextBytes = StringToByteArray(data.ToLower());
            var transform = rijndaelCipher.CreateEncryptor();
            byte[] disguishedtextBytes = transform.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
            return disguishedtextBytes;
        }
    }
}
