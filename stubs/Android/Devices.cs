// Stand-in for the Android host (Mono.Android): devices and networks - Android.Net (Uri, connectivity),
// Android.Net.Wifi, Android.Net.Nsd, Android.Bluetooth, Android.Bluetooth.LE - plus the namespaces the
// app names only in using lines. The host machine's network counts as the device's Wi-Fi.
// Settings (environment variables, read at each use):
//   DRATALIN_NSD_SERVICES  the service names NSD discovery finds, "name;name2" (e.g. "127-0-0-1", a found
//                          service has its name and type only); unset: discovery finds nothing.
//   DRATALIN_BLE_DEVICE    the device ID of the one Bluetooth LE lab device in range (default LAB01; "none":
//                          no device). It advertises "zd-" + the base-3 hash of its ID's ASCII bytes (the name
//                          ControllerBlue looks for), holds the serial service 0000dfb0-... with characteristic
//                          0000dfb1-..., acknowledges each write, and answers the frames "$|code#value|@" written
//                          to it by notifications of at most 20 bytes: pairing 12 with its ID -> scs (another ID ->
//                          fld), lab start 1002 -> scs, then every 500 ms a measurement "$|<lab id>#<value>|@"
//                          (25 +- 5, a sine of the seconds since the start, period 10 s) until lab stop 1003 -> scs;
//                          1004 -> its ID; any other code -> fld.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		private readonly string text;

		public string Scheme { get; private set; }
		public string Path { get; private set; }

		private Uri(string text)
		{
			this.text = text;
			System.Uri parsed;
			if (System.Uri.TryCreate(text, UriKind.Absolute, out parsed))
			{
				Scheme = parsed.Scheme;
				Path = System.Uri.UnescapeDataString(parsed.AbsolutePath);
			}
			else
				Path = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public override string ToString()
		{
			return text;
		}
	}

	public enum TransportType
	{
		Cellular = 0,
		Wifi = 1,
	}

	public sealed class Network : Java.Lang.Object
	{
	}

	public class NetworkRequest : Java.Lang.Object
	{
		internal readonly List<TransportType> transports = new List<TransportType>();

		public class Builder : Java.Lang.Object
		{
			private readonly NetworkRequest request = new NetworkRequest();

			public Builder AddTransportType(TransportType transportType)
			{
				request.transports.Add(transportType);
				return this;
			}

			public NetworkRequest Build()
			{
				return request;
			}
		}
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		private readonly List<NetworkCallback> callbacks = new List<NetworkCallback>();

		internal ConnectivityManager()
		{
		}

		/* a Wi-Fi request is met by the host's network: OnAvailable follows on a worker thread when it is up */
		public void RegisterNetworkCallback(NetworkRequest request, NetworkCallback networkCallback)
		{
			lock (callbacks)
				callbacks.Add(networkCallback);
			if (request.transports.Contains(TransportType.Wifi) && NetworkInterface.GetIsNetworkAvailable())
				ThreadPool.QueueUserWorkItem(o => networkCallback.OnAvailable(new Network()));
		}

		public void UnregisterNetworkCallback(NetworkCallback networkCallback)
		{
			lock (callbacks)
				callbacks.Remove(networkCallback);
		}

		public class NetworkCallback : Java.Lang.Object
		{
			public virtual void OnAvailable(Network network) { }
		}
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		internal WifiManager()
		{
		}

		/* the host's network counts as the device's Wi-Fi */
		public bool IsWifiEnabled { get { return NetworkInterface.GetIsNetworkAvailable(); } }
	}
}

namespace Android.Net.Nsd
{
	public enum NsdProtocol
	{
		DnsSd = 1,
	}

	public enum NsdFailure
	{
		InternalError = 0,
		AlreadyActive = 3,
		MaxLimit = 4,
	}

	public class NsdServiceInfo : Java.Lang.Object
	{
		public string ServiceName { get; set; }
		public string ServiceType { get; set; }
		public Java.Net.InetAddress Host { get; set; }
		public int Port { get; set; }
	}

	/* discovery starts and stops, and finds the services DRATALIN_NSD_SERVICES names; as on Android, a found
	   service has its name and type only (no host or port until it is resolved) */
	public class NsdManager : Java.Lang.Object
	{
		private readonly Dictionary<IDiscoveryListener, string> discoveries = new Dictionary<IDiscoveryListener, string>();

		internal NsdManager()
		{
		}

		/* each named service is found, on a worker thread, while the discovery runs */
		public void DiscoverServices(string serviceType, NsdProtocol protocolType, IDiscoveryListener listener)
		{
			lock (discoveries)
				discoveries[listener] = serviceType;
			listener.OnDiscoveryStarted(serviceType);
			string setting = System.Environment.GetEnvironmentVariable("DRATALIN_NSD_SERVICES");
			if (string.IsNullOrWhiteSpace(setting))
				return;
			ThreadPool.QueueUserWorkItem(o =>
			{
				foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
				{
					lock (discoveries)
					{
						if (!discoveries.ContainsKey(listener))
							return;
					}
					NsdServiceInfo info = new NsdServiceInfo();
					info.ServiceName = entry;
					info.ServiceType = serviceType;
					listener.OnServiceFound(info);
				}
			});
		}

		public void StopServiceDiscovery(IDiscoveryListener listener)
		{
			string serviceType;
			lock (discoveries)
			{
				if (!discoveries.TryGetValue(listener, out serviceType))
					throw new ArgumentException("listener not registered");
				discoveries.Remove(listener);
			}
			listener.OnDiscoveryStopped(serviceType);
		}

		public interface IDiscoveryListener : IJavaObject
		{
			void OnDiscoveryStarted(string serviceType);
			void OnDiscoveryStopped(string serviceType);
			void OnServiceFound(NsdServiceInfo serviceInfo);
			void OnServiceLost(NsdServiceInfo serviceInfo);
			void OnStartDiscoveryFailed(string serviceType, NsdFailure errorCode);
			void OnStopDiscoveryFailed(string serviceType, NsdFailure errorCode);
		}
	}
}

namespace Android.Bluetooth
{
	using Android.Bluetooth.LE;

	public enum ProfileType
	{
		Gatt = 7,
	}

	public enum ProfileState
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3,
	}

	public enum GattConnectionPriority
	{
		Balanced = 0,
		High = 1,
		LowPower = 2,
	}

	public enum GattWriteType
	{
		NoResponse = 1,
		Default = 2,
	}

	public enum GattStatus
	{
		Success = 0,
		ReadNotPermitted = 2,
		WriteNotPermitted = 3,
		InsufficientAuthentication = 5,
		RequestNotSupported = 6,
		InvalidOffset = 7,
		InvalidAttributeLength = 13,
		InsufficientEncryption = 15,
		ConnectionCongested = 143,
		Failure = 257,
	}

	public class BluetoothManager : Java.Lang.Object
	{
		internal BluetoothManager()
		{
		}

		public BluetoothAdapter Adapter { get { return BluetoothAdapter.DefaultAdapter; } }

		/* the lab device while a GATT connection to it is open */
		public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
		{
			List<BluetoothDevice> result = new List<BluetoothDevice>();
			LabDevice lab = LabDevice.inRange();
			if (lab != null && lab.isConnected())
				result.Add(lab.device);
			return result;
		}
	}

	public class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

		private static readonly BluetoothAdapter DEFAULT = new BluetoothAdapter();
		private readonly BluetoothLeScanner scanner = new BluetoothLeScanner();

		private BluetoothAdapter()
		{
		}

		public static BluetoothAdapter DefaultAdapter { get { return DEFAULT; } }
		public bool IsEnabled { get { return true; } }
		public BluetoothLeScanner BluetoothLeScanner { get { return scanner; } }

		public BluetoothDevice GetRemoteDevice(string address)
		{
			LabDevice lab = LabDevice.inRange();
			if (lab != null && lab.device.Address == address)
				return lab.device;
			return new BluetoothDevice(address);
		}
	}

	public class BluetoothDevice : Java.Lang.Object
	{
		internal LabDevice lab;

		public string Address { get; private set; }
		public string Name { get; internal set; }

		internal BluetoothDevice(string address)
		{
			Address = address;
		}

		/* no UUIDs are cached for a device never bonded */
		public ParcelUuid[] GetUuids()
		{
			return null;
		}

		/* the lab device connects (OnConnectionStateChange); any other device never comes up */
		public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
		{
			BluetoothGatt gatt = new BluetoothGatt(this, callback);
			if (lab != null)
				lab.connect(gatt);
			return gatt;
		}
	}

	public class BluetoothGatt : Java.Lang.Object
	{
		private readonly List<BluetoothGattService> services = new List<BluetoothGattService>();
		internal readonly BluetoothGattCallback callback;
		internal bool closed = false;
		internal bool notifying = false;

		public BluetoothDevice Device { get; private set; }

		internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
		{
			Device = device;
			this.callback = callback;
		}

		public IList<BluetoothGattService> Services { get { return services; } }

		public bool RequestConnectionPriority(GattConnectionPriority connectionPriority) { return Device.lab != null && !closed; }

		/* the lab device's serial service comes by OnServicesDiscovered */
		public bool DiscoverServices()
		{
			if (Device.lab == null || closed)
				return false;
			Device.lab.post(this, () =>
			{
				if (services.Count == 0)
				{
					BluetoothGattService serial = new BluetoothGattService(Java.Util.UUID.FromString(LabDevice.SERIAL_SERVICE));
					serial.Characteristics.Add(new BluetoothGattCharacteristic(Java.Util.UUID.FromString(LabDevice.SERIAL_CHARACTERISTIC)));
					services.Add(serial);
				}
				callback.OnServicesDiscovered(this, GattStatus.Success);
			});
			return true;
		}

		/* the value is taken now; the write is acknowledged (OnCharacteristicWrite), then the device reads it */
		public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			if (Device.lab == null || closed)
				return false;
			byte[] value = (byte[])characteristic.GetValue().Clone();
			Device.lab.post(this, () =>
			{
				callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
				Device.lab.received(this, value);
			});
			return true;
		}

		public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
		{
			if (Device.lab == null || closed)
				return false;
			notifying = enable;
			return true;
		}

		/* no callback follows a close */
		public void Close()
		{
			closed = true;
			if (Device.lab != null)
				Device.lab.disconnect(this);
		}
	}

	public class BluetoothGattService : Java.Lang.Object
	{
		public Java.Util.UUID Uuid { get; private set; }
		public IList<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();

		public BluetoothGattService(Java.Util.UUID uuid)
		{
			Uuid = uuid;
		}
	}

	public class BluetoothGattCharacteristic : Java.Lang.Object
	{
		private byte[] value;

		public Java.Util.UUID Uuid { get; private set; }
		public GattWriteType WriteType { get; set; } = GattWriteType.Default;

		public BluetoothGattCharacteristic(Java.Util.UUID uuid)
		{
			Uuid = uuid;
		}

		public bool SetValue(byte[] value)
		{
			this.value = value;
			return true;
		}

		public bool SetValue(string value)
		{
			this.value = System.Text.Encoding.UTF8.GetBytes(value);
			return true;
		}

		public byte[] GetValue()
		{
			return value;
		}
	}

	/* the lab device of DRATALIN_BLE_DEVICE (see the top of this file); its radio is one worker thread that runs
	   the callbacks of the connection in order */
	internal sealed class LabDevice
	{
		internal const string SERIAL_SERVICE = "0000dfb0-0000-1000-8000-00805f9b34fb";
		internal const string SERIAL_CHARACTERISTIC = "0000dfb1-0000-1000-8000-00805f9b34fb";
		private const int NOTIFY_LENGTH = 20;
		private const int MEASURE_INTERVAL = 500;
		/* a connection comes up after the link is made, not inside ConnectGatt */
		private const int CONNECT_TIME = 100;

		private static readonly Dictionary<string, LabDevice> DEVICES = new Dictionary<string, LabDevice>();

		internal readonly BluetoothDevice device;
		private readonly string deviceID;
		private readonly BlockingCollection<Action> radio = new BlockingCollection<Action>();
		private BluetoothGatt gatt;
		private string input = "";
		private string labID;
		private DateTime labStart;
		private Timer measure;

		private LabDevice(string deviceID)
		{
			this.deviceID = deviceID;
			int hash = 0;
			foreach (byte bt in Encoding.ASCII.GetBytes(deviceID))
				hash = hash * 3 + bt - 48;
			byte[] mac = SHA1.HashData(Encoding.ASCII.GetBytes(deviceID));
			device = new BluetoothDevice(string.Join(":", new ArraySegment<byte>(mac, 0, 6).Select(b => b.ToString("X2"))));
			device.Name = "zd-" + hash.ToString(CultureInfo.InvariantCulture);
			device.lab = this;
			Thread thread = new Thread(() =>
			{
				foreach (Action action in radio.GetConsumingEnumerable())
					action();
			});
			thread.IsBackground = true;
			thread.Start();
		}

		internal static LabDevice inRange()
		{
			string id = System.Environment.GetEnvironmentVariable("DRATALIN_BLE_DEVICE");
			if (string.IsNullOrWhiteSpace(id))
				id = "LAB01";
			if (id == "none")
				return null;
			lock (DEVICES)
			{
				LabDevice lab;
				if (!DEVICES.TryGetValue(id, out lab))
					DEVICES[id] = lab = new LabDevice(id);
				return lab;
			}
		}

		internal bool isConnected()
		{
			lock (this)
				return gatt != null;
		}

		/* runs an action of the connection on the radio thread, unless that connection was closed meanwhile */
		internal void post(BluetoothGatt from, Action action)
		{
			radio.Add(() =>
			{
				if (!from.closed)
					action();
			});
		}

		internal void connect(BluetoothGatt newGatt)
		{
			lock (this)
			{
				gatt = newGatt;
				input = "";
			}
			post(newGatt, () =>
			{
				Thread.Sleep(CONNECT_TIME);
				newGatt.callback.OnConnectionStateChange(newGatt, GattStatus.Success, ProfileState.Connected);
			});
		}

		internal void disconnect(BluetoothGatt oldGatt)
		{
			lock (this)
			{
				if (gatt != oldGatt)
					return;
				gatt = null;
				stopMeasure();
			}
		}

		/* written bytes gather until a frame ends with "@"; each whole frame is answered */
		internal void received(BluetoothGatt from, byte[] value)
		{
			input += Encoding.Latin1.GetString(value);
			int end;
			while ((end = input.IndexOf('@')) >= 0)
			{
				string frame = input.Substring(0, end + 1);
				input = input.Substring(end + 1);
				int front = frame.IndexOf("$|");
				if (front < 0 || !frame.EndsWith("|@"))
					continue;
				string[] parts = frame.Substring(front + 2, frame.Length - front - 4).Split('#');
				if (parts.Length != 2)
					continue;
				answer(from, parts[0], parts[1]);
			}
		}

		private void answer(BluetoothGatt from, string code, string value)
		{
			string reply = "fld";
			if (code == "12")
				reply = value == deviceID ? "scs" : "fld";
			else if (code == "1002")
			{
				lock (this)
				{
					stopMeasure();
					labID = value;
					labStart = DateTime.UtcNow;
					measure = new Timer(o => post(from, () => notify(from, "$|" + labID + "#" + reading() + "|@")), null, MEASURE_INTERVAL, MEASURE_INTERVAL);
				}
				reply = "scs";
			}
			else if (code == "1003")
			{
				lock (this)
					stopMeasure();
				reply = "scs";
			}
			else if (code == "1004")
				reply = deviceID;
			notify(from, "$|" + code + "#" + reply + "|@");
		}

		private string reading()
		{
			double seconds = (DateTime.UtcNow - labStart).TotalSeconds;
			return (25 + 5 * Math.Sin(2 * Math.PI * seconds / 10)).ToString("0.00", CultureInfo.InvariantCulture);
		}

		private void stopMeasure()
		{
			if (measure != null)
			{
				measure.Dispose();
				measure = null;
			}
		}

		/* notifications carry at most 20 bytes each; each is a characteristic value of its own */
		private void notify(BluetoothGatt from, string text)
		{
			if (!from.notifying || from.closed)
				return;
			byte[] bytes = Encoding.Latin1.GetBytes(text);
			for (int pos = 0; pos < bytes.Length; pos += NOTIFY_LENGTH)
			{
				BluetoothGattCharacteristic chunk = new BluetoothGattCharacteristic(Java.Util.UUID.FromString(SERIAL_CHARACTERISTIC));
				chunk.SetValue(new ArraySegment<byte>(bytes, pos, Math.Min(NOTIFY_LENGTH, bytes.Length - pos)).ToArray());
				from.callback.OnCharacteristicChanged(from, chunk);
			}
		}
	}

	public abstract class BluetoothGattCallback : Java.Lang.Object
	{
		public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
		public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
		public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
		public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState) { }
		public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
	}
}

namespace Android.Bluetooth.LE
{
	public enum ScanCallbackType
	{
		AllMatches = 1,
		FirstMatch = 2,
		MatchLost = 4,
	}

	public class ScanFilter : Java.Lang.Object
	{
		public ParcelUuid ServiceUuid { get; private set; }

		public class Builder : Java.Lang.Object
		{
			private readonly ScanFilter filter = new ScanFilter();

			public Builder SetServiceUuid(ParcelUuid serviceUuid)
			{
				filter.ServiceUuid = serviceUuid;
				return this;
			}

			public ScanFilter Build()
			{
				return filter;
			}
		}
	}

	public class ScanSettings : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			public ScanSettings Build()
			{
				return new ScanSettings();
			}
		}
	}

	public class ScanResult : Java.Lang.Object
	{
		public Android.Bluetooth.BluetoothDevice Device { get; private set; }

		public ScanResult(Android.Bluetooth.BluetoothDevice device)
		{
			Device = device;
		}
	}

	public abstract class ScanCallback : Java.Lang.Object
	{
		public virtual void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result) { }
	}

	/* a scan sees the lab device in range (if a filter lets it through) once, 100 ms after it starts */
	public sealed class BluetoothLeScanner : Java.Lang.Object
	{
		private readonly HashSet<ScanCallback> scanning = new HashSet<ScanCallback>();

		internal BluetoothLeScanner()
		{
		}

		public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
		{
			lock (scanning)
				scanning.Add(callback);
			Android.Bluetooth.LabDevice lab = Android.Bluetooth.LabDevice.inRange();
			if (lab == null || !filters.Any(f => f.ServiceUuid == null || f.ServiceUuid.Uuid.ToString() == Android.Bluetooth.LabDevice.SERIAL_SERVICE))
				return;
			ThreadPool.QueueUserWorkItem(o =>
			{
				Thread.Sleep(100);
				lock (scanning)
				{
					if (!scanning.Contains(callback))
						return;
				}
				callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(lab.device));
			});
		}

		public void StopScan(ScanCallback callback)
		{
			lock (scanning)
				scanning.Remove(callback);
		}
	}
}

/* namespaces the app names in using lines only */
namespace Android.Text { internal static class NamespaceMarker { } }
namespace Android.Hardware.Display { internal static class NamespaceMarker { } }
namespace Android.Preferences { internal static class NamespaceMarker { } }
namespace Android.Media { internal static class NamespaceMarker { } }
namespace Android.Database { internal static class NamespaceMarker { } }
namespace Android.Service.Voice { internal static class NamespaceMarker { } }
namespace Android.Icu.Text { public class ListFormatter : Java.Lang.Object { } }
namespace Android.Database.Sqlite { public class SQLiteDatabase : Java.Lang.Object { } }

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/* ANDROID_ID: 64 random bits made on the device's first request, kept in the device folder */
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				if (name != AndroidId)
					return null;
				string path = System.IO.Path.Combine(Android.App.Application.deviceDir(), "android_id");
				lock (typeof(Secure))
				{
					if (!System.IO.File.Exists(path))
						System.IO.File.WriteAllText(path, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
					return System.IO.File.ReadAllText(path).Trim();
				}
			}
		}
	}
}

namespace Android.Util
{
	/* logcat: lines go to <device>/logcat.txt */
	public static class Log
	{
		public static int Debug(string tag, string msg)
		{
			string line = DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " D/" + tag + ": " + msg + System.Environment.NewLine;
			lock (typeof(Log))
				System.IO.File.AppendAllText(System.IO.Path.Combine(Android.App.Application.deviceDir(), "logcat.txt"), line);
			return line.Length;
		}
	}
}
