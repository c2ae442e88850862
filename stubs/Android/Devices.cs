// Stand-in for the Android host (Mono.Android): devices and networks - Android.Net (Uri, connectivity),
// Android.Net.Wifi, Android.Net.Nsd, Android.Bluetooth, Android.Bluetooth.LE - plus the namespaces the
// app names only in using lines. The host machine's network counts as the device's Wi-Fi; the
// Bluetooth adapter sees no devices and NSD discovery finds nothing (a later issue fills them in).
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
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

	/* discovery starts and stops, and finds no service */
	public class NsdManager : Java.Lang.Object
	{
		private readonly Dictionary<IDiscoveryListener, string> discoveries = new Dictionary<IDiscoveryListener, string>();

		internal NsdManager()
		{
		}

		public void DiscoverServices(string serviceType, NsdProtocol protocolType, IDiscoveryListener listener)
		{
			lock (discoveries)
				discoveries[listener] = serviceType;
			listener.OnDiscoveryStarted(serviceType);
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

		public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
		{
			return new List<BluetoothDevice>();
		}
	}

	public class BluetoothAdapter : Java.Lang.Object
	{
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
			return new BluetoothDevice(address);
		}
	}

	public class BluetoothDevice : Java.Lang.Object
	{
		public string Address { get; private set; }
		public string Name { get; internal set; }

		internal BluetoothDevice(string address)
		{
			Address = address;
		}

		/* no UUIDs are cached for a device never seen */
		public ParcelUuid[] GetUuids()
		{
			return null;
		}

		/* no device answers: the connection never comes up */
		public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
		{
			return new BluetoothGatt(this, callback);
		}
	}

	public class BluetoothGatt : Java.Lang.Object
	{
		private readonly List<BluetoothGattService> services = new List<BluetoothGattService>();

		public BluetoothDevice Device { get; private set; }

		internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
		{
			Device = device;
		}

		public IList<BluetoothGattService> Services { get { return services; } }

		public bool RequestConnectionPriority(GattConnectionPriority connectionPriority) { return false; }
		public bool DiscoverServices() { return false; }
		public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) { return false; }
		public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) { return false; }
		public void Close() { }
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

	/* scanning sees no advertising device */
	public sealed class BluetoothLeScanner : Java.Lang.Object
	{
		internal BluetoothLeScanner()
		{
		}

		public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback) { }
		public void StopScan(ScanCallback callback) { }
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
