using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.OS;
using Android.Webkit;
using and_eduplayer;
using HelperZone;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using StoreServer;
using Xunit;

namespace Dratalin.Tests
{
	/// <summary>
	/// Calls of the local server as the page makes them, the page's console lines, the store server replacement
	/// of a test class, and the data a test puts in first.
	/// </summary>
	static class LocalServer
	{
		public static readonly HttpClient HTTP = new HttpClient();

		static LocalServer() { HTTP.DefaultRequestHeaders.UserAgent.ParseAdd(HelperWebPattern.JALRATRA_SECURITY_USER_AGENT); }

		public static string sha1(string text) { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLower(); }

		/// <summary>The page's key exchange (edu_private_html_engine) and the three headers of an action route.</summary>
		public static Dictionary<string, string> engineHeaders(AppFixture app)
		{
			string pageKey = Guid.NewGuid().ToString("N");
			string reply = app.console("edu_private_html_engine||" + pageKey, "setprivateapp('");
			return headers(pageKey, reply.Split('\'')[1]);
		}

		/// <summary>The player page's exchange: the statements of its edu_private_html_player command, which only a PlayerActivity runs.</summary>
		public static Dictionary<string, string> playerHeaders()
		{
			string pageKey = Guid.NewGuid().ToString("N");
			HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_HTML = pageKey;
			HelperAndroid.HTTPSecuritySystem.genPrivateKeyBsePlayer();
			return headers(pageKey, HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_APPS);
		}

		static Dictionary<string, string> headers(string pageKey, string appKey)
		{
			string data = Guid.NewGuid().ToString();
			string key = sha1(data + appKey);
			return new Dictionary<string, string> { { "x-edu-sec-data", data }, { "x-edu-sec-key", key }, { "x-edu-sec-recheck", sha1(key + pageKey) } };
		}

		public static HttpResponseMessage send(string route, Dictionary<string, string> headers = null, HttpContent post = null, string range = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, "http://localhost:" + HelperHTTP.HTTP_SERVER_PORT + "/" + HelperWebPattern.PATTERN_COMBINED_ENGINE_SECURITY + "/" + route);
			request.Content = post;
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					request.Headers.Add(h.Key, h.Value);
			if (range != null)
				request.Headers.TryAddWithoutValidation("Range", range);
			return HTTP.Send(request);
		}

		public static string text(string route, Dictionary<string, string> headers = null, Dictionary<string, string> form = null)
		{
			HttpResponseMessage response = send(route, headers, form == null ? null : new FormUrlEncodedContent(form));
			Assert.Equal(200, (int)response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		/* a console line of the page on screen, with no reply awaited */
		public static void say(string line)
		{
			Looper.MainLooper.runAndWait(() => WebView.currentWebView().postConsoleMessage(line));
			Looper.MainLooper.runAndWait(() => { });
		}

		/* the activity on top, read on the UI loop */
		public static Activity onScreen()
		{
			Activity top = null;
			Looper.MainLooper.runAndWait(() => top = Application.topActivity());
			return top;
		}

		/* form fields given as name, value, name, value, ... */
		public static Dictionary<string, string> form(params string[] pairs)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
				fields[pairs[i]] = pairs[i + 1];
			return fields;
		}

		/* GET of an online route (pages/ajax/online/...) with the engine page's key headers */
		public static JObject page(this AppFixture app, string route)
		{
			var (status, body) = app.get("pages/ajax/online/" + route, engineHeaders(app));
			Assert.True(200 == status, route + " answered " + status + " " + body);
			return JObject.Parse(body);
		}

		public static JObject post(this AppFixture app, string route, params string[] fields)
		{
			return JObject.Parse(postText(app, route, fields));
		}

		/* POST of an online route with the key headers, fields as name, value, ...; its text */
		public static string postText(this AppFixture app, string route, params string[] fields)
		{
			HttpResponseMessage response = send("pages/ajax/online/" + route, engineHeaders(app), new FormUrlEncodedContent(form(fields)));
			string body = response.Content.ReadAsStringAsync().Result;
			Assert.True(200 == (int)response.StatusCode, route + " answered " + (int)response.StatusCode + " " + body);
			return body;
		}

		/// <summary>
		/// The test class's own store server replacement (state in the device folder under folder), started on a free port
		/// at the first call, and the app pointed at it with edu_set_ip_server; the store's state folder.
		/// </summary>
		public static string useStore(AppFixture app, ref Store store, string folder)
		{
			string state = Path.Combine(app.DEVICE, folder);
			lock (typeof(LocalServer)) {
				if (store == null)
					store = Store.start(0, Path.Combine(AppContext.BaseDirectory, "store-data"), state);
			}
			say("edu_set_ip_server||127.0.0.1:" + store.port);
			return state;
		}

		public static MainActivity main(AppFixture app) { return (MainActivity)app.MAIN; }

		/// <summary>
		/// A store package as the downloader leaves it (ExternalFilesDir/edumarket_content/id/id.educontent, zip with the
		/// package password, entries id/...) and its row through the DB method the downloader calls.
		/// </summary>
		public static void installPackage(AppFixture app, string id, string title, Dictionary<string, byte[]> files)
		{
			JObject manifest = new JObject { ["packageid"] = id, ["author"] = "ACME", ["description"] = "about " + title, ["title"] = title, ["screenshot"] = "data/" + id + "/cover.png", ["version"] = 3, ["totalpage"] = 4 };
			Java.IO.File package = HelperAndroid.getPackageFromStore(id);
			HelperAndroid.getPackageDirFromStore(id).Mkdirs();
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(package.AbsolutePath))) {
				zip.Password = HelperAndroid.getPasswordForStoreContent(id);
				files[id + HelperContent.CONTENT_MANIFEST_POSTFIX_PATTERN] = Encoding.UTF8.GetBytes(manifest.ToString());
				foreach (KeyValuePair<string, byte[]> file in files) {
					zip.PutNextEntry(new ZipEntry(id + "/" + file.Key));
					zip.Write(file.Value, 0, file.Value.Length);
				}
			}
			main(app).getBossDB().processLogicEntryContentFromMarket(manifest.ToString(), "ACME Press", "3", 30);
		}

		/// <summary>The player tells the main screen which book and page it shows (bus messages), as the notes and storage routes need.</summary>
		public static void openInPlayer(string id, int pageIndex = 0)
		{
			HelperAndroid.sendMessageBus(null, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_OPENED_CONTENT_ID, id, "true" });
			HelperAndroid.sendMessageBus(null, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_PAGE_INDEX_OPENED_CONTENT, pageIndex.ToString() });
		}
	}
}
