// Stand-in for the Android host (Mono.Android): Android.App - the application and its host entry
// points, activities (a back stack driven on the UI loop), services, dialogs, notifications, alarms,
// the manifest attributes; also Android.Manifest, AndroidX.Core and Xamarin.Essentials.Platform.
//
// Entry points for the host program and tests (static members of Android.App.Application unless named):
//   string setupDevice(string deviceDir)     lays out the device folder (null: env DRATALIN_DEVICE_DIR, else
//                                             "device" in the working dir) and returns its absolute path.
//                                             FilesDir is <device>/files: the host points the XDG documents folder there so that
//                                             Environment.SpecialFolder.Personal gives it, as on Xamarin.Android.
//   void runHost(Type mainLauncher, string deviceDir)
//                                             runs the UI loop on the calling thread: starts mainLauncher
//                                             (OnCreate(null) -> OnStart -> OnResume) and returns when
//                                             Process.KillProcess(Process.MyPid()) or quitHost() ends the loop, or
//                                             an exception escapes a UI action (then in Looper.CRASH).
//                                             Worker threads of the app may still run: the host exits after it.
//   Activity startHost(Type mainLauncher, string deviceDir)
//                                             for tests: the same loop on a background thread; returns the
//                                             launched activity once its OnResume has run.
//   void quitHost()                           ends the UI loop (KILLED becomes true).
//   Looper.MainLooper.runAndWait(Action)      runs code on the UI thread and waits for it; Handler.Post and
//                                             Activity.RunOnUiThread queue to the same loop.
//   Activity topActivity()                    the activity on screen;   } read these on the UI thread,
//   WebView.currentWebView()                  the WebView on screen;    } i.e. inside runAndWait
//   webView.postConsoleMessage(string line)   hands a console line of the page to its WebChromeClient.
//   AlertDialog.performClick(DialogButtonType) presses a dialog button.
//   PACKAGE_NAME (from AndroidManifest.xml when it is copied beside the host, at its root or in Properties/;
//   versionCode for GetPackageInfo comes from there too), RESOURCE_TYPE (the app's Resource class; found by
//   name in the activity's assembly when left null), MAIN_LAUNCHER, DEVICE_DIR, KILLED.
// Printed on standard output: "WebView: <url>", "Dialog: <title>: <message>", "Notification: <title>: <text>",
// "Document: <path>"; Android.Util.Log lines go to <device>/logcat.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
	public class Application : Context
	{
		/* the app's AndroidManifest.xml when it is copied beside the host (root or Properties/) */
		internal static readonly XElement MANIFEST = readManifest();
		public static string PACKAGE_NAME = MANIFEST == null ? "co.dratalin.eduplayer" : (string)MANIFEST.Attribute("package");
		public static string DEVICE_DIR;
		public static Type RESOURCE_TYPE;
		public static Type MAIN_LAUNCHER;
		public static bool KILLED;

		private static readonly Application APP = new Application();

		protected Application()
		{
		}

		public static Context Context { get { return APP; } }

		private static XElement readManifest()
		{
			foreach (string name in new[] { "AndroidManifest.xml", Path.Combine("Properties", "AndroidManifest.xml") })
			{
				string path = Path.Combine(AppContext.BaseDirectory, name);
				if (System.IO.File.Exists(path))
					return XDocument.Load(path).Root;
			}
			return null;
		}

		public static string deviceDir()
		{
			return DEVICE_DIR ?? setupDevice(null);
		}

		public static string setupDevice(string deviceDir)
		{
			string dir = deviceDir ?? System.Environment.GetEnvironmentVariable("DRATALIN_DEVICE_DIR");
			if (string.IsNullOrEmpty(dir))
				dir = "device";
			DEVICE_DIR = Path.GetFullPath(dir);
			Directory.CreateDirectory(Path.Combine(DEVICE_DIR, "files"));
			Directory.CreateDirectory(Path.Combine(DEVICE_DIR, "cache"));
			Directory.CreateDirectory(Path.Combine(DEVICE_DIR, "shared_prefs"));
			Directory.CreateDirectory(Path.Combine(DEVICE_DIR, "obb", PACKAGE_NAME));
			Directory.CreateDirectory(Path.Combine(DEVICE_DIR, "external", "Android", "data", PACKAGE_NAME, "files"));
			return DEVICE_DIR;
		}

		private static Intent prepare(Type mainLauncher, string deviceDir)
		{
			if (Looper.MainLooper.isRunning())
				throw new InvalidOperationException("The host is already running");
			setupDevice(deviceDir);
			MAIN_LAUNCHER = mainLauncher;
			KILLED = false;
			Activity.STACK.Clear();
			Service.resetServices();
			Context.resetState();
			Intent intent = new Intent(APP, mainLauncher);
			intent.Action = "android.intent.action.MAIN";
			return intent;
		}

		public static void runHost(Type mainLauncher, string deviceDir)
		{
			Intent intent = prepare(mainLauncher, deviceDir);
			Looper.MainLooper.post(() => Activity.launch(intent));
			Looper.Loop();
		}

		public static Activity startHost(Type mainLauncher, string deviceDir)
		{
			Intent intent = prepare(mainLauncher, deviceDir);
			Thread main = new Thread(Looper.Loop);
			main.IsBackground = true;
			main.Name = "main";
			main.Start();
			while (!Looper.MainLooper.isRunning())
				Thread.Sleep(1);
			Activity launched = null;
			Looper.MainLooper.runAndWait(() => {
				Activity.launch(intent);
				launched = Activity.topActivity();
			});
			return launched;
		}

		public static void quitHost()
		{
			KILLED = true;
			Looper.MainLooper.Quit();
		}

		public static Activity topActivity()
		{
			return Activity.topActivity();
		}
	}

	public class Activity : Context
	{
		/* the back stack, last = on screen; changed on the UI loop only */
		internal static readonly List<Activity> STACK = new List<Activity>();

		private bool started, resumed;
		private Android.Views.View contentView;

		public Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		public Android.Views.IWindowManager WindowManager { get { return Android.Views.WindowManagerImpl.INSTANCE; } }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		public void SetContentView(int layoutResID)
		{
			contentView = Android.Views.LayoutInflaterStandIn.inflate(this, layoutResID);
		}

		/* the root view of the content (for the host and tests) */
		public Android.Views.View contentRoot() { return contentView; }

		public T FindViewById<T>(int id) where T : Android.Views.View
		{
			return contentView == null ? null : contentView.findViewTraversal(id) as T;
		}

		public void RunOnUiThread(Action action)
		{
			Looper.MainLooper.runOrPost(action);
		}

		/* a component intent starts that activity; ACTION_CREATE_DOCUMENT answers as if the user kept the
		   suggested title in the device's Documents folder; any other action has no handler: Canceled */
		public void StartActivityForResult(Intent intent, int requestCode)
		{
			if (intent.componentType != null)
			{
				StartActivity(intent);
				return;
			}
			Intent data = null;
			if (intent.Action == Intent.ActionCreateDocument)
			{
				string folder = Path.Combine(Application.deviceDir(), "external", "Documents");
				Directory.CreateDirectory(folder);
				string path = Path.Combine(folder, intent.GetStringExtra(Intent.ExtraTitle) ?? "untitled");
				System.Console.WriteLine("Document: " + path);
				data = new Intent();
				data.Data = Android.Net.Uri.Parse(new System.Uri(path).AbsoluteUri);
			}
			Looper.MainLooper.post(() => OnActivityResult(requestCode, data == null ? Result.Canceled : Result.Ok, data));
		}

		public void Finish()
		{
			IsFinishing = true;
			Looper.MainLooper.post(() => finishNow(this));
		}

		internal void permissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		internal static Activity topActivity()
		{
			return STACK.Count == 0 ? null : STACK[STACK.Count - 1];
		}

		private static void pause(Activity a)
		{
			if (a.resumed)
			{
				a.resumed = false;
				a.OnPause();
			}
		}

		private static void stop(Activity a)
		{
			if (a.started)
			{
				a.started = false;
				a.OnStop();
			}
		}

		private static void bringUp(Activity a)
		{
			if (!a.started)
			{
				a.started = true;
				a.OnRestart();
				a.OnStart();
			}
			a.resumed = true;
			a.OnResume();
		}

		private static LaunchMode launchModeOf(Type type)
		{
			ActivityAttribute attr = type.GetCustomAttribute<ActivityAttribute>();
			return attr == null ? LaunchMode.Multiple : attr.LaunchMode;
		}

		/* StartActivity on the UI loop: pause the one on screen, bring back an existing instance
		   (ReorderToFront, ClearTop, or SingleTop when it is on top) with OnNewIntent, else create one */
		internal static void launch(Intent intent)
		{
			Type type = intent.componentType;
			Activity top = topActivity();
			Activity existing = STACK.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
			bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || launchModeOf(type) == LaunchMode.SingleTop;
			bool reuse = existing != null && ((intent.Flags & (ActivityFlags.ReorderToFront | ActivityFlags.ClearTop)) != 0 || (singleTop && existing == top));
			if (top != null)
				pause(top);
			List<Activity> cleared = new List<Activity>();
			if (reuse)
			{
				if ((intent.Flags & ActivityFlags.ClearTop) != 0)
				{
					cleared = STACK.Skip(STACK.IndexOf(existing) + 1).ToList();
					STACK.RemoveAll(a => cleared.Contains(a));
				}
				STACK.Remove(existing);
				STACK.Add(existing);
				existing.OnNewIntent(intent);
				bringUp(existing);
			}
			else
			{
				Activity created = (Activity)Activator.CreateInstance(type);
				created.Intent = intent;
				STACK.Add(created);
				created.OnCreate(null);
				created.started = true;
				created.OnStart();
				created.resumed = true;
				created.OnResume();
			}
			if (top != null && top != topActivity())
				stop(top);
			cleared.Reverse();
			foreach (Activity a in cleared)
				destroy(a);
		}

		private static void destroy(Activity a)
		{
			pause(a);
			stop(a);
			STACK.Remove(a);
			a.IsFinishing = true;
			a.OnDestroy();
		}

		private static void finishNow(Activity a)
		{
			if (!STACK.Contains(a))
				return;
			bool wasTop = topActivity() == a;
			pause(a);
			STACK.Remove(a);
			if (wasTop && topActivity() != null)
				bringUp(topActivity());
			stop(a);
			a.OnDestroy();
		}
	}

	/* services run on the UI loop; a binding is recorded at once (so UnbindService of an unknown
	   connection throws to its caller, as on Android) and served on the loop */
	public abstract class Service : Context
	{
		private static readonly Dictionary<Type, Service> RUNNING = new Dictionary<Type, Service>();
		private static readonly List<Tuple<IServiceConnection, Intent>> BINDINGS = new List<Tuple<IServiceConnection, Intent>>();

		private bool startedByCommand;
		private IBinder binder;
		private int lastStartId;

		public virtual void OnCreate() { }
		public abstract IBinder OnBind(Intent intent);
		public virtual bool OnUnbind(Intent intent) { return false; }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
		public virtual void OnDestroy() { }

		public void StopSelf()
		{
			Type type = GetType();
			Looper.MainLooper.post(() => stop(type));
		}

		internal static void resetServices()
		{
			RUNNING.Clear();
			lock (BINDINGS)
				BINDINGS.Clear();
		}

		private static bool isBound(Type type)
		{
			lock (BINDINGS)
				return BINDINGS.Any(b => b.Item2.componentType == type);
		}

		private static Service obtain(Type type)
		{
			Service service;
			if (!RUNNING.TryGetValue(type, out service))
			{
				service = (Service)Activator.CreateInstance(type);
				RUNNING[type] = service;
				service.OnCreate();
			}
			return service;
		}

		/* on the UI loop */
		internal static void start(Intent intent)
		{
			Service service = obtain(intent.componentType);
			service.startedByCommand = true;
			service.OnStartCommand(intent, 0, ++service.lastStartId);
		}

		/* on the caller's thread */
		internal static void bind(Intent intent, IServiceConnection conn)
		{
			Tuple<IServiceConnection, Intent> binding = Tuple.Create(conn, intent);
			lock (BINDINGS)
				BINDINGS.Add(binding);
			Looper.MainLooper.post(() => {
				Service service = obtain(intent.componentType);
				if (service.binder == null)
					service.binder = service.OnBind(intent);
				bool current;
				lock (BINDINGS)
					current = BINDINGS.Contains(binding);
				if (current)
					conn.OnServiceConnected(intent.Component, service.binder);
			});
		}

		/* on the caller's thread */
		internal static void unbind(IServiceConnection conn)
		{
			Tuple<IServiceConnection, Intent> binding;
			lock (BINDINGS)
			{
				binding = BINDINGS.FirstOrDefault(b => b.Item1 == conn);
				if (binding == null)
					throw new Java.Lang.Exception("Service not registered: " + conn);
				BINDINGS.Remove(binding);
			}
			Type type = binding.Item2.componentType;
			Looper.MainLooper.post(() => {
				Service service;
				if (isBound(type) || !RUNNING.TryGetValue(type, out service))
					return;
				service.OnUnbind(binding.Item2);
				service.binder = null;
				if (!service.startedByCommand)
					destroy(service);
			});
		}

		/* on the UI loop */
		internal static void stop(Type type)
		{
			Service service;
			if (type == null || !RUNNING.TryGetValue(type, out service))
				return;
			service.startedByCommand = false;
			if (!isBound(type))
				destroy(service);
		}

		private static void destroy(Service service)
		{
			RUNNING.Remove(service.GetType());
			service.OnDestroy();
		}
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1,
	}

	public enum StartCommandResult
	{
		StickyCompatibility = 0,
		Sticky = 1,
		NotSticky = 2,
		RedeliverIntent = 3,
	}

	[Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label;
		public string Icon;
		public string RoundIcon;
		public string Banner;
		public bool MainLauncher;
		public string Theme;
		public bool HardwareAccelerated;
		public bool Exported;
		public ConfigChanges ConfigurationChanges;
		public LaunchMode LaunchMode;
		public Android.Views.SoftInput WindowSoftInputMode;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name;
		public string Label;
		public bool IsolatedProcess;
		public bool Exported;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public string[] Actions { get; private set; }

		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}
	}

	/* --- dialogs: shown means printed on standard output --- */

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		protected string title;
		protected string message;

		public bool IsShowing { get; private set; }

		public Dialog(Context context)
		{
		}

		public void SetCancelable(bool flag) { }
		public void SetCanceledOnTouchOutside(bool cancel) { }

		public void Show()
		{
			IsShowing = true;
			System.Console.WriteLine("Dialog: " + (string.IsNullOrEmpty(title) ? "" : title + ": ") + message);
		}

		public void Hide() { IsShowing = false; }
		public void Dismiss() { IsShowing = false; }
	}

	public class AlertDialog : Dialog
	{
		/* the buttons' texts and handlers; DialogButtonType values are the keys */
		private readonly Dictionary<int, EventHandler<DialogClickEventArgs>> handlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();

		public AlertDialog(Context context) : base(context)
		{
		}

		public void SetMessage(string message) { this.message = message; }

		public class Builder : Java.Lang.Object
		{
			private readonly AlertDialog dialog;

			public Builder(Context context)
			{
				dialog = new AlertDialog(context);
			}

			public Builder SetTitle(string title) { dialog.title = title; return this; }
			public Builder SetMessage(string message) { dialog.message = message; return this; }
			public Builder SetIcon(int iconId) { return this; }
			public Builder SetCancelable(bool cancelable) { return this; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.handlers[(int)DialogButtonType.Positive] = handler;
				return this;
			}

			public AlertDialog Create() { return dialog; }
		}

		/* presses a button as the user would: the handler runs on the UI loop, then the dialog closes */
		public void performClick(DialogButtonType which)
		{
			EventHandler<DialogClickEventArgs> handler;
			if (!handlers.TryGetValue((int)which, out handler))
				return;
			Looper.MainLooper.runOrPost(() => {
				handler(this, new DialogClickEventArgs((int)which));
				Dismiss();
			});
		}
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3,
	}

	public enum ProgressDialogStyle
	{
		Spinner = 0,
		Horizontal = 1,
	}

	public class ProgressDialog : AlertDialog
	{
		public bool Indeterminate { get; set; }

		public ProgressDialog(Context context) : base(context)
		{
		}

		public void SetProgressStyle(ProgressDialogStyle style) { }

		public void SetButton(string text, IDialogInterfaceOnClickListener listener) { }
	}

	/* --- notifications: posting one prints it --- */

	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public string Id { get; private set; }
		public string Name { get; private set; }
		public NotificationImportance Importance { get; private set; }

		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}
	}

	public class Notification : Java.Lang.Object
	{
		internal string title;
		internal string text;
		internal PendingIntent contentIntent;

		public class Builder : Java.Lang.Object
		{
			private readonly Notification notification = new Notification();

			public Builder(Context context, string channelId)
			{
			}

			public Builder SetAutoCancel(bool autoCancel) { return this; }
			public Builder SetContentIntent(PendingIntent intent) { notification.contentIntent = intent; return this; }
			public Builder SetContentTitle(string title) { notification.title = title; return this; }
			public Builder SetContentText(string text) { notification.text = text; return this; }
			public Builder SetSmallIcon(int icon) { return this; }
			public Notification Build() { return notification; }
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

		internal NotificationManager()
		{
		}

		public static NotificationManager FromContext(Context context)
		{
			return (NotificationManager)context.GetSystemService(Context.NotificationService);
		}

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (channels)
				channels[channel.Id] = channel;
		}

		public void Notify(int id, Notification notification)
		{
			System.Console.WriteLine("Notification: " + notification.title + ": " + notification.text);
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 134217728,
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		private readonly Context context;
		private readonly Intent intent;

		private PendingIntent(Context context, Intent intent)
		{
			this.context = context;
			this.intent = intent;
		}

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(context, intent);
		}

		public void Send()
		{
			context.StartActivity(intent);
		}
	}

	public enum AlarmType
	{
		RtcWakeup = 0,
		Rtc = 1,
	}

	public class AlarmManager : Java.Lang.Object
	{
		internal AlarmManager()
		{
		}

		/* fires the operation at the wall-clock time given in milliseconds */
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			long delay = Math.Max(0, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis());
			Timer timer = null;
			timer = new Timer(o => {
				timer.Dispose();
				operation.Send();
			}, null, delay, Timeout.Infinite);
		}
	}
}

namespace Android.App.Blob
{
	internal static class NamespaceMarker { }
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
		}
	}
}

namespace AndroidX.Core.Content
{
	/* every permission is granted on the stand-in device */
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Android.Content.Context context, string permission)
		{
			return Permission.Granted;
		}
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
		{
			return false;
		}

		/* answers on the UI loop that every permission asked for is granted */
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
		{
			Permission[] results = permissions.Select(p => Permission.Granted).ToArray();
			Looper.MainLooper.post(() => activity.permissionsResult(requestCode, permissions, results));
		}
	}
}

namespace Xamarin.Essentials
{
	public static class Platform
	{
		public static Android.App.Activity CurrentActivity { get; private set; }

		public static void Init(Android.App.Activity activity, Bundle bundle)
		{
			CurrentActivity = activity;
		}
	}
}
