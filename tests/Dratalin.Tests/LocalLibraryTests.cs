/*
 * Tests that drive the app's local web server through the LocalServer helpers and check its JSON
 * replies against the app's database, files and config. Each test sets up its own state (installed
 * packages, recent views, favorites, notes, language), then calls the routes, and restores shared
 * state in finally blocks so later tests on the same app start clean. The pages/ajax/local routes
 * are called with the headers of LocalServer.engineHeaders, while other routes such as
 * list_content.json are called without them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using and_eduplayer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratalin.Tests
{
	/// <summary>
	/// Tests in one xunit collection share one AppFixture and do not run in parallel with each
	/// other, so the app state they change must be put back.
	/// </summary>
	[Collection("app")]
	public class LocalLibraryTests
	{
		/// <summary>
		/// The fixture xunit hands every test in the collection; the tests reach the running app's
		/// main screen, console and config through it.
		/// </summary>
		private readonly AppFixture app;

		public LocalLibraryTests(AppFixture app) { this.app = app; }

		[Fact]
		public void keyExchangeOpensTheActionRoutesOnlyWithItsHeaders()
		{
			// Fresh key exchange headers; with them unchanged, an action route answers 200.
			Dictionary<string, string> keys = LocalServer.engineHeaders(app);
			Assert.Equal(200, (int)LocalServer.send("pages/ajax/local/account.php", keys).StatusCode);

			// Replacing the recheck header with the hash of another value makes the same route
			// answer 500, and an unknown action path answers 500 even with fresh headers.
			keys["x-edu-sec-recheck"] = LocalServer.sha1("other");
			Assert.Equal(500, (int)LocalServer.send("pages/ajax/local/account.php", keys).StatusCode);
			Assert.Equal(500, (int)LocalServer.send("pages/ajax/local/unknown.php", LocalServer.engineHeaders(app)).StatusCode);
		}

		[Fact]
		public void homeRecentAndFavoriteListTheBooksOpenedAndMarked()
		{
			// The recent view and the favorite are written straight into the database; the finally
			// block undoes both so no other test sees them.
			MainActivity main = LocalServer.main(app);
			main.getBossDB().injectRecentView("starter001");
			main.getBossDB().favoriteContent(true, "starter001");
			try {
				Dictionary<string, string> keys = LocalServer.engineHeaders(app);
				JObject home = JObject.Parse(LocalServer.text("pages/ajax/local/home.php", keys));
				// Home lists the recent part first, so index 1 is the favorite part, titled with
				// the favorite caption in the current language.
				Assert.Equal(new[] { "recent", "favorite" }, home["data"].Select(part => (string)part["route"]));
				Assert.Equal("starter001", (string)home["data"][1]["items"][0]["packageId"]);
				Assert.Equal(main.translateLang("player.mainui.caption_favorite"), (string)home["data"][1]["title"]);

				Assert.Equal("starter001", (string)JObject.Parse(LocalServer.text("pages/ajax/local/recent.php", keys))["items"][0]["packageId"]);
				Assert.Contains("\"packageId\":\"starter001\"", LocalServer.text("pages/ajax/local/favorite.php?start=0&limit=5", keys));
				Assert.Contains("\"projectId\":\"starter001\"", LocalServer.text("pages/ajax/favorite_content.json?start=0&limit=5"));
				// With only one favorite, start=1 skips it, and the reply must match the empty
				// page text exactly, spacing included.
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
			// The new label's id is used by every later step; adding the same title a second time
			// gives status error.
			JObject added = JObject.Parse(LocalServer.text("pages/ajax/local/collection.addlabel.php", keys, new Dictionary<string, string> { { "title", "Kelas A" } }));
			string label = (string)added["data"]["id"];
			Assert.Equal("error", (string)JObject.Parse(LocalServer.text("pages/ajax/local/collection.addlabel.php", keys, new Dictionary<string, string> { { "title", "Kelas A" } }))["status"]);
			Assert.Contains("{\"title\":\"Kelas A\",\"id\":\"" + label + "\"}", LocalServer.text("pages/ajax/local/collection.label.php", keys));

			/* a form body may repeat a field and hold one with no value */
			StringContent move = new StringContent("packageId=starter001&labelId=" + label + "&labelId=" + label + "&confirm", Encoding.UTF8, "application/x-www-form-urlencoded");
			// The move still answers ok although labelId repeats and confirm has no value.
			Assert.Equal("ok", (string)JObject.Parse(LocalServer.send("pages/ajax/local/collection.move.php", keys, move).Content.ReadAsStringAsync().Result)["status"]);
			Assert.Contains("\"labelId\":\"" + label + "\"", LocalServer.text("pages/ajax/local/collection.getbookbyid.php?id=" + label + "&start=0&limit=10", keys));
			// The s field filters the label's books by search text: "dratalin" keeps starter001,
			// "fisika" drops it, and a labelled book is absent from the unlabelled list.
			Assert.Contains("starter001", LocalServer.text("pages/ajax/local/collection.getbookbyid.php?id=" + label + "&s=dratalin", keys));
			Assert.DoesNotContain("starter001", LocalServer.text("pages/ajax/local/collection.getbookbyid.php?id=" + label + "&s=fisika", keys));
			Assert.DoesNotContain("starter001", LocalServer.text("pages/ajax/local/collection.unlabel.php?start=0&limit=10", keys));

			// Moving to labelId "delete-label" puts the book back in the unlabelled list, where
			// the search "mengenal" finds it.
			LocalServer.text("pages/ajax/local/collection.move.php", keys, new Dictionary<string, string> { { "packageId", "starter001" }, { "labelId", "delete-label" } });
			Assert.Contains("starter001", LocalServer.text("pages/ajax/local/collection.unlabel.php?start=0&limit=10&s=mengenal", keys));
			Assert.Equal("ok", (string)JObject.Parse(LocalServer.text("pages/ajax/local/collection.delete.php", keys, new Dictionary<string, string> { { "id", label } }))["status"]);
			Assert.DoesNotContain(label, LocalServer.text("pages/ajax/local/collection.label.php", keys));
		}

		[Fact]
		public void listsGivePagesOfLimitRowsFromStart()
		{
			// Two packages with no files give at least two rows in the store category to page
			// through.
			LocalServer.installPackage(app, "pagebook1", "Buku Paging A", new Dictionary<string, byte[]>());
			LocalServer.installPackage(app, "pagebook2", "Buku Paging B", new Dictionary<string, byte[]>());
			Dictionary<string, string> keys = LocalServer.engineHeaders(app);

			// store books are listed under category 0, sub-category "-"
			Func<string, string[]> ids = json => JObject.Parse(json)["datas"].Select(d => (string)d["projectId"]).ToArray();
			// The list with limit 100 is the reference: each page must equal
			// all.Skip(start).Take(limit), so start=1&limit=1 gives the second id and
			// start=all.Length gives none; the extra _=5 field changes nothing.
			string[] all = ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=0&limit=100"));
			Assert.Equal(all.Take(1), ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=0&limit=1")));
			Assert.Equal(all.Skip(1).Take(1), ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=1&limit=1&_=5")));
			Assert.Empty(ids(LocalServer.text("pages/ajax/list_content.json?cat1=0&cat2=-___0&start=" + all.Length + "&limit=1")));
			// the page's word encoding of the search text, and the sub-category id of the category list
			Assert.Equal(new[] { "pagebook2" }, ids(LocalServer.text("pages/ajax/search_content.json?s=pagingspasib&cat1=0&cat2=-___0&start=0&limit=5")));
			// Searching "paging" with empty category fields and start=1 must leave only pagebook2.
			Assert.Equal(new[] { "pagebook2" }, ids(LocalServer.text("pages/ajax/search_content.json?s=paging&cat1=&cat2=&start=1&limit=5")));

			Func<string, string[]> items = json => JObject.Parse(json)["items"].Select(d => (string)d["packageId"]).ToArray();
			// The list with no limit is the reference; start=1&limit=2 must equal its second and
			// third items.
			string[] every = items(LocalServer.text("pages/ajax/local/collection.getallbook.php?start=0", keys));
			Assert.Contains("pagebook1", every);
			Assert.Equal(every.Skip(1).Take(2), items(LocalServer.text("pages/ajax/local/collection.getallbook.php?start=1&limit=2", keys)));
			Assert.Equal(new[] { "pagebook2" }, items(LocalServer.text("pages/ajax/local/collection.getallbook.php?start=1&limit=1&s=paging", keys)));

			JObject detail = JObject.Parse(LocalServer.text("pages/ajax/detail_content.json?c=pagebook1"));
			Assert.Equal("ACME Press", (string)detail["author"]);
			// A book installed from the store is reported as deletable.
			Assert.True((bool)detail["delete"]);
		}

		[Fact]
		public void accountTellsTheAccountOfTheConfig()
		{
			JObject account = JObject.Parse(LocalServer.text("pages/ajax/local/account.php", LocalServer.engineHeaders(app)));
			Assert.Equal("ok", (string)account["status"]);
			// Both account and device in the reply come from the main screen's config data.
			Assert.Equal(LocalServer.main(app).getConfigData().accountEdu, (string)account["data"]["account"]);
			Assert.Equal(LocalServer.main(app).getConfigData().edumarketConfig.deviceAttrname, (string)account["data"]["device"]);
		}

		[Fact]
		public void deleteBookRemovesAStoreBookWithItsFilesButNotAPreinstalledOne()
		{
			LocalServer.installPackage(app, "delbook", "Buku Hapus", new Dictionary<string, byte[]> { { "p1.html", new byte[] { 1 } } });
			Dictionary<string, string> keys = LocalServer.engineHeaders(app);

			// starter001 is preinstalled, so its delete is refused with the exact error body;
			// delbook is removed with its folder, and its detail becomes an empty object.
			Assert.Equal("{\"status\":\"error\"}", LocalServer.text("pages/ajax/local/deletebook.php?id=starter001", keys));
			Assert.Equal("{\"status\":\"ok\"}", LocalServer.text("pages/ajax/local/deletebook.php?id=delbook", keys));
			Assert.False(HelperAndroid.getPackageDirFromStore("delbook").Exists());
			Assert.Equal("{}", LocalServer.text("pages/ajax/detail_content.json?c=delbook"));
		}

		[Fact]
		public void bookNotesCommandsAddUpdateAndRemoveANote()
		{
			// Splitting the console reply on single quotes and taking index 3 gives the note id:
			// for "fendaza.set('ADD_NOTE','n1')" the pieces are "fendaza.set(", "ADD_NOTE", ",",
			// "n1", so index 3 is n1.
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
				LocalServer.say("edu_player_change_language||eng");
				// The change is not applied at once, so the test waits until the current language
				// reads ENG before checking translations and replies.
				AppFixture.waitFor(() => main.getCurrentLanguage() == "ENG", "the language change");
				Assert.Equal("Favorites", main.translateLang("player.mainui.caption_favorite"));
				Assert.Equal("ENG", main.getConfigData().langUsed);
				string reply = LocalServer.text("pages/ajax/local/collection.delete.php", LocalServer.engineHeaders(app), new Dictionary<string, string> { { "id", "none" } });
				Assert.Contains("The category could not be deleted", reply);
			} finally {
				// ID is restored on the main looper; the assertion after the finally block checks
				// the favorite caption is no longer English.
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
			// Saving a component item while rmbook is open in the player creates a runtime data
			// file; index 1 of storageAPIGetDataFilename for the returned uid is that file's name
			// under the runtime folder.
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
			// The activity is started on the main looper, then the test waits until the top
			// activity is the store screen and keeps it in market for closing.
			Looper.MainLooper.runAndWait(() => main.StartActivity(intent));
			Activity market = null;
			AppFixture.waitFor(() => (market = Application.topActivity()) is MarketActivity, "the store screen");
			try {
				// The remove command is sent while the store screen is on top; the finally block
				// closes it and waits until the main screen is on top again, even if the command
				// fails.
				app.console("edu_remove_project|rmbook", "fendaza.set('REMOVE_PROJECT','rmbook')");
			} finally {
				Looper.MainLooper.runAndWait(() => market.Finish());
				AppFixture.waitFor(() => Application.topActivity() == main, "the main screen");
			}
			// After the removal, the runtime file, the package folder and the book's detail are
			// all gone.
			Assert.False(runtime.Exists());
			Assert.False(HelperAndroid.getPackageDirFromStore("rmbook").Exists());
			Assert.Equal("{}", LocalServer.text("pages/ajax/detail_content.json?c=rmbook"));
		}
	}
}
