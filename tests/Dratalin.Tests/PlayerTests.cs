/*
 * Checks the store downloader, the book player and the resource fetcher by posting console
 * commands to the page on screen (say) and reading what the app printed (app.printed). The store
 * replacement is started once for the class, and each constructor points the app at it. Most tests
 * call signIn for a fresh account, download to fetch the free book through the page's own command,
 * and openInPlayer to get the player's root from the printed load address. A printed-line count
 * taken before each command lets the waits look only at output that command caused. The queue
 * tests build the service objects directly and read the queue file each one saves when unbound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Android.OS;
using and_eduplayer;
using and_eduplayer.marketops;
using HelperZone;
using Newtonsoft.Json.Linq;
using StoreServer;
using Xunit;
using static Dratalin.Tests.LocalServer;

namespace Dratalin.Tests
{
	/// <summary>
	/// A free book of the store replacement downloaded by the page's commands, opened in the player, its
	/// resources fetched. A store of its own (data from the server's data folder), a new account each test.
	/// </summary>
	[Collection("app")]
	public class PlayerTests
	{
		private const string BOOK = "math202";
		/// <summary>
		/// Source folder of the free book in the store data; the player's answers are compared with
		/// these files byte for byte.
		/// </summary>
		private static readonly string BOOK_DATA = Path.Combine(AppContext.BaseDirectory, "store-data", "books", BOOK);
		private readonly AppFixture app;
		/// <summary>
		/// STORE is static, so useStore starts the server only on the first constructor call (it is
		/// null only then); STATE, the store's state folder, is set again by every constructor.
		/// </summary>
		private static Store STORE;
		private static string STATE;

		public PlayerTests(AppFixture app)
		{
			this.app = app;
			// A test that ended with the player on top would leave console commands and the
			// downloader without the main screen, so the page is sent back to the engine first;
			// the switch is asynchronous, hence the wait.
			if (!(onScreen() is MainActivity))
				say("edu_player_goto_engine");
			AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen");
			// Running on every construction also re-points the app at this class's store after
			// another class pointed it elsewhere.
			STATE = useStore(app, ref STORE, "download-store");
		}

		private MainActivity main { get { return (MainActivity)app.MAIN; } }
		private ConfigBase config { get { return main.getConfigData(); } }

		/* ---------------- helpers ---------------- */

		/* a new account of this store, signed in through the app (a device of another store's account leaves it first) */
		private void signIn()
		{
			if (config.accountEdu != "")
				app.post("deotorisasi.php");
			// Checked a second time because deotorisasi.php may leave the account set; the market
			// config and account data are then cleared locally, so register and login below start
			// from a signed-out device.
			if (config.accountEdu != "") {
				config.edumarketConfig.reset(true);
				config.deauthorizeData();
			}
			// A random address each run keeps the shared store state from answering "already
			// registered".
			string email = "p" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@school.example";
			Assert.Equal("ok", (string)app.post("register.php", "email", email, "password", "secret1", "name", "Pupil")["status"]);
			// The activation code is the body of the newest mail the store wrote to that address;
			// Last throws if no mail was sent.
			string code = (string)JArray.Parse(File.ReadAllText(Path.Combine(STATE, "outbox.json"))).Last(m => (string)m["to"] == email)["body"];
			Assert.Equal("ok", (string)app.post("activate.php", "code", code)["status"]);
			Assert.Equal("Connection OK", (string)app.post("login.php", "email", email, "password", "secret1")["message"]);
		}

		/* the page's download lines for a book, from the printed line number on */
		private List<string> progress(int from, string id)
		{
			// The prefix ends with the quote and comma after the id, so asking for "sci101" does
			// not also pick up "sci101-SAMPLE" lines.
			return app.printed().Skip(from).Where(l => l.StartsWith("WebView: javascript:fendaza.downloadCtrl.add('" + id + "',")).ToList();
		}

		/* the book out of the library and off the device, as before its first download */
		private void forget(string id)
		{
			List<string> files;
			string source;
			// The file lists removeContent returns are not used; deleting the package folder
			// afterwards keeps a later download from finding an installed copy.
			main.getBossDB().removeContent(id, out files, out source);
			HelperAndroid.removeMarketContentFileAndFolder(id);
		}

		/* the free book downloaded through the page's command; the printed line number before it */
		private int download()
		{
			forget(BOOK);
			/* the page's first list: the main screen counts as alive for the downloader's progress */
			LocalServer.text("pages/ajax/category.json");
			int before = app.printed().Count;
			// Arguments after the command: book id, the row id 77 and the title that appears in
			// every progress line.
			say("edu_download_start||" + BOOK + "||77||Shapes");
			// Ends on either 100 (completed) or -1 (failed), so a failing download returns at once
			// instead of running out the timeout; the callers check which one came.
			AppFixture.waitFor(() => progress(before, BOOK).Any(l => l.Contains("'Shapes',100,") || l.Contains("'Shapes',-1,")), "the download's end");
			return before;
		}

		private string openInPlayer(string id = BOOK)
		{
			int before = app.printed().Count;
			say("edu_player_init||" + id);
			string url = null;
			// The assignment inside the condition keeps the matching line, so the load address
			// printed for this id can be parsed after the wait.
			AppFixture.waitFor(() => (url = app.printed().Skip(before).FirstOrDefault(l => l.StartsWith("WebView: " + HelperWebPattern.PATTERN_COMBINED_PLAYER_ACCESS_LOCAL + id + "&curut="))) != null, "the player page");
			Assert.IsType<PlayerActivity>(onScreen());
			// The player's root is the curut value up to the next &:
			// "…math202&curut=ab12&lang=ENG" gives "ab12".
			return url.Split("&curut=")[1].Split('&')[0];
		}

		private static (int status, string body) read(string root, string route)
		{
			// No key headers are sent: the first path segment is the root given as argument (the
			// player's root, or the engine pattern), and that alone decides what the server
			// answers.
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "http://localhost:" + HelperHTTP.HTTP_SERVER_PORT + "/" + root + "/" + route);
			HttpResponseMessage response = HTTP.Send(request);
			return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
		}

		/* the queue a service saved when unbound (its private file, named from fileBase) */
		private JObject savedQueue(string fileBase)
		{
			// The file name is the SHA-512 hash of fileBase under the device's files folder; its
			// content is decrypted with the SHA-1 of the internal system password base, then
			// parsed as JSON.
			string saved = Path.Combine(app.DEVICE, "files", HelperAndroid.HelperCrypto.hashSHA512(fileBase));
			using (FileStream input = File.OpenRead(saved))
				return JObject.Parse(Encoding.UTF8.GetString(HelperAndroid.HelperCrypto.cryptSystemData(false, input, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE)).ToArray()));
		}

		/* ---------------- J4 : the downloader ---------------- */

		[Fact]
		public void aFreeBookDownloadsWithItsProgressOnThePageIntoTheLibrary()
		{
			signIn();
			int before = download();

			/* the page's calls run from the pool: their order is not kept */
			AppFixture.waitFor(() => progress(before, BOOK).Count(l => l.EndsWith(",'')")) >= 6, "the progress steps");
			List<string> lines = progress(before, BOOK);
			Assert.Contains("WebView: javascript:fendaza.downloadCtrl.add('math202','Shapes',0,'" + main.translateLang("market.download_mgr.entry_queue") + "')", lines);
			Assert.Contains("WebView: javascript:fendaza.downloadCtrl.add('math202','Shapes',100,'" + main.translateLang("market.download_mgr.queue_completed") + "')", lines);
			// The third comma field is the percentage: "add('math202','Shapes',42,'')" splits into
			// "…add('math202'", "'Shapes'", "42", "'')".
			List<int> steps = lines.Where(l => l.EndsWith(",'')")).Select(l => int.Parse(l.Split(',')[2])).ToList();
			// The steps seen must include 1, 2, 3, 98 and 99, whatever others come between.
			Assert.Subset(new HashSet<int>(steps), new HashSet<int> { 1, 2, 3, 98, 99 });
			// 100 only ever comes with the completed message, so every empty-message step stays
			// below it.
			Assert.All(steps, s => Assert.InRange(s, 0, 99));

			Assert.Equal(1, main.getBossDB().getContentVersion(BOOK));
			Assert.True(HelperAndroid.getPackageFromStore(BOOK).Exists());
			Assert.False(HelperAndroid.getDirNameNewMarketContentPre(BOOK).Exists());
			/* the rental days of the edulimit header (365), not the version (1) */
			string db = XElement.Parse(main.getBossDB().getXMLDevInterop()).Elements().ElementAt(1).Value;
			using (SQLite.SQLiteConnection con = new SQLite.SQLiteConnection(db)) {
				long span = con.ExecuteScalar<long>("select rental_end - rental_start from AppContent where id = ?", BOOK);
				Assert.Equal(365, (int)Math.Round(TimeSpan.FromTicks(span).TotalDays));
			}
			// The download request the store logged ends in "/6/" and the player version, and was
			// answered 200.
			Assert.Contains(app.printed(), l => l.StartsWith("Store server: GET /bseloader/webstore_http_download/") && l.EndsWith("/6/" + HelperGeneral.PLAYER_VERSION + " -> 200"));
		}

		[Fact]
		public void aBookTheAccountDoesNotOwnFailsItsRetryKeepsTheTitleAndItsSampleDownloads()
		{
			signIn();
			// The sample is removed first, so its later download cannot be satisfied by an earlier
			// run.
			forget("sci101-SAMPLE");
			LocalServer.text("pages/ajax/category.json");
			string failed = "'" + main.translateLang("market.download_mgr.queue_failed") + "')";
			int before = app.printed().Count;
			say("edu_download_start||sci101||78||Plants");
			AppFixture.waitFor(() => progress(before, "sci101").Any(l => l.EndsWith(",-1," + failed)), "the failed download");
			// The store refuses the full book of an account that does not own it with 403.
			Assert.Contains(app.printed().Skip(before), l => l.StartsWith("Store server: GET /bseloader/webstore_http_download/") && l.EndsWith(" -> 403"));

			before = app.printed().Count;
			say("edu_download_retry||sci101||78");
			AppFixture.waitFor(() => progress(before, "sci101").Any(l => l.EndsWith(",-1," + failed)), "the failed retry");
			// The retry command carries only the id and row id, yet every line it prints still
			// shows the title "Plants".
			Assert.All(progress(before, "sci101"), l => Assert.StartsWith("WebView: javascript:fendaza.downloadCtrl.add('sci101','Plants',", l));
			Assert.Equal(0, main.getBossDB().getContentVersion("sci101"));

			say("edu_download_clear_from_list||sci101");
			// Download list entries start with "id^"; after the clear none is left for the book.
			Assert.DoesNotContain(main.getDownloaderThread().getAllDownloadList(), l => l.StartsWith("sci101^"));

			before = app.printed().Count;
			say("edu_download_start_sample||sci101||79||Plants");
			AppFixture.waitFor(() => progress(before, "sci101-SAMPLE").Any(l => l.Contains("'SAMPLE-Plants',100,")), "the sample");
			Assert.Equal(3, main.getBossDB().getContentVersion("sci101-SAMPLE"));
			Assert.True(HelperAndroid.getPackageFromStore("sci101-SAMPLE").Exists());
		}

		[Fact]
		public void aPartialPackageResumesFromItsLengthWithARange()
		{
			signIn();
			download();
			// The complete package of a first download is the reference for the resumed one.
			byte[] whole = File.ReadAllBytes(HelperAndroid.getPackageFromStore(BOOK).AbsolutePath);
			forget(BOOK);
			/* an earlier try left the first bytes in the staging folder */
			HelperAndroid.getDirNameNewMarketContentPre(BOOK).Mkdirs();
			// Only the first 100 bytes are written, at the staging path where an interrupted
			// download leaves its file.
			File.WriteAllBytes(new Java.IO.File(HelperAndroid.getDirNameNewMarketContentPre(BOOK), BOOK + HelperEduStore.MARKET_EXTENSION_PACKAGE).AbsolutePath, whole.Take(100).ToArray());

			int before = app.printed().Count;
			say("edu_download_start||" + BOOK + "||77||Shapes");
			AppFixture.waitFor(() => progress(before, BOOK).Any(l => l.Contains("'Shapes',100,")), "the resumed download");
			// 206 is the partial-content status, the answer to a request that carried a Range.
			Assert.Contains(app.printed().Skip(before), l => l.StartsWith("Store server: GET /bseloader/webstore_http_download/") && l.EndsWith(" -> 206"));
			// The resumed package matches the full one byte for byte, so the second part was
			// appended to the first 100 bytes.
			Assert.Equal(whole, File.ReadAllBytes(HelperAndroid.getPackageFromStore(BOOK).AbsolutePath));
		}

		[Fact]
		public void theQueueSurvivesARestartOfTheService()
		{
			signIn();
			forget(BOOK);
			/* a service bound with the app's data, given a job, unbound before its start: the queue is saved */
			EduMarketDownloader before = new EduMarketDownloader();
			// A service made outside the app gets the configuration and database through their
			// interop XML strings.
			before.setConfigDataInterop(config.getXMLDevInterop(), config.edumarketConfig.getXMLDevInterop());
			before.setBossDBInterop(main.getBossDB().getXMLDevInterop());
			before.postNewJob(BOOK, "Shapes", "77");
			before.postNewJob("lang301", "Reading", "78");
			// The canceled job leaves the queue, while the first job stays.
			before.cancelDownload("lang301");
			Assert.True(before.checkIfContentInDownloadQueue(BOOK));
			Assert.False(before.checkIfContentInDownloadQueue("lang301"));
			// Unbinding writes the queue to the service's private file, read back below.
			before.OnUnbind(null);
			/* the saved queue (the service's private file) : the queued job, not the canceled one */
			JObject queue = savedQueue(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_BASE);
			Assert.Equal(new[] { BOOK }, ((JObject)queue["jobMap"]).Properties().Select(p => p.Name));
			Assert.Equal("Shapes", (string)queue["jobTitleMap"][BOOK]);

			/* started again by the system: the saved queue runs */
			EduMarketDownloader after = new EduMarketDownloader();
			// A new instance reads the saved queue when started and runs the job it finds.
			after.start();
			AppFixture.waitFor(() => main.getBossDB().getContentVersion(BOOK) == 1, "the book from the restarted queue");
			AppFixture.waitFor(() => HelperAndroid.getPackageFromStore(BOOK).Exists(), "the book's folder");
			// A finished job no longer counts as queued.
			Assert.False(after.checkIfContentInDownloadQueue(BOOK));
		}

		[Fact]
		public void aResourceJobPostedTwiceIsQueuedOnce()
		{
			/* the page checks a resource again before it is fetched; the service is unbound: its saved queue */
			EduMarketResourceFetcher fetcher = new EduMarketResourceFetcher();
			fetcher.postNewJob("j5", EduMarketResourceFetcher.EDUMARKET_RESOURCE_AUDIO, BOOK, "bell.ogg");
			fetcher.postNewJob("j5", EduMarketResourceFetcher.EDUMARKET_RESOURCE_AUDIO, BOOK, "bell.ogg");
			fetcher.OnUnbind(null);
			// Two posts with the same job id "j5" leave a single entry in the saved queue.
			Assert.Single((JArray)savedQueue(HelperGeneral.APPLICATION_CACHE_RSERVICE_FILENAME_BASE)["jobData"]);
		}

		/* ---------------- the player ---------------- */

		[Fact]
		public void theDownloadedBookOpensInThePlayerWhichServesItsPagesAndFollowsThePage()
		{
			signIn();
			download();
			// Taken before the player opens, while the engine page is still the one on screen.
			Dictionary<string, string> engine = LocalServer.engineHeaders(app);
			string root = openInPlayer();
			PlayerActivity player = (PlayerActivity)onScreen();
			try {
				Assert.Equal(BOOK, config.openedPlayerID);
				Assert.True(config.openedPlayerContentIsNotSample);
				Assert.Equal((200, File.ReadAllText(Path.Combine(BOOK_DATA, "page2.html"))), read(root, "bse-player/data/math202/page2.html"));
				Assert.Equal(200, read(root, "bse-player/data/math202/math202-manifest.json").status);
				// A root no player session gave out is answered 400.
				Assert.Equal(400, read(Guid.NewGuid().ToString("N"), "bse-player/data/math202/page2.html").status);
				Assert.Contains("\"packageId\":\"math202\"", LocalServer.text("pages/ajax/local/recent.php", engine));

				Assert.Equal("fendaza.set('ADD_FAVORITE','math202')", app.console("edu_add_favorite||math202", "fendaza.set('ADD_FAVORITE'"));
				Assert.Equal("fendaza.set('REMOVE_FAVORITE','math202')", app.console("edu_remove_favorite||math202", "fendaza.set('REMOVE_FAVORITE'"));

				// Player commands separate their fields with "--||--" rather than "||".
				say("edu_player_switch_page--||--1");
				// say waits for the UI loop, so the player's index is already set; the main screen
				// learns it later over the bus, hence the wait.
				Assert.Equal(1, player.currentPageIndex);
				AppFixture.waitFor(() => main.getCurrentOpenedPageIndex() == 1, "the page index on the main screen");

				/* a note dragged on the page keeps its new place */
				main.getBossDB().notesUserAddData(BOOK, 5, 6, "text", 1, "Catatan", "isi");
				string id = (string)JObject.Parse(main.getBossDB().notesGetDataForPage(BOOK, 1))["notes"][0]["id"];
				say("edu_note_update--||--" + id + "--||--30,40");
				JToken moved = JObject.Parse(main.getBossDB().notesGetDataForPage(BOOK, 1))["notes"][0]["coordinate"];
				Assert.Equal((30, 40), ((int)moved["x"], (int)moved["y"]));
			} finally {
				// Runs even when an assert fails, so the next test's constructor finds the main
				// screen.
				say("edu_player_goto_engine");
				AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen again");
			}
			// Leaving the player clears the opened book and resets the player's page index to -1.
			Assert.Equal("", config.openedPlayerID);
			Assert.Equal(-1, player.currentPageIndex);
		}

		[Fact]
		public void aBookOpenedAfterALanguageChangeAndAReturnToTheEngineIsServed()
		{
			Dictionary<string, string> engine = LocalServer.engineHeaders(app);
			// Opening and leaving the player once comes before the language change under test.
			openInPlayer("starter001");
			say("edu_player_goto_engine");
			AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen");
			try {
				// The command's "eng" is read back from the main screen as "ENG".
				say("edu_player_change_language||eng");
				AppFixture.waitFor(() => main.getCurrentLanguage() == "ENG", "the language change");
				string root = openInPlayer("starter001");
				Assert.Contains(app.printed(), l => l.Contains("&curut=" + root + "&lang=ENG&"));
				Assert.False(main.IsFinishing);
				Assert.Equal(200, read(root, "bse-player/data/starter001/page1.html").status);
				Assert.Contains("\"title\":\"Recently Opened\"", LocalServer.text("pages/ajax/local/home.php", engine));
			} finally {
				say("edu_player_goto_engine");
				AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen again");
				// Language "ID" is set back on the UI loop so later tests see the usual strings.
				Looper.MainLooper.runAndWait(() => main.changeLanguage("ID"));
			}
		}

		[Fact]
		public void aBookWhoseRentalEndedDoesNotOpenAndLeavesTheLibrary()
		{
			signIn();
			// installPackage writes the package and its row with 30 days of rental; the row is
			// then written again with 0 days, which leaves an ended rental.
			LocalServer.installPackage(app, "rentbook", "Buku Sewa", new Dictionary<string, byte[]>());
			List<string> files;
			string source;
			main.getBossDB().removeContent("rentbook", out files, out source);
			JObject manifest = new JObject { ["packageid"] = "rentbook", ["author"] = "ACME", ["description"] = "d", ["title"] = "Buku Sewa", ["screenshot"] = "data/rentbook/cover.png", ["version"] = 3, ["totalpage"] = 1 };
			main.getBossDB().processLogicEntryContentFromMarket(manifest.ToString(), "ACME Press", "3", 0);
			int before = app.printed().Count;

			say("edu_player_init||rentbook");
			// say waits for the UI loop, so a player start would already show; the main screen
			// stays on top.
			Assert.IsType<MainActivity>(onScreen());
			Assert.DoesNotContain(app.printed().Skip(before), l => l.Contains("index.html?load=rentbook"));
			// Trying to open the ended book removes its row (version 0) and its package folder.
			Assert.Equal(0, main.getBossDB().getContentVersion("rentbook"));
			Assert.False(HelperAndroid.getPackageDirFromStore("rentbook").Exists());
		}

		/* ---------------- J5 : the resource fetcher ---------------- */

		[Fact]
		public void resourcesOfTheOpenPageAreFetchedAndTheirReadinessReachesThePlayer()
		{
			signIn();
			download();
			string root = openInPlayer();
			try {
				string audio = "bse-player/data/math202/audio/bell.ogg";
				// The first check of a resource not yet fetched answers 500 and queues the job
				// "j1".
				Assert.Equal(500, read(root, audio + "?src=cek&type=audio&job=j1").status);
				AppFixture.waitFor(() => app.printed().Contains("WebView: javascript:chPlayer.setSource('audio','j1')"), "the audio ready");
				Assert.Contains("WebView: javascript:setDownloadInfo('j1',100)", app.printed());
				// Once the fetcher reports the audio ready, the same check answers 200 "OK".
				Assert.Equal((200, "OK"), read(root, audio + "?src=cek&type=audio&job=j1"));
				/* served from the cache the fetcher wrote (XTS) */
				HttpResponseMessage bytes = HTTP.Send(new HttpRequestMessage(HttpMethod.Get, "http://localhost:" + HelperHTTP.HTTP_SERVER_PORT + "/" + root + "/" + audio));
				Assert.Equal(File.ReadAllBytes(Path.Combine(BOOK_DATA, "audio", "bell.ogg")), bytes.Content.ReadAsByteArrayAsync().Result);

				// ver= carries the widget version the page asks for, here 2.
				string widget = "bse-player/data/math202/component/widgets/wshapes/index.html?src=cek&type=widget&job=j2&ver=";
				Assert.Equal(500, read(root, widget + "2").status);
				AppFixture.waitFor(() => app.printed().Contains("WebView: javascript:chPlayer.setSource('component','j2')"), "the widget ready");
				// The widget comes from the store's component download route.
				Assert.Contains(app.printed(), l => l.StartsWith("Store server: GET /bseloader/comp_http_download/") && l.EndsWith(" -> 200"));
				Assert.Equal(2, HelperAndroid.getMarketWidgetComponentVersion(HelperAndroid.getWidgetComponentFromStore("wshapes"), "wshapes"));
				Assert.Equal((200, "OK"), read(root, widget + "2"));
			} finally {
				say("edu_player_goto_engine");
				AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen again");
			}
		}

		/* ---------------- J7 : the job records ---------------- */

		[Fact]
		public void jobRecordsKeepTheirIdentityAndNameTheirFiles()
		{
			// A job rebuilt from its serialized data keeps its fields; the blank row id " " comes
			// back as "9999".
			EduDownloadJob job = new EduDownloadJob(new EduDownloadJob("sci101-SAMPLE", "SAMPLE-Plants", " ").getSerializedData());
			Assert.Equal(("sci101-SAMPLE", "SAMPLE-Plants", "9999"), (job.contentID, job.contentTitle, job.dbID));
			EduDownloadJob full = new EduDownloadJob("sci101", "Plants", "5");
			/* a sample shares the book's store manifest, not its package */
			Assert.Equal(full.getContentManifestInPre().Name, job.getContentManifestInPre().Name);
			Assert.Equal(full.getContentManifestPassword(), job.getContentManifestPassword());
			Assert.Equal("sci101-SAMPLE.educontent", job.getEduContentInPre().Name);
			Assert.Equal("sci101-SAMPLE/sci101-SAMPLE-manifest.json", job.getPackagenameJSONInEduContent());

			// Resource jobs also survive serialization, including the audio-only extract flag.
			EduResourceJob audio = new EduResourceJob(new EduResourceJob(BOOK, 2, "j1", "audio", BOOK, "bell.ogg", 0, true).getSerializedData());
			Assert.Equal((BOOK, 2, "j1", true), (audio.currentContentID, audio.currentPageIndex, audio.uniqueID, audio.extractOnlyAVData));
			Assert.Equal("math202---bell.ogg", audio.getNameOnServer());
			// Local file names differ by unique id: "j1" and "j9" for the same file give different
			// names.
			Assert.NotEqual(audio.getDLNameLocal(), new EduResourceJob(BOOK, 2, "j9", "audio", BOOK, "bell.ogg").getDLNameLocal());
			// A component's name on the server is the SHA-1 of its name followed by ".edulib".
			Assert.Equal(HelperAndroid.HelperCrypto.hashSHA1("wshapes") + ".edulib", new EduResourceJob(BOOK, 0, "j2", "component", "wshapes", "wshapes", 2).getNameOnServer());
		}
	}
}
