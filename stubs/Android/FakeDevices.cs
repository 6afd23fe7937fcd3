// Stands in for the Galdarix hardware a phone meets over Bluetooth LE: an online door reader that takes the 20-byte credential, and a Sydero offline lock that answers the framed protocol (unlock, tour, audit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Android.Bluetooth
{
    // What both devices share: the advertisement the app parses, and AES as the devices use it (CBC, zero IV, no padding).
    static class Galdarix
    {
        // AD structures: flags; the 128-bit service UUID (type 0x07, little-endian); manufacturer data (type 0xFF):
        // company(2), Galdarix flag, model(2), flags, security revision, reader id(4, big-endian), tx power, 4 spare bytes, serial(8).
        // So the model sits at advert offsets 26-27, the revision at 29 and the serial at 39-46.
        internal static byte[] Advert(string serviceUuid, int readerId, ushort model, byte revision, byte flags, sbyte txPower, byte[] serial)
        {
            var advert = new List<byte> { 0x02, 0x01, 0x06, 0x11, 0x07 };
            advert.AddRange(Hex(serviceUuid.Replace("-", "")).Reverse());
            advert.AddRange(new byte[] { 0x19, 0xFF, 0x4C, 0x47, 0x01, (byte)(model >> 8), (byte)model, flags, revision });
            advert.AddRange(new[] { (byte)(readerId >> 24), (byte)(readerId >> 16), (byte)(readerId >> 8), (byte)readerId, (byte)txPower, (byte)0, (byte)0, (byte)0, (byte)0 });
            advert.AddRange(serial ?? new byte[8]);
            return advert.ToArray();
        }

        internal static string Address(int id, byte kind) => $"{kind:X2}:00:00:{(id >> 16) & 0xFF:X2}:{(id >> 8) & 0xFF:X2}:{id & 0xFF:X2}";

        internal static byte[] Hex(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        internal static byte[] Aes(byte[] key, byte[] data, bool encrypt)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = key;
                aes.IV = new byte[16];
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        // CRC-16/XMODEM: polynomial 0x1021, initial value 0.
        internal static ushort Crc16(byte[] data)
        {
            ushort crc = 0;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }

    // An online door reader. It opens for a credential whose first 16 bytes are the card (a virtual card it admits)
    // encrypted under today's BLE key mixed with the phone's clock, and whose action byte asks for the door (1).
    public class OnlineReader : FakeBleDevice
    {
        const string Service = "ee1c7c8d-53fe-423d-a711-02cc30e089b1";
        const string CredentialCharacteristic = "cc032550-559e-4556-9799-67010c15f562";
        readonly byte[] bleKey;
        readonly string[] virtualCards;

        public OnlineReader(int readerId, string bleKey, params string[] virtualCards)
            : base(Galdarix.Address(readerId, 0xD0), "Galdarix " + readerId, -55, Galdarix.Advert(Service, readerId, 0x0001, 1, 0x01, -4, null))
        {
            this.bleKey = Galdarix.Hex(bleKey.Replace("-", ""));
            this.virtualCards = virtualCards;
            AddService(Service, CredentialCharacteristic);
        }

        // Every credential written, in order, and the virtual cards the door opened for.
        public List<byte[]> Credentials { get; } = new List<byte[]>();
        public List<string> OpenedFor { get; } = new List<string>();

        // Whether the last credential asked for the door (action byte 1) rather than presence (0) or intent (5).
        public bool DoorRequested => Credentials.Count > 0 && Credentials.Last()[18] == 1;

        protected override void OnWrite(string characteristicUuid, byte[] value)
        {
            if (characteristicUuid != CredentialCharacteristic || value.Length != 20)
            {
                return;
            }
            Credentials.Add(value);
            var card = virtualCards.FirstOrDefault(c => Admits(value, c));
            if (card != null && value[18] == 1)
            {
                OpenedFor.Add(card);
            }
        }

        // The phone sends the low 16 bits of its unix time; the high bits come from the reader's own clock.
        bool Admits(byte[] credential, string virtualCard)
        {
            var card = Galdarix.Hex(virtualCard.Replace("-", "")).Reverse().ToArray();
            int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            foreach (var high in new[] { now, now - 0x10000, now + 0x10000 })
            {
                int time = (high & ~0xFFFF) | (credential[16] << 8) | credential[17];
                var key = (byte[])bleKey.Clone();
                for (int i = 0; i < 4; i++)
                {
                    key[12 + i] ^= (byte)(time >> (8 * i));
                }
                if (Galdarix.Aes(key, card, true).SequenceEqual(credential.Take(16)))
                {
                    return true;
                }
            }
            return false;
        }
    }

    // A Sydero offline lock. It knows its serial and its site key; everything else comes in the phone's authentication:
    // Duid(16) | the challenge encrypted under TempKey(16) | the security token(96), which the site key opens to
    // Duid | TempKey(32) | counter | cardholder. A resident's token is sealed once; a manager's is sealed again with the site key.
    // After it, the lock sends a frame carrying its serial: to a resident OperatorServer (then takes the 48-byte unlock
    // command); to a manager ServerCommand when the phone acknowledges the lock's frames (an audit), else LOCK_MONITORING (a tour).
    public class OfflineLock : FakeBleDevice
    {
        public const string DataService = "52052c11-e701-4782-99f5-8ce88dbb1500";
        const string RxLength = "52052c11-e701-4782-99f5-8ce88dbb1501";
        const string RxData = "52052c11-e701-4782-99f5-8ce88dbb1502";
        const string RxCrc = "52052c11-e701-4782-99f5-8ce88dbb1503";
        const string TxAck = "52052c11-e701-4782-99f5-8ce88dbb1504";
        const string TxLength = "52052c11-e701-4782-99f5-8ce88dbb1505";
        const string TxData = "52052c11-e701-4782-99f5-8ce88dbb1506";
        const string TxCrc = "52052c11-e701-4782-99f5-8ce88dbb1507";
        const string RxAck = "52052c11-e701-4782-99f5-8ce88dbb1508";
        const string GeneralService = "52052c11-e701-4782-99f2-8ce88dbb1500";
        const string AuditControl = "52052c11-e701-4782-99f7-8ce88dbb1502";
        const byte OperatorServer = 0x01, LockMonitoring = 0x05, ServerCommand = 0x07, AuthChallenge = 0x0A;
        const int ProcessingMillis = 250;

        readonly byte[] serial;
        readonly byte[] siteKey;
        readonly byte revision;
        readonly List<byte> inbound = new List<byte>();
        readonly List<KeyValuePair<string, byte[]>> outbox = new List<KeyValuePair<string, byte[]>>();
        int inboundLength;
        byte[] challenge, duid, tempKey;
        string mode;
        bool phoneAcknowledges;
        int auditsInFlight;

        // serial: 16 hex digits; name: the lock's reader number, which it advertises as its name; siteKey: hex.
        public OfflineLock(string serial, string name, string siteKey, int readerId, byte revision = 3, int rssi = -60)
            : base(Galdarix.Address(readerId, 0xE0), name, rssi, Galdarix.Advert(DataService, readerId, 0x0003, revision, 0x00, -4, Galdarix.Hex(serial)))
        {
            this.serial = Galdarix.Hex(serial);
            this.siteKey = Galdarix.Hex(siteKey);
            this.revision = revision;
            AddService(DataService, RxLength, RxData, RxCrc, TxAck, TxLength, TxData, TxCrc, RxAck);
            AddService(GeneralService, AuditControl);
        }

        // What the lock did: doors opened, records the phone loaded (decrypted), ACKs it gave, the user ids a tour loaded,
        // its audit trail still to be read, and the audits it handed over.
        public int Opened { get; private set; }
        public List<string> Records { get; } = new List<string>();
        public int Acknowledged { get; private set; }
        public List<int> TourUsers { get; } = new List<int>();
        public List<KeyValuePair<string, DateTime>> Audits { get; } = new List<KeyValuePair<string, DateTime>>();
        public int AuditsServed { get; private set; }

        protected override void OnConnected()
        {
            inbound.Clear();
            challenge = duid = tempKey = null;
            mode = null;
            phoneAcknowledges = false;
            auditsInFlight = 0;
        }

        // Once the phone listens on all four characteristics, the lock challenges it.
        protected override void OnSubscribed(string characteristicUuid)
        {
            if (characteristicUuid == TxAck && IsSubscribed(TxLength) && IsSubscribed(TxData) && IsSubscribed(TxCrc))
            {
                challenge = new byte[16];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(challenge);
                }
                Send(AuthChallenge, 0, challenge);
                Flush();
            }
        }

        protected override void OnWrite(string characteristicUuid, byte[] value)
        {
            switch (characteristicUuid)
            {
                case RxLength:
                    inboundLength = value[0] | (value[1] << 8);
                    inbound.Clear();
                    break;
                case RxData:
                    inbound.AddRange(value);
                    break;
                case RxCrc:
                    var message = inbound.Take(inboundLength).ToArray();
                    if (message.Length < inboundLength || Galdarix.Crc16(message) != (value[0] | (value[1] << 8)))
                    {
                        Out(TxAck, new byte[] { 0x02 });
                        break;
                    }
                    Received(message);
                    break;
                case RxAck:
                    if (value.Length > 0 && value[0] == 0x01)
                    {
                        phoneAcknowledges = true;
                        AuditsServed += auditsInFlight;
                        Audits.RemoveRange(0, auditsInFlight);
                        auditsInFlight = 0;
                    }
                    break;
                case AuditControl:
                    var command = revision <= 2 || tempKey == null ? value : Galdarix.Aes(tempKey, value, false);
                    if (mode == "audit" && command.Length > 0 && command[revision <= 2 ? 0 : 3] == 0x02)
                    {
                        SendAudits();
                    }
                    break;
            }
            Flush();
        }

        // The audit control characteristic: bytes 8-11 hold the time of the newest audit still to be read, 0 when none.
        protected override byte[] OnRead(string characteristicUuid)
        {
            if (characteristicUuid != AuditControl)
            {
                return new byte[0];
            }
            int stamp = mode == "audit" && Audits.Count > 0 ? (int)(Audits.Max(a => a.Value) - new DateTime(1970, 1, 1)).TotalSeconds : 0;
            if (revision <= 2)
            {
                var plain = new byte[12];
                BitConverter.GetBytes(stamp).CopyTo(plain, 8);
                return plain;
            }
            var block = new byte[16];
            block[8] = (byte)(stamp >> 24);
            block[9] = (byte)(stamp >> 16);
            block[10] = (byte)(stamp >> 8);
            block[11] = (byte)stamp;
            return tempKey == null ? block : Galdarix.Aes(tempKey, block, true);
        }

        void Received(byte[] message)
        {
            if (mode == null)
            {
                Authenticate(message);
                return;
            }
            var plain = Galdarix.Aes(tempKey, message.Take(message.Length / 16 * 16).ToArray(), false);
            if (mode == "unlock")
            {
                // [0] 01 unlock or 03 unlock after a sequence reset, [1..8] this lock's serial, [9..24] the Duid.
                if ((plain[0] == 0x01 || plain[0] == 0x03) && plain.Skip(1).Take(8).SequenceEqual(serial) && plain.Skip(9).Take(16).SequenceEqual(duid))
                {
                    Opened++;
                    Audits.Add(new KeyValuePair<string, DateTime>("05020000", DateTime.UtcNow));
                    Send(OperatorServer, 0, new byte[] { 0xAC, 0xED });
                }
                return;
            }
            var record = Encoding.UTF8.GetString(plain).TrimEnd('\0');
            Records.Add(record);
            TourUsers.AddRange(Regex.Matches(record, "\"UsrID\"\\s*:\\s*(\\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
            Acknowledge();
        }

        void Authenticate(byte[] message)
        {
            if (message.Length != 128 || challenge == null)
            {
                DropLink();
                return;
            }
            var token = message.Skip(32).ToArray();
            var opened = Galdarix.Aes(siteKey, token, false);
            var manager = !opened.Take(16).SequenceEqual(message.Take(16));
            if (manager)
            {
                opened = Galdarix.Aes(siteKey, opened, false);
            }
            var key = opened.Skip(16).Take(32).ToArray();
            if (!opened.Take(16).SequenceEqual(message.Take(16)) || !Galdarix.Aes(key, challenge, true).SequenceEqual(message.Skip(16).Take(16)))
            {
                DropLink();
                return;
            }
            duid = message.Take(16).ToArray();
            tempKey = key;
            mode = !manager ? "unlock" : phoneAcknowledges ? "audit" : "tour";
            Acknowledge();
            Send(!manager ? OperatorServer : phoneAcknowledges ? ServerCommand : LockMonitoring, 0, serial);
        }

        void SendAudits()
        {
            var batch = Audits.Take(5).ToList();
            auditsInFlight = batch.Count;
            var json = "{\"audits\":[" + string.Join(",", batch.Select(a => "{\"event\":\"" + a.Key + "\",\"time\":\"" + a.Value.ToString("yyyyMMddHHmmss") + "\"}")) + "]}";
            var plain = Encoding.UTF8.GetBytes(json);
            Array.Resize(ref plain, (plain.Length + 15) / 16 * 16);
            Send(ServerCommand, 1, Galdarix.Aes(tempKey, plain, true));
        }

        void Acknowledge()
        {
            Acknowledged++;
            Out(TxAck, new byte[] { 0x01 });
        }

        // A lock frame: header (length LE16, encrypted flag, destination) on 1505, the data in 20-byte notifications on 1506, the CRC on 1507.
        void Send(byte destination, byte encrypted, byte[] data)
        {
            Out(TxLength, new byte[] { (byte)data.Length, (byte)(data.Length >> 8), encrypted, destination, 0 });
            for (int i = 0; i < data.Length; i += 20)
            {
                Out(TxData, data.Skip(i).Take(20).ToArray());
            }
            var crc = Galdarix.Crc16(data);
            Out(TxCrc, new byte[] { (byte)crc, (byte)(crc >> 8) });
        }

        void Out(string characteristicUuid, byte[] value) => outbox.Add(new KeyValuePair<string, byte[]>(characteristicUuid, value));

        // The lock answers once it has processed what it got (a lock takes a while to store a record), in the order it answered.
        void Flush()
        {
            if (outbox.Count == 0)
            {
                return;
            }
            var answer = outbox.ToArray();
            outbox.Clear();
            System.Threading.Tasks.Task.Delay(ProcessingMillis).ContinueWith(_ =>
            {
                foreach (var notification in answer)
                {
                    Notify(notification.Key, notification.Value);
                }
            });
        }
    }
}
