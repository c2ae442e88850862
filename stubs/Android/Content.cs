// Stand-in for the Android host (Mono.Android): Android.Content - Context (storage under the device
// folder, system services, activities, services and broadcasts), Intent, IntentFilter, receivers,
// shared preferences (one Android-style XML file a name), assets, content resolver, package manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string NotificationService = "notification";
		public const string ConnectivityService = "connectivity";
		public const string WifiService = "wifi";
		public const string NsdService = "servicediscovery";
		public const string BluetoothService = "bluetooth";

		private static readonly Dictionary<string, Java.Lang.Object> SERVICES = new Dictionary<string, Java.Lang.Object>();
		private static readonly Dictionary<string, SharedPreferencesFile> PREFS = new Dictionary<string, SharedPreferencesFile>();
		private static readonly Res.AssetManager ASSETS = new Res.AssetManager();
		private static readonly ContentResolver RESOLVER = new ContentResolver();
		private static readonly PM.PackageManager PACKAGES = new PM.PackageManager();

		protected Context()
		{
		}

		public Context ApplicationContext { get { return Android.App.Application.Context; } }
		public string PackageName { get { return Android.App.Application.PACKAGE_NAME; } }
		public PM.PackageManager PackageManager { get { return PACKAGES; } }
		public Res.AssetManager Assets { get { return ASSETS; } }
		public ContentResolver ContentResolver { get { return RESOLVER; } }

		/* --- storage under the device folder --- */

		private static Java.IO.File dir(string path)
		{
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		private static string externalAppDir()
		{
			return Path.Combine(Android.App.Application.deviceDir(), "external", "Android", "data", Android.App.Application.PACKAGE_NAME);
		}

		/* the folder Environment.SpecialFolder.Personal gives inside the host (its XDG documents folder points there) */
		public Java.IO.File FilesDir { get { return dir(Path.Combine(Android.App.Application.deviceDir(), "files")); } }
		public Java.IO.File CacheDir { get { return dir(Path.Combine(Android.App.Application.deviceDir(), "cache")); } }
		public Java.IO.File ExternalCacheDir { get { return dir(Path.Combine(externalAppDir(), "cache")); } }
		public Java.IO.File ObbDir { get { return dir(Path.Combine(Android.App.Application.deviceDir(), "obb", Android.App.Application.PACKAGE_NAME)); } }

		public Java.IO.File GetExternalFilesDir(string type)
		{
			string files = Path.Combine(externalAppDir(), "files");
			return dir(type == null ? files : Path.Combine(files, type));
		}

		public Stream OpenFileOutput(string name, FileCreationMode mode)
		{
			string path = Path.Combine(FilesDir.Path, name);
			return new FileStream(path, mode == FileCreationMode.Append ? FileMode.Append : FileMode.Create, FileAccess.Write);
		}

		public Stream OpenFileInput(string name)
		{
			string path = Path.Combine(FilesDir.Path, name);
			if (!System.IO.File.Exists(path))
				throw new Java.IO.FileNotFoundException(path + " (No such file or directory)");
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			lock (PREFS)
			{
				SharedPreferencesFile prefs;
				if (!PREFS.TryGetValue(name, out prefs))
				{
					prefs = new SharedPreferencesFile(Path.Combine(Android.App.Application.deviceDir(), "shared_prefs", name + ".xml"));
					PREFS[name] = prefs;
				}
				return prefs;
			}
		}

		/* forgets the loaded preference files (a new host run reads them again) */
		internal static void resetState()
		{
			lock (PREFS)
				PREFS.Clear();
			lock (SERVICES)
				SERVICES.Clear();
			lock (RECEIVERS)
				RECEIVERS.Clear();
		}

		/* --- system services --- */

		public Java.Lang.Object GetSystemService(string name)
		{
			lock (SERVICES)
			{
				Java.Lang.Object service;
				if (!SERVICES.TryGetValue(name, out service))
				{
					switch (name)
					{
						case AlarmService: service = new Android.App.AlarmManager(); break;
						case NotificationService: service = new Android.App.NotificationManager(); break;
						case ConnectivityService: service = new Android.Net.ConnectivityManager(); break;
						case WifiService: service = new Android.Net.Wifi.WifiManager(); break;
						case NsdService: service = new Android.Net.Nsd.NsdManager(); break;
						case BluetoothService: service = new Android.Bluetooth.BluetoothManager(); break;
						default: return null;
					}
					SERVICES[name] = service;
				}
				return service;
			}
		}

		/* --- activities and services --- */

		public void StartActivity(Intent intent)
		{
			Looper.MainLooper.post(() => Android.App.Activity.launch(intent));
		}

		public ComponentName StartService(Intent intent)
		{
			Looper.MainLooper.post(() => Android.App.Service.start(intent));
			return intent.Component;
		}

		public bool StopService(Intent intent)
		{
			Looper.MainLooper.post(() => Android.App.Service.stop(intent.componentType));
			// This stub always answers true, even when the service was not running; on Android,
			// StopService returns false when no such service is running.
			return true;
		}

		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			Android.App.Service.bind(service, conn);
			// This stub always answers true; on Android, BindService returns false when no service
			// matches the intent or binding is not allowed. Here the flags argument is ignored.
			return true;
		}

		public void UnbindService(IServiceConnection conn)
		{
			Android.App.Service.unbind(conn);
		}

		/* --- broadcasts --- */

		private static readonly List<Tuple<BroadcastReceiver, IntentFilter, Context>> RECEIVERS = new List<Tuple<BroadcastReceiver, IntentFilter, Context>>();

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (RECEIVERS)
				RECEIVERS.Add(Tuple.Create(receiver, filter, this));
			// This stub never returns a sticky intent; on Android, RegisterReceiver returns the
			// matching sticky broadcast if one exists, and null only when there is none.
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (RECEIVERS)
			{
				// An unknown receiver throws a plain Java.Lang.Exception here, where Android
				// throws an IllegalArgumentException with the same message.
				if (RECEIVERS.RemoveAll(r => r.Item1 == receiver) == 0)
					throw new Java.Lang.Exception("Receiver not registered: " + receiver);
			}
		}

		/* delivered on the UI loop to every receiver whose filter names the action, highest priority first */
		public void SendBroadcast(Intent intent)
		{
			Looper.MainLooper.post(() => {
				List<Tuple<BroadcastReceiver, IntentFilter, Context>> targets;
				lock (RECEIVERS)
					targets = RECEIVERS.Where(r => r.Item2.HasAction(intent.Action)).OrderByDescending(r => r.Item2.Priority).ToList();
				foreach (Tuple<BroadcastReceiver, IntentFilter, Context> target in targets)
				{
					bool stillRegistered;
					lock (RECEIVERS)
						stillRegistered = RECEIVERS.Contains(target);
					if (stillRegistered)
						target.Item1.OnReceive(target.Item3, intent);
				}
			});
		}
	}

	public enum FileCreationMode
	{
		Private = 0,
		Append = 32768,
	}

	[Flags]
	public enum Bind
	{
		AutoCreate = 1,
	}

	[Flags]
	public enum ActivityFlags
	{
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		ReorderToFront = 0x00020000,
	}

	public enum IntentFilterPriority
	{
		LowPriority = -1000,
		HighPriority = 1000,
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public string PackageName { get; private set; }
		public string ClassName { get; private set; }

		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public override string ToString()
		{
			return "ComponentInfo{" + PackageName + "/" + ClassName + "}";
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		private Bundle extras;
		private readonly List<string> categories = new List<string>();
		internal Type componentType;

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public ActivityFlags Flags { get; set; }
		public string Type { get; private set; }

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(Context packageContext, Type type)
		{
			componentType = type;
		}

		public ComponentName Component { get { return componentType == null ? null : new ComponentName(Android.App.Application.PACKAGE_NAME, componentType.FullName); } }

		public Bundle Extras { get { return extras == null ? null : new Bundle(extras); } }

		private Intent putExtra(string name, object value)
		{
			if (extras == null)
				extras = new Bundle();
			extras.put(name, value);
			return this;
		}

		public Intent PutExtra(string name, string value) { return putExtra(name, value); }
		public Intent PutExtra(string name, int value) { return putExtra(name, value); }
		public Intent PutExtra(string name, long value) { return putExtra(name, value); }
		public Intent PutExtra(string name, bool value) { return putExtra(name, value); }
		public Intent PutExtra(string name, Bundle value) { return putExtra(name, value); }

		public string GetStringExtra(string name) { return extras == null ? null : extras.get<string>(name, null); }
		public int GetIntExtra(string name, int defaultValue) { return extras == null ? defaultValue : extras.get(name, defaultValue); }
		public long GetLongExtra(string name, long defaultValue) { return extras == null ? defaultValue : extras.get(name, defaultValue); }
		public bool GetBooleanExtra(string name, bool defaultValue) { return extras == null ? defaultValue : extras.get(name, defaultValue); }
		public Bundle GetBundleExtra(string name) { return extras == null ? null : extras.get<Bundle>(name, null); }
		public bool HasExtra(string name) { return extras != null && extras.ContainsKey(name); }

		public void RemoveExtra(string name)
		{
			if (extras != null)
				extras.Remove(name);
		}

		public Intent AddCategory(string category)
		{
			categories.Add(category);
			return this;
		}

		public Intent SetType(string type)
		{
			// Setting the type leaves Data untouched in this stub, unlike Android, whose SetType
			// also clears any data set before.
			Type = type;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		private readonly List<string> actions = new List<string>();

		public int Priority { get; set; }

		public IntentFilter(string action)
		{
			actions.Add(action);
		}

		public void AddAction(string action)
		{
			actions.Add(action);
		}

		public bool HasAction(string action)
		{
			return actions.Contains(action);
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled;
		public bool Exported;
		public string Label;
		public string Name;
	}

	public interface IServiceConnection : IJavaObject
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public interface IDialogInterface : IJavaObject
	{
		void Dismiss();
	}

	public interface IDialogInterfaceOnClickListener : IJavaObject, Java.Interop.IJavaPeerable
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public int Which { get; private set; }

		public DialogClickEventArgs(int which)
		{
			Which = which;
		}
	}

	public interface ISharedPreferences : IJavaObject
	{
		string GetString(string key, string defValue);
		int GetInt(string key, int defValue);
		float GetFloat(string key, float defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
	}

	/* one preference file in Android's XML form: <map><string name="k">v</string><int name="k" value="1" />...</map> */
	internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
	{
		private readonly string path;
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public SharedPreferencesFile(string path)
		{
			this.path = path;
			if (!System.IO.File.Exists(path))
				return;
			foreach (XElement e in XDocument.Load(path).Root.Elements())
			{
				string name = (string)e.Attribute("name");
				string v = (string)e.Attribute("value");
				switch (e.Name.LocalName)
				{
					case "string": values[name] = e.Value; break;
					case "int": values[name] = int.Parse(v, CultureInfo.InvariantCulture); break;
					case "float": values[name] = float.Parse(v, CultureInfo.InvariantCulture); break;
					case "long": values[name] = long.Parse(v, CultureInfo.InvariantCulture); break;
					case "boolean": values[name] = v == "true"; break;
				}
			}
		}

		private T get<T>(string key, T defValue)
		{
			lock (values)
			{
				object value;
				return values.TryGetValue(key, out value) ? (T)value : defValue;
			}
		}

		public string GetString(string key, string defValue) { return get(key, defValue); }
		public int GetInt(string key, int defValue) { return get(key, defValue); }
		public float GetFloat(string key, float defValue) { return get(key, defValue); }

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		private bool commit(Dictionary<string, object> changes)
		{
			lock (values)
			{
				foreach (KeyValuePair<string, object> change in changes)
				{
					if (change.Value == null)
						values.Remove(change.Key);
					else
						values[change.Key] = change.Value;
				}
				XElement map = new XElement("map");
				foreach (KeyValuePair<string, object> pair in values)
				{
					if (pair.Value is string)
						map.Add(new XElement("string", new XAttribute("name", pair.Key), (string)pair.Value));
					else
					{
						string kind = pair.Value is int ? "int" : pair.Value is float ? "float" : pair.Value is long ? "long" : "boolean";
						string text = pair.Value is bool ? ((bool)pair.Value ? "true" : "false") : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
						map.Add(new XElement(kind, new XAttribute("name", pair.Key), new XAttribute("value", text)));
					}
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(path);
				// Commit always reports true here, and a failed save throws out of it instead; on
				// Android, Commit returns false when the write fails.
				return true;
			}
		}

		private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			private readonly SharedPreferencesFile file;
			/* a null value removes the key */
			private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

			public Editor(SharedPreferencesFile file)
			{
				this.file = file;
			}

			private ISharedPreferencesEditor put(string key, object value)
			{
				changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) { return put(key, value); }
			public ISharedPreferencesEditor PutInt(string key, int value) { return put(key, value); }
			public ISharedPreferencesEditor PutFloat(string key, float value) { return put(key, value); }
			public ISharedPreferencesEditor Remove(string key) { return put(key, null); }
			public bool Commit() { return file.commit(changes); }
		}
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal ContentResolver()
		{
		}

		/* file: URIs open the file; no content provider exists on the stand-in device */
		public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
		{
			if (uri.Scheme != "file")
				throw new Java.IO.FileNotFoundException("No content provider: " + uri);
			FileMode fileMode = mode.Contains("a") ? FileMode.Append : mode.Contains("t") || mode == "w" ? FileMode.Create : mode.Contains("w") ? FileMode.OpenOrCreate : FileMode.Open;
			FileAccess access = mode == "r" ? FileAccess.Read : mode.Contains("r") ? FileAccess.ReadWrite : FileAccess.Write;
			return new ParcelFileDescriptor(new FileStream(uri.Path, fileMode, access));
		}
	}
}

namespace Android.Content.Res
{
	public enum Access
	{
		Unknown = 0,
		Random = 1,
		Streaming = 2,
		Buffer = 3,
	}

	/* reads the app's Assets/ folder copied beside its assembly */
	public class AssetManager : Java.Lang.Object
	{
		internal AssetManager()
		{
		}

		public Stream Open(string fileName)
		{
			return Open(fileName, Access.Streaming);
		}

		public Stream Open(string fileName, Access accessMode)
		{
			// The access mode is ignored, and every asset opens as a plain read-only file stream
			// from the folder beside the assembly.
			string path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
			if (!System.IO.File.Exists(path))
				throw new Java.IO.FileNotFoundException(fileName);
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}
	}

	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; }
	}
}

namespace Android.Content.PM
{
	using System.Xml.Linq;

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3,
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName;
		public int VersionCode;
		public string VersionName;
	}

	public class PackageManager : Java.Lang.Object
	{
		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}

		public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

		/* the features the stand-in device declares */
		public static readonly HashSet<string> SYSTEM_FEATURES = new HashSet<string> { FeatureBluetoothLe };

		internal PackageManager()
		{
		}

		public bool HasSystemFeature(string name)
		{
			return SYSTEM_FEATURES.Contains(name);
		}

		/* only the app's own package is installed; its versions come from its manifest */
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			XElement manifest = Android.App.Application.MANIFEST;
			if (packageName != Android.App.Application.PACKAGE_NAME || manifest == null)
				throw new NameNotFoundException(packageName);
			XNamespace android = "http://schemas.android.com/apk/res/android";
			PackageInfo info = new PackageInfo();
			info.PackageName = packageName;
			info.VersionCode = int.Parse((string)manifest.Attribute(android + "versionCode") ?? "0", CultureInfo.InvariantCulture);
			info.VersionName = (string)manifest.Attribute(android + "versionName");
			return info;
		}

		/* the app's own package launches its MainLauncher activity */
		public Intent GetLaunchIntentForPackage(string packageName)
		{
			if (packageName != Android.App.Application.PACKAGE_NAME || Android.App.Application.MAIN_LAUNCHER == null)
				return null;
			Intent intent = new Intent(null, Android.App.Application.MAIN_LAUNCHER);
			// Android's launch intent also carries the launcher category and the new-task flag.
			// This stub sets only the main action, so flags are empty and no category is added.
			intent.Action = "android.intent.action.MAIN";
			return intent;
		}
	}
}

namespace Android.Content.Pm
{
	internal static class NamespaceMarker { }
}
