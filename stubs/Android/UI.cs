// Stand-in for the Android host (Mono.Android): Android.Views, Android.Widget, Android.Webkit - views
// built from the app's Resources/layout/<name>.xml copied beside its assembly, and a WebView that
// prints each URL it loads ("WebView: <url>") and takes page console lines from the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3,
	}

	[Flags]
	public enum SoftInput
	{
		StateHidden = 2,
		AdjustResize = 16,
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManagerImpl INSTANCE = new WindowManagerImpl();

		public Display DefaultDisplay { get; } = new Display();
	}

	/* the stand-in screen stays in its natural orientation */
	public class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation { get { return SurfaceOrientation.Rotation0; } }
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		internal ViewGroup parent;

		public Context Context { get; private set; }
		public int Id { get; set; } = NoId;
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool LongClickable { get; set; }

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;

		public View(Context context)
		{
			Context = context;
		}

		public bool PerformClick()
		{
			if (Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		/* moves the view to the end of its parent's children (drawn on top) */
		public void BringToFront()
		{
			if (parent == null)
				return;
			parent.children.Remove(this);
			parent.children.Add(this);
		}

		internal virtual View findViewTraversal(int id)
		{
			return Id == id ? this : null;
		}

		public class LongClickEventArgs : EventArgs
		{
			public bool Handled { get; set; }

			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}
		}

		public interface IOnLongClickListener : IJavaObject
		{
			bool OnLongClick(View v);
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public void AddView(View child)
		{
			// There is no check that the child already has a parent: it is re-parented and, if it
			// was in another group, also stays in that group's children, whereas Android throws
			// IllegalStateException.
			child.parent = this;
			children.Add(child);
		}

		internal override View findViewTraversal(int id)
		{
			if (Id == id)
				return this;
			foreach (View child in children)
			{
				View found = child.findViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		internal IEnumerable<View> descendants()
		{
			foreach (View child in children)
			{
				yield return child;
				if (child is ViewGroup)
				{
					foreach (View inner in ((ViewGroup)child).descendants())
						yield return inner;
				}
			}
		}
	}

	/* SetContentView(int): the layout id is named through the app's Resource.Layout class, the file
	   Resources/layout/<name>.xml is read, and each element becomes the view class of its name, with
	   android:id="@+id/x" taken from Resource.Id.x */
	internal static class LayoutInflaterStandIn
	{
		private static readonly XNamespace ANDROID = "http://schemas.android.com/apk/res/android";

		private static Type resourceType(Context context)
		{
			if (Android.App.Application.RESOURCE_TYPE == null)
				Android.App.Application.RESOURCE_TYPE = context.GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
			return Android.App.Application.RESOURCE_TYPE;
		}

		private static FieldInfo[] fields(Type resource, string kind)
		{
			Type nested = resource == null ? null : resource.GetNestedType(kind);
			return nested == null ? new FieldInfo[0] : nested.GetFields(BindingFlags.Public | BindingFlags.Static);
		}

		internal static View inflate(Context context, int layoutResID)
		{
			Type resource = resourceType(context);
			FieldInfo layout = fields(resource, "Layout").FirstOrDefault(f => f.GetValue(null) is int && (int)f.GetValue(null) == layoutResID);
			if (layout == null)
				throw new InvalidOperationException("Resource ID #0x" + layoutResID.ToString("x") + " is not a layout");
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "layout");
			string path = new[] { layout.Name + ".xml", layout.Name.ToLowerInvariant() + ".xml", layout.Name + ".axml", layout.Name.ToLowerInvariant() + ".axml" }
				.Select(n => Path.Combine(folder, n)).FirstOrDefault(System.IO.File.Exists);
			if (path == null)
				throw new FileNotFoundException("No layout file for " + layout.Name + " in " + folder);
			return build(context, XDocument.Load(path).Root, fields(resource, "Id"));
		}

		private static View build(Context context, XElement element, FieldInfo[] ids)
		{
			string tag = element.Name.LocalName;
			tag = tag.Substring(tag.LastIndexOf('.') + 1);
			View view;
			switch (tag)
			{
				case "WebView": view = new Android.Webkit.WebView(context); break;
				case "LinearLayout": view = new Android.Widget.LinearLayout(context); break;
				case "RelativeLayout": view = new Android.Widget.RelativeLayout(context); break;
				case "FrameLayout": view = new Android.Widget.FrameLayout(context); break;
				case "ImageView": view = new Android.Widget.ImageView(context); break;
				case "ProgressBar": view = new Android.Widget.ProgressBar(context); break;
				case "Button": view = new Android.Widget.Button(context); break;
				case "EditText": view = new Android.Widget.EditText(context); break;
				case "TextView": view = new Android.Widget.TextView(context); break;
				// An unknown tag becomes a plain ViewGroup when it has child elements, else a
				// plain View, whereas Android's LayoutInflater throws an InflateException for a
				// class it cannot find.
				default: view = element.HasElements ? new ViewGroup(context) : new View(context); break;
			}
			string id = (string)element.Attribute(ANDROID + "id");
			if (id != null)
			{
				string name = id.Substring(id.IndexOf('/') + 1);
				FieldInfo field = ids.FirstOrDefault(f => f.Name == name);
				if (field != null)
					view.Id = (int)field.GetValue(null);
			}
			switch ((string)element.Attribute(ANDROID + "visibility"))
			{
				case "invisible": view.Visibility = ViewStates.Invisible; break;
				case "gone": view.Visibility = ViewStates.Gone; break;
			}
			string text = (string)element.Attribute(ANDROID + "text");
			// Text that refers to a resource, such as "@string/title", is left unset here, so the
			// view keeps its empty string, whereas Android resolves the reference.
			if (text != null && !text.StartsWith("@") && view is Android.Widget.TextView)
				((Android.Widget.TextView)view).Text = text;
			foreach (XElement child in element.Elements())
			{
				if (view is ViewGroup)
					((ViewGroup)view).AddView(build(context, child, ids));
			}
			return view;
		}
	}
}

namespace Android.Views.InputMethods
{
	internal static class NamespaceMarker { }
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		public string Text { get; set; } = "";

		public TextView(Context context) : base(context)
		{
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	public class ImageView : View
	{
		/* the drawable resource id last set */
		public int imageResource;

		public ImageView(Context context) : base(context)
		{
		}

		public void SetImageResource(int resId)
		{
			imageResource = resId;
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}
}

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
	}
}

namespace Android.Graphics.Drawables
{
	internal static class NamespaceMarker { }
}

namespace Android.Webkit
{
	using Android.Views;

	public enum MixedContentHandling
	{
		AlwaysAllow = 0,
		NeverAllow = 1,
		CompatibilityMode = 2,
	}

	public class WebSettings : Java.Lang.Object
	{
		public const string DEFAULT_USER_AGENT = "Mozilla/5.0 (Linux; Android 10; Dratalin host) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Mobile Safari/537.36";

		public bool JavaScriptEnabled { get; set; }
		public bool AllowFileAccess { get; set; } = true;
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool AllowContentAccess { get; set; } = true;
		private string userAgent = DEFAULT_USER_AGENT;

		/* null or empty restores the default, as on Android */
		public string UserAgentString
		{
			get { return userAgent; }
			set
			{
				userAgent = string.IsNullOrEmpty(value) ? DEFAULT_USER_AGENT : value;
				// Printing the agent is extra in this stub; Android's setter only stores it.
				Console.WriteLine("WebView user agent: " + userAgent);
			}
		}
		public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;

		private bool supportZoom = true;

		public void SetSupportZoom(bool support)
		{
			supportZoom = support;
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnLoadResource(WebView view, string url) { }
		public virtual void OnScaleChanged(WebView view, float oldScale, float newScale) { }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) { return false; }
	}

	public class ConsoleMessage : Java.Lang.Object
	{
		public enum MessageLevel
		{
			Tip = 0,
			Log = 1,
			Warning = 2,
			Error = 3,
			Debug = 4,
		}

		private readonly string message;
		private readonly string sourceId;

		/// <summary>
		/// lineNumber and msgLevel are dropped, so this stub lacks the LineNumber() and
		/// MessageLevel() accessors that Android's ConsoleMessage offers.
		/// </summary>
		public ConsoleMessage(string message, string sourceId, int lineNumber, MessageLevel msgLevel)
		{
			this.message = message;
			this.sourceId = sourceId;
		}

		public string Message() { return message; }
		public string SourceId() { return sourceId; }
	}

	/* no page engine: LoadUrl prints the URL and runs the client's page callbacks on the UI loop */
	public class WebView : ViewGroup
	{
		private WebViewClient client;
		private WebChromeClient chromeClient;

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string OriginalUrl { get; private set; }

		public WebView(Context context) : base(context)
		{
		}

		public void SetWebViewClient(WebViewClient client)
		{
			this.client = client;
		}

		public void SetWebChromeClient(WebChromeClient client)
		{
			this.chromeClient = client;
		}

		public void LoadUrl(string url)
		{
			System.Console.WriteLine("WebView: " + url);
			// A javascript: URL is only printed: no script runs and Url keeps its old value,
			// whereas Android evaluates the script in the current page.
			if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
				return;
			Url = url;
			OriginalUrl = url;
			// Both callbacks run back to back in one queued action with a null favicon, and
			// OnLoadResource is never called, unlike Android, where the callbacks follow the real
			// load of the page.
			Looper.MainLooper.post(() => {
				if (client == null)
					return;
				client.OnPageStarted(this, url, null);
				client.OnPageFinished(this, url);
			});
		}

		/* the host hands a console line of the page: it reaches the WebChromeClient on the UI loop */
		public void postConsoleMessage(string line)
		{
			Looper.MainLooper.post(() => {
				if (chromeClient != null)
					chromeClient.OnConsoleMessage(new ConsoleMessage(line, Url, 0, ConsoleMessage.MessageLevel.Log));
			});
		}

		/* the WebView on screen: the visible one of the top activity, else its last one */
		public static WebView currentWebView()
		{
			Android.App.Activity top = Android.App.Application.topActivity();
			View root = top == null ? null : top.contentRoot();
			if (root == null)
				return null;
			List<WebView> all = (root is ViewGroup ? ((ViewGroup)root).descendants() : Enumerable.Empty<View>()).Prepend(root).OfType<WebView>().ToList();
			return all.LastOrDefault(w => w.Visibility == ViewStates.Visible) ?? all.LastOrDefault();
		}
	}
}
