// Stands in for Mono.Android's Android.Bluetooth and Android.Bluetooth.LE: the adapter, LE scanner and GATT client report the fake devices in range and call back on the main thread in Android's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public enum BluetoothTransports
    {
        Auto = 0,
        Bredr = 1,
        Le = 2
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";

        readonly BluetoothLeScanner scanner = new BluetoothLeScanner();

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public State State { get; private set; } = State.On;

        public bool IsEnabled => State == State.On;

        // Null while Bluetooth is off, as on Android.
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? scanner : null;

        public bool CancelDiscovery() => IsEnabled;

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (address == null || !Regex.IsMatch(address, "^[0-9A-F]{2}(:[0-9A-F]{2}){5}$"))
            {
                throw new ArgumentException(address + " is not a valid Bluetooth address");
            }
            return new BluetoothDevice(address);
        }

        // Below API 21: OnLeScan for each advert seen.
        public bool StartLeScan(ILeScanCallback callback)
        {
            if (!IsEnabled)
            {
                return false;
            }
            scanner.Start(callback, r => callback.OnLeScan(r.Device, r.Rssi, r.ScanRecord.GetBytes()));
            return true;
        }

        public void StopLeScan(ILeScanCallback callback) => scanner.Stop(callback);

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        internal void SwitchTo(State state)
        {
            if (state == State)
            {
                return;
            }
            State = state;
            if (state == State.Off)
            {
                scanner.StopAll();
                FakeBleDevice.DropAllLinks(8);
            }
            Android.App.Application.Context.SendBroadcast(new Intent(ActionStateChanged));
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public string Name => FakeBleDevice.Find(Address)?.Name;

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) => ConnectGatt(context, autoConnect, callback, BluetoothTransports.Auto);

        // Connects when the device is in range; otherwise Android gives up after its 30 s connection timeout with status 133.
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            var gatt = new BluetoothGatt(this, callback);
            MainThread.Post(() =>
            {
                var peer = BluetoothAdapter.DefaultAdapter.IsEnabled ? FakeBleDevice.Find(Address) : null;
                if (gatt.IsClosed)
                {
                    return;
                }
                if (peer == null)
                {
                    gatt.Post(() => callback.OnConnectionStateChange(gatt, (GattStatus)133, ProfileState.Disconnected), 30000);
                }
                else
                {
                    peer.Attach(gatt);
                    gatt.Post(() => callback.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Connected));
                }
            }, 100);
            return gatt;
        }

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address.GetHashCode();
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [Android.Runtime.GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [Android.Runtime.GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [Android.Runtime.GeneratedEnum] GattStatus status, [Android.Runtime.GeneratedEnum] ProfileState newState)
        {
        }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [Android.Runtime.GeneratedEnum] GattStatus status)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [Android.Runtime.GeneratedEnum] GattStatus status)
        {
        }
    }

    // One client link to a device. Each call returns at once; its result comes back later through the callback on the main thread.
    // Calls made after Close() do nothing, and nothing the peer sends arrives after it.
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        readonly BluetoothGattCallback callback;
        readonly List<BluetoothGattService> services = new List<BluetoothGattService>();
        readonly HashSet<BluetoothGattCharacteristic> notifying = new HashSet<BluetoothGattCharacteristic>();
        FakeBleDevice peer;
        bool closed;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            this.callback = callback;
        }

        public BluetoothDevice Device { get; }

        internal bool IsConnected => peer != null && !closed;

        internal bool IsClosed => closed;

        internal void Post(Action action, long delayMillis = 0) => MainThread.Post(action, delayMillis);

        internal void Attached(FakeBleDevice device) => peer = device;

        // The link dropped (the peer went away or Bluetooth went off).
        internal void Dropped(int status)
        {
            if (IsConnected)
            {
                peer = null;
                Post(() => callback.OnConnectionStateChange(this, (GattStatus)status, ProfileState.Disconnected));
            }
        }

        public void Close()
        {
            peer?.Detach(this);
            peer = null;
            closed = true;
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                peer.Detach(this);
                peer = null;
                Post(() => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
            }
        }

        public bool DiscoverServices()
        {
            if (!IsConnected)
            {
                return false;
            }
            var table = peer.Services;
            Post(() =>
            {
                services.Clear();
                services.AddRange(table.Select(s => s.Copy()));
                callback.OnServicesDiscovered(this, GattStatus.Success);
            }, 50);
            return true;
        }

        public BluetoothGattService GetService(UUID uuid) => services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (closed || characteristic == null)
            {
                return false;
            }
            if (enable)
            {
                notifying.Add(characteristic);
            }
            else
            {
                notifying.Remove(characteristic);
            }
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!IsConnected || characteristic?.GetValue() == null)
            {
                return false;
            }
            var device = peer;
            var value = (byte[])characteristic.GetValue().Clone();
            Post(() =>
            {
                device.Write(characteristic.Uuid.ToString(), value);
                callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!IsConnected || characteristic == null)
            {
                return false;
            }
            var device = peer;
            Post(() =>
            {
                characteristic.SetValue(device.Read(characteristic.Uuid.ToString()));
                callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (!IsConnected || descriptor?.Value == null)
            {
                return false;
            }
            var device = peer;
            var value = (byte[])descriptor.Value.Clone();
            Post(() =>
            {
                device.WriteDescriptor(descriptor.Characteristic.Uuid.ToString(), value);
                callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
            return true;
        }

        // A notification or indication from the peer, for a characteristic this client enabled.
        internal void Notified(string characteristicUuid, byte[] value)
        {
            var uuid = UUID.FromString(characteristicUuid);
            Post(() =>
            {
                var characteristic = notifying.FirstOrDefault(c => c.Uuid.Equals(uuid));
                if (IsConnected && characteristic != null)
                {
                    characteristic.SetValue(value);
                    callback.OnCharacteristicChanged(this, characteristic);
                }
            });
        }
    }

    public sealed class BluetoothGattService : Java.Lang.Object
    {
        readonly List<BluetoothGattCharacteristic> characteristics = new List<BluetoothGattCharacteristic>();

        internal BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics => characteristics;

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));

        internal void Add(BluetoothGattCharacteristic characteristic)
        {
            characteristic.Service = this;
            characteristics.Add(characteristic);
        }

        internal BluetoothGattService Copy()
        {
            var copy = new BluetoothGattService(Uuid);
            foreach (var c in characteristics)
            {
                var characteristic = new BluetoothGattCharacteristic(c.Uuid);
                foreach (var d in c.Descriptors)
                {
                    characteristic.AddDescriptor(new BluetoothGattDescriptor(d.Uuid));
                }
                copy.Add(characteristic);
            }
            return copy;
        }
    }

    public sealed class BluetoothGattCharacteristic : Java.Lang.Object
    {
        internal readonly List<BluetoothGattDescriptor> Descriptors = new List<BluetoothGattDescriptor>();
        byte[] value;

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public BluetoothGattService Service { get; internal set; }

        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        public bool AddDescriptor(BluetoothGattDescriptor descriptor)
        {
            descriptor.Characteristic = this;
            Descriptors.Add(descriptor);
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }
    }

    public sealed class BluetoothGattDescriptor : Java.Lang.Object
    {
        internal BluetoothGattDescriptor(UUID uuid)
        {
            Uuid = uuid;
        }

        public static IList<byte> EnableNotificationValue => new byte[] { 1, 0 };

        public static IList<byte> EnableIndicationValue => new byte[] { 2, 0 };

        internal UUID Uuid { get; }

        internal byte[] Value { get; private set; }

        public BluetoothGattCharacteristic Characteristic { get; internal set; }

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }
    }

    // A Bluetooth LE device the phone can see: its advert, its GATT table and the peer side of the protocol.
    // Subclass it (AddService in the constructor; override OnWrite/OnRead/OnConnected...; answer with Notify), then AndroidHost.PutInRange(device).
    // Hooks run on the main thread, in the order the app's calls reach the device. Characteristic UUIDs are lower-case strings.
    public abstract class FakeBleDevice
    {
        const string Cccd = "00002902-0000-1000-8000-00805f9b34fb";
        static readonly List<FakeBleDevice> inRange = new List<FakeBleDevice>();
        readonly List<BluetoothGatt> clients = new List<BluetoothGatt>();
        readonly List<BluetoothGattService> services = new List<BluetoothGattService>();
        readonly Dictionary<string, byte[]> cccds = new Dictionary<string, byte[]>();

        protected FakeBleDevice(string address, string name, int rssi, byte[] advert)
        {
            Address = address.ToUpperInvariant();
            Name = name;
            Rssi = rssi;
            Advert = advert;
        }

        public string Address { get; }
        public string Name { get; set; }
        public int Rssi { get; set; }
        public byte[] Advert { get; set; }

        // Whether a phone is connected now.
        public bool IsConnected
        {
            get { lock (clients) { return clients.Count > 0; } }
        }

        // Adds a primary service; each characteristic gets a client configuration descriptor (0x2902).
        protected void AddService(string serviceUuid, params string[] characteristicUuids)
        {
            var service = new BluetoothGattService(UUID.FromString(serviceUuid));
            foreach (var uuid in characteristicUuids)
            {
                var characteristic = new BluetoothGattCharacteristic(UUID.FromString(uuid));
                characteristic.AddDescriptor(new BluetoothGattDescriptor(UUID.FromString(Cccd)));
                service.Add(characteristic);
            }
            services.Add(service);
        }

        protected virtual void OnConnected()
        {
        }

        protected virtual void OnDisconnected()
        {
        }

        // The phone wrote these bytes (with or without response) to a characteristic.
        protected virtual void OnWrite(string characteristicUuid, byte[] value)
        {
        }

        // The phone reads a characteristic; return its value.
        protected virtual byte[] OnRead(string characteristicUuid) => new byte[0];

        // The phone has switched on notifications or indications on a characteristic (wrote its 0x2902 descriptor).
        protected virtual void OnSubscribed(string characteristicUuid)
        {
        }

        // Whether the phone has switched on notifications or indications on a characteristic (its 0x2902 descriptor).
        protected bool IsSubscribed(string characteristicUuid)
        {
            lock (cccds)
            {
                return cccds.TryGetValue(characteristicUuid.ToLowerInvariant(), out var v) && v.Length > 0 && v[0] != 0;
            }
        }

        // Sends a notification (or indication) to the connected phone.
        protected void Notify(string characteristicUuid, byte[] value)
        {
            foreach (var gatt in Clients())
            {
                gatt.Notified(characteristicUuid, (byte[])value.Clone());
            }
        }

        // The device ends the link itself (status 19, remote user terminated).
        protected void DropLink() => Drop(19);

        internal IEnumerable<BluetoothGattService> Services => services;

        internal void Write(string uuid, byte[] value) => OnWrite(uuid, value);

        internal byte[] Read(string uuid) => OnRead(uuid);

        internal void WriteDescriptor(string characteristicUuid, byte[] value)
        {
            lock (cccds)
            {
                cccds[characteristicUuid] = value;
            }
            if (value.Length > 0 && value[0] != 0)
            {
                OnSubscribed(characteristicUuid);
            }
        }

        internal void Attach(BluetoothGatt gatt)
        {
            bool first;
            lock (clients)
            {
                first = clients.Count == 0;
                clients.Add(gatt);
            }
            gatt.Attached(this);
            if (first)
            {
                OnConnected();
            }
        }

        internal void Detach(BluetoothGatt gatt)
        {
            bool last;
            lock (clients)
            {
                last = clients.Remove(gatt) && clients.Count == 0;
            }
            if (last)
            {
                lock (cccds)
                {
                    cccds.Clear();
                }
                OnDisconnected();
            }
        }

        BluetoothGatt[] Clients()
        {
            lock (clients)
            {
                return clients.ToArray();
            }
        }

        void Drop(int status)
        {
            foreach (var gatt in Clients())
            {
                Detach(gatt);
                gatt.Dropped(status);
            }
        }

        internal static void PutInRange(FakeBleDevice device)
        {
            lock (inRange)
            {
                inRange.RemoveAll(d => d.Address == device.Address);
                inRange.Add(device);
            }
        }

        // Out of range, the link times out (status 8).
        internal static void TakeOutOfRange(FakeBleDevice device)
        {
            lock (inRange)
            {
                inRange.Remove(device);
            }
            MainThread.Post(() => device.Drop(8));
        }

        internal static void DropAllLinks(int status)
        {
            foreach (var device in InRange())
            {
                device.Drop(status);
            }
        }

        internal static FakeBleDevice Find(string address)
        {
            lock (inRange)
            {
                return inRange.FirstOrDefault(d => d.Address.Equals(address, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal static FakeBleDevice[] InRange()
        {
            lock (inRange)
            {
                return inRange.ToArray();
            }
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public enum ScanFailure
    {
        AlreadyStarted = 1,
        ApplicationRegistrationFailed = 2,
        InternalError = 3,
        FeatureUnsupported = 4
    }

    public enum ScanMode
    {
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanFailed([Android.Runtime.GeneratedEnum] ScanFailure errorCode)
        {
        }

        public virtual void OnScanResult([Android.Runtime.GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        readonly byte[] bytes;

        internal ScanRecord(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] GetBytes() => bytes;
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord)
        {
            Device = device;
            Rssi = rssi;
            ScanRecord = scanRecord;
        }

        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public ScanFilter Build() => new ScanFilter();

            public Builder SetServiceUuid(ParcelUuid serviceUuid) => this;
        }
    }

    public sealed class ScanSettings : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public ScanSettings Build() => new ScanSettings();

            public Builder SetScanMode(ScanMode scanMode) => this;
        }
    }

    // While a scan runs, every device in range is reported on the main thread every ScanPeriod milliseconds.
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        const int ScanPeriod = 300;
        readonly Dictionary<object, int> scans = new Dictionary<object, int>();
        int generation;

        internal BluetoothLeScanner()
        {
        }

        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                throw new InvalidOperationException("BT Adapter is not turned ON");
            }
            lock (scans)
            {
                if (scans.ContainsKey(callback))
                {
                    MainThread.Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
            }
            Start(callback, r => callback.OnScanResult(ScanCallbackType.AllMatches, r));
        }

        public void StopScan(ScanCallback callback) => Stop(callback);

        public void FlushPendingScanResults(ScanCallback callback)
        {
        }

        internal void Start(object callback, Action<ScanResult> report)
        {
            int id;
            lock (scans)
            {
                id = scans[callback] = ++generation;
            }
            void Tick()
            {
                lock (scans)
                {
                    if (!scans.TryGetValue(callback, out var current) || current != id)
                    {
                        return;
                    }
                }
                foreach (var device in FakeBleDevice.InRange())
                {
                    report(new ScanResult(new BluetoothDevice(device.Address), device.Rssi, new ScanRecord((byte[])(device.Advert ?? new byte[0]).Clone())));
                }
                MainThread.Post(Tick, ScanPeriod);
            }
            MainThread.Post(Tick, 50);
        }

        internal void Stop(object callback)
        {
            lock (scans)
            {
                scans.Remove(callback);
            }
        }

        internal void StopAll()
        {
            lock (scans)
            {
                scans.Clear();
            }
        }
    }
}
