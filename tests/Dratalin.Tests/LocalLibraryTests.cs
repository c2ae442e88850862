using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using and_eduplayer;
using HelperZone;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratalin.Tests
{
	/// <summary>Calls of the local server as the page makes them, and the data a test puts in first.</summary>
	static class LocalServer
	{
		static readonly HttpClient HTTP = new HttpClient();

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

	[Collection("app")]
	public class LocalLibraryTests
	{
		private readonly AppFixture app;

		public LocalLibraryTests(AppFixture app) { this.app = app; }

		[Fact]
		public void keyExchangeOpensTheActionRoutesOnlyWithItsHeaders()
		{
			Dictionary<string, string> keys = LocalServer.engineHeaders(app);
			Assert.Equal(200, (int)LocalServer.send("pages/ajax/local/account.php", keys).StatusCode);

			keys["x-edu-sec-recheck"] = LocalServer.sha1("other");
			Assert.Equal(500, (int)LocalServer.send("pages/ajax/local/account.php", keys).StatusCode);
			Assert.Equal(500, (int)LocalServer.send("pages/ajax/local/unknown.php", LocalServer.engineHeaders(app)).StatusCode);
		}

		[Fact]
		public void homeRecentAndFavoriteListTheBooksOpenedAndMarked()
		{
			MainActivity main = LocalServer.main(app);
			main.getBossDB().injectRecentView("starter001");
			main.getBossDB().favoriteContent(true, "starter001");
			try {
				Dictionary<string, string> keys = LocalServer.engineHeaders(app);
				JObject home = JObject.Parse(LocalServer.text("pages/ajax/local/home.php", keys));
				Assert.Equal(new[] { "recent", "favorite" }, home["data"].Select(part => (string)part["route"]));
				Assert.Equal("starter001", (string)home["data"][1]["items"][0]["packageId"]);
				Assert.Equal(main.translateLang("player.mainui.caption_favorite"), (string)home["data"][1]["title"]);

				Assert.Equal("starter001", (string)JObject.Parse(LocalServer.text("pages/ajax/local/recent.php", keys))["items"][0]["packageId"]);
				Assert.Contains("\"packageId\":\"starter001\"", LocalServer.text("pages/ajax/local/favorite.php?start=0&limit=5", keys));
				Assert.Contains("\"projectId\":\"starter001\"", LocalServer.text("pages/ajax/favorite_content.json?start=0&limit=5"));
				Assert.Equal("{\"total\":0, \"datas\":[]}", LocalServer.text("pages/ajax/favorite_content.json?start=1&limit=5"));
			} finally {
				main.getBossDB().favoriteContent(false, "starter001");
				main.getBossDB().performRecentViewClear();
			}
		}

		[Fact]
		public void collectionIsMadeFilledSearchedAndDeleted()
		{
			Dictionary<string, string> keys = LocalServer.engineHeaders(app);
			JObject added = JObject.Parse(LocalServer.text("pages/ajax/local/collection.addlabel.php", keys, new Dictionary<string, string> { { "title", "Kelas A" } }));
			string label = (string)added["data"]["id"];
			Assert.Equal("error", (string)JObject.Parse(LocalServer.text("pages/ajax/local/collection.addlabel.php", keys, new Dictionary<string, string> { { "title", "Kelas A" } }))["status"]);
			Assert.Contains("{\"title\":\"Kelas A\",\"id\":\"" + label + "\"}", LocalServer.text("pages/ajax/local/collection.label.php", keys));

			Assert.Equal("ok", (string)JObject.Parse(LocalServer.text("pages/ajax/local/collection.move.php", keys, new Dictionary<string, string> { { "packageId", "starter001" }, { "labelId", label } }))["status"]);
			Assert.Contains("\"labelId\":\"" + label + "\"", LocalServer.text("pages/ajax/local/collection.getbookbyid.php?id=" + label + "&start=0&limit=10", keys));
			Assert.Contains("starter001", LocalServer.text("pages/ajax/local/collection.getbookbyid.php?id=" + label + "&s=dratalin", keys));
			Assert.DoesNotContain("starter001", LocalServer.text("pages/ajax/local/collection.getbookbyid.php?id=" + label + "&s=fisika", keys));
			Assert.DoesNotContain("starter001", LocalServer.text("pages/ajax/local/collection.unlabel.php?start=0&limit=10", keys));

			LocalServer.text("pages/ajax/local/collection.move.php", keys, new Dictionary<string, string> { { "packageId", "starter001" }, { "labelId", "delete-label" } });
			Assert.Contains("starter001", LocalServer.text("pages/ajax/local/collection.unlabel.php?start=0&limit=10&s=mengenal", keys));
			Assert.Equal("ok", (string)JObject.Parse(LocalServer.text("pages/ajax/local/collection.delete.php", keys, new Dictionary<string, string> { { "id", label } }))["status"]);
			Assert.DoesNotContain(label, LocalServer.text("pages/ajax/local/collection.label.php", keys));
		}

		[Fact]
		public void listsGivePagesOfLimitRowsFromStart()
		{
			LocalServer.installPackage(app, "pagebook1", "Buku Paging A", new Dictionary<string, byte[]>());
			LocalServer.installPackage(app, "pagebook2", "Buku Paging B", new Dictionary<string, byte[]>());
			Dictionary<string, string> keys = LocalServer.engineHeaders(app);

			// store books are listed under category 0, sub-category "-"
			Func<string, string[]> ids = json => JObject.Parse(json)["datas"].Select(d => (string)d["projectId"]).ToArray();
			string[] all = ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=0&limit=100"));
			Assert.Equal(all.Take(1), ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=0&limit=1")));
			Assert.Equal(all.Skip(1).Take(1), ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=1&limit=1&_=5")));
			Assert.Empty(ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=" + all.Length + "&limit=1")));
			// the page's word encoding of the search text, and the sub-category id of the category list
			Assert.Equal(new[] { "pagebook2" }, ids(LocalServer.text("pages/ajax/search_content.json?s=pagingspasib&cat1=0&cat2=-___0&start=0&limit=5")));
			Assert.Equal(new[] { "pagebook2" }, ids(LocalServer.text("pages/ajax/search_content.json?s=paging&cat1=&cat2=&start=1&limit=5")));

			Func<string, string[]> items = json => JObject.Parse(json)["items"].Select(d => (string)d["packageId"]).ToArray();
			string[] every = items(LocalServer.text("pages/ajax/local/collection.getallbook.php?start=0", keys));
			Assert.Contains("pagebook1", every);
			Assert.Equal(every.Skip(1).Take(2), items(LocalServer.text("pages/ajax/local/collection.getallbook.php?start=1&limit=2", keys)));
			Assert.Equal(new[] { "pagebook2" }, items(LocalServer.text("pages/ajax/local/collection.getallbook.php?start=1&limit=1&s=paging", keys)));

			JObject detail = JObject.Parse(LocalServer.text("pages/ajax/detail_content.json?c=pagebook1"));
			Assert.Equal("ACME Press", (string)detail["author"]);
			Assert.True((bool)detail["delete"]);
		}

		[Fact]
		public void accountTellsTheAccountOfTheConfig()
		{
			JObject account = JObject.Parse(LocalServer.text("pages/ajax/local/account.php", LocalServer.engineHeaders(app)));
			Assert.Equal("ok", (string)account["status"]);
			Assert.Equal(LocalServer.main(app).getConfigData().accountEdu, (string)account["data"]["account"]);
			Assert.Equal(LocalServer.main(app).getConfigData().edumarketConfig.deviceAttrname, (string)account["data"]["device"]);
		}

		[Fact]
		public void deleteBookRemovesAStoreBookWithItsFilesButNotAPreinstalledOne()
		{
			LocalServer.installPackage(app, "delbook", "Buku Hapus", new Dictionary<string, byte[]> { { "p1.html", new byte[] { 1 } } });
			Dictionary<string, string> keys = LocalServer.engineHeaders(app);

			Assert.Equal("{\"status\":\"error\"}", LocalServer.text("pages/ajax/local/deletebook.php?id=starter001", keys));
			Assert.Equal("{\"status\":\"ok\"}", LocalServer.text("pages/ajax/local/deletebook.php?id=delbook", keys));
			Assert.False(HelperAndroid.getPackageDirFromStore("delbook").Exists());
			Assert.Equal("{}", LocalServer.text("pages/ajax/detail_content.json?c=delbook"));
		}

		[Fact]
		public void bookNotesCommandsAddUpdateAndRemoveANote()
		{
			string noteID = app.console("edu_add_note|starter001|first", "fendaza.set('ADD_NOTE'").Split('\'')[3];
			app.console("edu_update_note|starter001|" + noteID + "|second", "fendaza.set('UPDATE_NOTE','" + noteID);
			Assert.Contains("{\"id\":\"" + noteID + "\",\"text\":\"second\"}", LocalServer.text("pages/ajax/load_notes.json?id=starter001&_=42"));

			app.console("edu_remove_note|starter001|" + noteID, "fendaza.set('REMOVE_NOTE','" + noteID);
			Assert.DoesNotContain(noteID, LocalServer.text("pages/ajax/load_notes.json?id=starter001"));
		}

		[Fact]
		public void changedLanguageIsTheOneTheRepliesUse()
		{
			MainActivity main = LocalServer.main(app);
			try {
				Looper.MainLooper.runAndWait(() => Android.Webkit.WebView.currentWebView().postConsoleMessage("edu_player_change_language||eng"));
				AppFixture.waitFor(() => main.getCurrentLanguage() == "ENG", "the language change");
				Assert.Equal("Favorites", main.translateLang("player.mainui.caption_favorite"));
				Assert.Equal("ENG", main.getConfigData().langUsed);
				string reply = LocalServer.text("pages/ajax/local/collection.delete.php", LocalServer.engineHeaders(app), new Dictionary<string, string> { { "id", "none" } });
				Assert.Contains("The category could not be deleted", reply);
			} finally {
				Looper.MainLooper.runAndWait(() => main.changeLanguage("ID"));
			}
			Assert.NotEqual("Favorites", main.translateLang("player.mainui.caption_favorite"));
		}

		[Fact]
		public void removeProjectOnTheStoreScreenDeletesTheBookAndItsRuntimeFiles()
		{
			MainActivity main = LocalServer.main(app);
			LocalServer.installPackage(app, "rmbook", "Buku Lepas", new Dictionary<string, byte[]>());
			LocalServer.openInPlayer("rmbook");
			string saved = LocalServer.text("bse-player/storagesys/utfsaveitem", null, new Dictionary<string, string> { { "component_id", "c9" }, { "type", "t" }, { "info", "i" }, { "update_uid", "" }, { "core_data", "x" } });
			string uid = (string)JArray.Parse(saved)[0]["uid"];
			string runtimeFile = main.getBossDB().storageAPIGetDataFilename(uid)[1];
			Java.IO.File runtime = new Java.IO.File(main.GetExternalFilesDir(null), HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + runtimeFile);
			Assert.True(runtime.Exists());

			// the store screen, started with the extras the main screen hands its screens
			Intent intent = new Intent(main, typeof(MarketActivity));
			intent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE, main.getConfigData().getXMLDevInterop());
			intent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET, main.getConfigData().edumarketConfig.getXMLDevInterop());
			intent.PutExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_DB, main.getBossDB().getXMLDevInterop());
			intent.PutExtra(HelperAndroid.ACTIVITY_PARAM_ORIGIN, HelperAndroid.ACTIVITY_ORIGIN_MAIN);
			Looper.MainLooper.runAndWait(() => main.StartActivity(intent));
			Activity market = null;
			AppFixture.waitFor(() => (market = Application.topActivity()) is MarketActivity, "the store screen");
			try {
				app.console("edu_remove_project|rmbook", "fendaza.set('REMOVE_PROJECT','rmbook')");
			} finally {
				Looper.MainLooper.runAndWait(() => market.Finish());
				AppFixture.waitFor(() => Application.topActivity() == main, "the main screen");
			}
			Assert.False(runtime.Exists());
			Assert.False(HelperAndroid.getPackageDirFromStore("rmbook").Exists());
			Assert.Equal("{}", LocalServer.text("pages/ajax/detail_content.json?c=rmbook"));
		}
	}
}
