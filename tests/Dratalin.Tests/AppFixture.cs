/*
 * Boots MainActivity once in a fresh temporary device folder, records all console output as lines,
 * and lets tests reach the running app over HTTP and through WebView console messages. The
 * constructor must finish first: it prepares the folder and obb files, redirects the console,
 * starts the host and blocks until the engine page loads. The "app" collection shares this one
 * instance across test classes, and Dispose stops the host before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Webkit;
using and_eduplayer;
using HelperZone;
using Xunit;

namespace Dratalin.Tests
{
	/// <summary>
	/// Starts MainActivity once through the Android stand-in, as the host does, in a device folder of its own,
	/// and records what the app prints (WebView URLs, dialogs).
	/// </summary>
	public class AppFixture : IDisposable
	{
		public string DEVICE;
		public Activity MAIN;
		private readonly Recorder output = new Recorder();
		private readonly HttpClient http = new HttpClient();

		public AppFixture()
		{
			// A GUID without dashes makes the folder unique to this fixture, so runs never share
			// device files.
			DEVICE = Path.Combine(Path.GetTempPath(), "dratalin-test-" + Guid.NewGuid().ToString("N"));
			Application.setupDevice(DEVICE);
			DratalinHost.Program.pointPersonalFolderAt(DEVICE, Path.Combine(DEVICE, "files"));
			DratalinHost.Program.installObb(Path.Combine(AppContext.BaseDirectory, "obb"), HelperAndroid.getObbFileObject(Application.Context).AbsolutePath);
			// Redirected before the host starts, so its first prints are captured too.
			Console.SetOut(output);
			MAIN = Application.startHost(typeof(MainActivity), DEVICE);
			// Blocks until the WebView reports an asset URL, so no test talks to the app before
			// the engine page is up.
			waitFor(() => output.lines().Any(l => l.StartsWith("WebView: file:///android_asset/")), "the engine page");
			http.DefaultRequestHeaders.UserAgent.ParseAdd(HelperWebPattern.JALRATRA_SECURITY_USER_AGENT);
		}

		public List<string> printed() { return output.lines(); }

		public static void waitFor(Func<bool> done, string what)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			// Polls every 50 ms. The condition is checked before the deadline, so one that turns
			// true at the last moment still passes; after 60 seconds a TimeoutException names what
			// was awaited.
			while (!done()) {
				if (DateTime.Now > end)
					throw new TimeoutException("waiting for " + what);
				Thread.Sleep(50);
			}
		}

		/// <summary>GET of a local server route under the engine's random root, with the WebView's user agent.</summary>
		public (int status, string body) get(string route, Dictionary<string, string> headers = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "http://localhost:" + HelperHTTP.HTTP_SERVER_PORT + "/" + HelperWebPattern.PATTERN_COMBINED_ENGINE_SECURITY + "/" + route);
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					request.Headers.Add(h.Key, h.Value);
			HttpResponseMessage response = http.Send(request);
			return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
		}

		/// <summary>Hands a console line to the page's WebView and returns the javascript: reply that starts with replyStart.</summary>
		public string console(string line, string replyStart)
		{
			// Lines already printed are skipped, so an older reply with the same start cannot
			// match.
			int before = output.lines().Count;
			Looper.MainLooper.runAndWait(() => WebView.currentWebView().postConsoleMessage(line));
			string reply = null;
			waitFor(() => (reply = output.lines().Skip(before).FirstOrDefault(l => l.StartsWith("WebView: javascript:" + replyStart))) != null, "the reply to " + line);
			// Strips the prefix: the line "WebView: javascript:Foo(1)" with replyStart "Foo"
			// yields "Foo(1)".
			return reply.Substring("WebView: javascript:".Length);
		}

		public void Dispose()
		{
			Application.quitHost();
			// Only IOException is swallowed here; other failures still propagate.
			try { Directory.Delete(DEVICE, true); } catch (IOException) { }
		}

		/// <summary>
		/// TextWriter routes its other Write overloads through Write(char), so overriding this one
		/// method captures everything printed.
		/// </summary>
		private class Recorder : TextWriter
		{
			private readonly List<string> all = new List<string>();
			private readonly StringBuilder current = new StringBuilder();
			public override Encoding Encoding { get { return Encoding.UTF8; } }

			public override void Write(char value)
			{
				lock (all) {
					if (value == '\n') {
						// A line is stored only when its '\n' arrives. A trailing '\r' is trimmed
						// so "\r\n" endings give the same lines, and an unfinished line stays out
						// of lines().
						all.Add(current.ToString().TrimEnd('\r'));
						current.Clear();
					} else
						current.Append(value);
				}
			}

			/// <summary>
			/// Returns a copy taken under the lock, so callers can enumerate while host threads
			/// keep writing.
			/// </summary>
			public List<string> lines() { lock (all) { return new List<string>(all); } }
		}
	}

	[CollectionDefinition("app")]
	public class AppCollection : ICollectionFixture<AppFixture> { }
}
