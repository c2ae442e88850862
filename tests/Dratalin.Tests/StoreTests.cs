/*
 * Runs the app's store features against the store replacement: the signed plain HTTP protocol,
 * connecting and refreshing a session, the account recheck, the market screen, browsing, comments,
 * account management and buying. The store is started on the first construction, and its JSON
 * state files under STATE are read with state and changed with changeState to set up owned books,
 * points or removed accounts. newAccount registers through the app's online routes and activates
 * with the code the store mailed to outbox.json; signIn then logs in, deauthorising any account
 * the device still holds. Tests that open the market screen leave it in finally blocks, and the
 * one that points the app elsewhere points it back at STORE there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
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
	/// The store jobs against the store server replacement, started in this process on a free port; the app is
	/// pointed at it with edu_set_ip_server. Each test signs in a new account of its own.
	/// </summary>
	[Collection("app")]
	public class StoreTests
	{
		private readonly AppFixture app;
		/// <summary>
		/// Static so the server is started once for the class; every constructor still sets STATE
		/// and re-points the app at it.
		/// </summary>
		private static Store STORE;
		private static string STATE;

		public StoreTests(AppFixture app)
		{
			this.app = app;
			STATE = useStore(app, ref STORE, "store-state");
		}

		private MainActivity main { get { return (MainActivity)app.MAIN; } }
		private ConfigBase config { get { return main.getConfigData(); } }
		private string storeURL { get { return "http://127.0.0.1:" + STORE.port; } }

		/* ---------------- helpers ---------------- */

		private static JArray state(string file)
		{
			string path = Path.Combine(STATE, file);
			// A state file the store has not written yet counts as an empty array, so account
			// gives null and lists count zero.
			return File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
		}

		/* the test's own change of the store's data */
		private static void changeState(string file, Action<JArray> change)
		{
			JArray data = state(file);
			change(data);
			// The whole array is written back, replacing the file's content.
			File.WriteAllText(Path.Combine(STATE, file), data.ToString());
		}

		private static JObject account(string email)
		{
			// Null when no account has that address, as after a removal.
			return state("accounts.json").OfType<JObject>().FirstOrDefault(a => (string)a["email"] == email);
		}

		private static string lastMail(string email)
		{
			// The body of the newest mail to that address (activation code or new password); Last
			// throws when there is none.
			return (string)state("outbox.json").Last(m => (string)m["to"] == email)["body"];
		}

		/* registers and activates a new account through the app; its email */
		private string newAccount(string password = "secret1")
		{
			string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@school.example";
			// The name takes four characters after the leading "u", so each account gets its own
			// name.
			Assert.Equal("ok", (string)app.post("register.php", "email", email, "password", password, "name", "Pupil " + email.Substring(1, 4))["status"]);
			Assert.Equal("ok", (string)app.post("activate.php", "code", lastMail(email))["status"]);
			return email;
		}

		private JObject login(string email, string password)
		{
			// The device signs out first, so the login is made from a device holding no account.
			if (config.accountEdu != "")
				app.post("deotorisasi.php");
			return app.post("login.php", "email", email, "password", password);
		}

		private string signIn(string password = "secret1")
		{
			string email = newAccount(password);
			Assert.Equal("Connection OK", (string)login(email, password)["message"]);
			return email;
		}

		/* ---------------- the plain HTTP protocol ---------------- */

		[Fact]
		public void storeRepliesAreBoundToTheSignedRequest()
		{
			// Two protocol objects build their signed POST fields separately; only the one whose
			// request gave the nonce may accept the reply.
			HelperAndroid.NonSecureProtocolSystem mine = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
			HelperAndroid.NonSecureProtocolSystem other = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, true);
			Dictionary<string, string> fields = mine.paramSectionPost.ToDictionary(f => f.Key, f => f.Value);
			// A correct request yields the nonce the reply is bound to; the same fields checked as
			// a GET give null.
			string nonce = StoreProtocol.checkRequest(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, fields);
			Assert.NotNull(nonce);
			Assert.Null(StoreProtocol.checkRequest(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_GET, fields));

			string header = StoreProtocol.replyHeader(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST, nonce);
			// The reply header validates only for the signed request it answers; another request
			// and an empty header are refused.
			Assert.True(mine.validateReplyHeaderData(header));
			Assert.False(other.validateReplyHeaderData(header));
			Assert.False(mine.validateReplyHeaderData(""));
			Assert.Equal("{\"status\":\"ok\"}", mine.decryptReplyData(StoreProtocol.replyBody(nonce, "{\"status\":\"ok\"}")));

			/* unsigned requests are refused */
			HttpResponseMessage unsigned = HTTP.PostAsync(storeURL + "/api/home", new FormUrlEncodedContent(new Dictionary<string, string>() { { "token", "x" } })).Result;
			Assert.Equal(403, (int)unsigned.StatusCode);
		}

		/* ---------------- connect ---------------- */

		[Fact]
		public void theStoreAddressSetFromThePageCoversEveryStoreRoute()
		{
			// Every store route the app builds starts with the address the constructor set through
			// edu_set_ip_server.
			Assert.StartsWith(storeURL + "/api/", HelperWebEduPattern.ONLINE_JALRATRA_SERVER_ACC_RECHECK_PATTERN_ADAPTER());
			Assert.Equal(storeURL + "/api/check_topup/google", HelperWebEduPattern.ONLINE_JALRATRA_SERVER_CT_GOOGLE_CHECK_PATTERN_ADAPTER);
			Assert.Equal(storeURL + "/api/midtrans/init", HelperWebEduPattern.DRATALIN_VOUCHER_INIT_PAYMENT_GATEWAY_MIDTRANS);
			Assert.Equal(storeURL + "/api/midtrans/confirm", HelperWebEduPattern.DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS);
			Assert.Equal(storeURL + "/api/midtrans/sync", HelperWebEduPattern.DRATALIN_VOUCHER_SYNC_BULK);
			Assert.Equal(storeURL + "/api/midtrans/voucher", HelperWebEduPattern.DRATALIN_VOUCHER_GET_LOCAL_PRODUCT);
		}

		[Fact]
		public void connectLogsInWithEmailAndPasswordAndListsTheOwnedBooks()
		{
			string email = newAccount();
			// The book is added to the account in the store state before the login, so the owned
			// list below includes it.
			changeState("accounts.json", a => ((JArray)a.OfType<JObject>().First(x => (string)x["email"] == email)["books"]).Add("math201"));

			JObject refused = login(email, "wrong");
			Assert.Equal("error", (string)refused["status"]);
			Assert.Equal("Wrong email or password", (string)refused["message"]);
			// A refused login leaves the device signed out.
			Assert.Equal("", config.accountEdu);

			/* the log of the connect: standard error and the device log */
			StringWriter log = new StringWriter();
			TextWriter err = Console.Error;
			// Synchronized because other threads may write to standard error during the connect;
			// the finally block restores the old writer even on failure.
			Console.SetError(TextWriter.Synchronized(log));
			try {
				Assert.Equal("Connection OK", (string)login(email, "secret1")["message"]);
			} finally {
				Console.SetError(err);
			}
			Assert.Equal((string)account(email)["id"], config.accountEdu);
			Assert.Equal(email, config.edumarketConfig.accountAttrId);
			Assert.Equal("Android device 1", config.edumarketConfig.deviceAttrname);
			Assert.Equal(storeURL + "/etalase", config.edumarketConfig.lastEduURL);
			JObject session = (JObject)state("sessions.json").Last(s => (string)s["account"] == email);
			Assert.Equal((string)session["token"], config.tokenAccount);
			Assert.Equal(config.midEdu, (string)session["mid"]);
			// The session token appears neither in the captured standard error nor in the device
			// log file.
			Assert.DoesNotContain(config.tokenAccount, log + File.ReadAllText(Path.Combine(app.DEVICE, "logcat.txt")));

			Dictionary<string, string> owned = EduMarketConnector.fetchExistingContentFromMarket(config.tokenAccount, main.getCurrentLanguage()).Result;
			/* bought and free books */
			Assert.Equal(new[] { "math201", "starter001", "math202" }, owned.Keys.ToArray());
		}

		[Fact]
		public void anExpiredSessionReconnectsWithTheRefreshToken()
		{
			signIn();
			string oldToken = config.tokenAccount;
			// Backdating the session start by 12 hours makes the token expired, so the next online
			// call has to reconnect.
			config.tokenStartLive = DateTime.Now.AddHours(-12).Ticks;

			JObject home = app.page("home.php");
			Assert.Equal("ok", (string)home["status"]);
			Assert.NotEqual(oldToken, config.tokenAccount);
			// The new token is the last session the store recorded.
			Assert.Equal((string)state("sessions.json").Last()["token"], config.tokenAccount);
			JToken starter = home["data"].SelectMany(s => s["items"]).First(i => (string)i["packageId"] == "starter001");
			Assert.True((bool)starter["isInstall"]);
		}

		[Fact]
		public void accountRecheckKeepsAKnownAccountAndRemovesOneTheServerNoLongerKnows()
		{
			string email = signIn();
			// The flag is cleared so the wait is satisfied by this recheck and not by an earlier
			// one.
			main.had_success_retest_account = false;
			main.performRecheckAccount();
			AppFixture.waitFor(() => main.had_success_retest_account, "the first recheck");
			Assert.Equal(email, config.edumarketConfig.accountAttrId);

			// Once the store no longer knows the account, the recheck shows the inactive-account
			// dialog and clears the account id, the market account and the token.
			changeState("accounts.json", a => a.OfType<JObject>().First(x => (string)x["email"] == email).Remove());
			main.had_success_retest_account = false;
			main.performRecheckAccount();
			AppFixture.waitFor(() => app.printed().Any(l => l.StartsWith("Dialog:") && l.Contains("Akun Dratalin anda teredeteksi sudah tidak aktif !")), "the inactive account alert");
			Assert.Equal("", config.accountEdu);
			Assert.Equal("", config.edumarketConfig.accountAttrId);
			Assert.Equal("", config.tokenAccount);
		}

		/* ---------------- market screen ---------------- */

		[Fact]
		public void marketScreenShowsTheEulaConnectsOnAcceptAndCloses()
		{
			string email = signIn();
			// With the EULA not agreed and no session start, the market screen must show the EULA
			// and connect after it is accepted.
			config.eulaMarketAgree = false;
			config.tokenStartLive = 0;
			int before = app.printed().Count;

			say("edu_goto_market");
			AppFixture.waitFor(() => onScreen() is MarketActivity, "the market screen");
			MarketActivity market = (MarketActivity)onScreen();
			try {
				AppFixture.waitFor(() => app.printed().Skip(before).Contains("WebView: " + HelperWebPattern.PATTERN_EDUMARKET_EULA), "the EULA page");

				before = app.printed().Count;
				say("edu_market_eula_accept");
				AppFixture.waitFor(() => app.printed().Skip(before).Contains("WebView: " + storeURL + "/etalase"), "the store page after the connect");
				JObject session = (JObject)state("sessions.json").Last();
				Assert.Equal(email, (string)session["account"]);
				Assert.Equal((string)session["token"], market.getConfigData().tokenAccount);
				/* the dynamic id, table and token reach the main screen over the bus */
				AppFixture.waitFor(() => config.tokenAccount == (string)session["token"], "the bus message to the main screen");
				Assert.Equal((string)session["dynamic"], config.edumarketConfig.dynamicServerID);
				Assert.True(config.tokenStartLive > 0);
				Assert.True(config.eulaMarketAgree);
			} finally {
				say("edu_market_close");
				AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen again");
				/* the system may end the store screen in the background; the next test gets a new one */
				Looper.MainLooper.runAndWait(() => market.Finish());
			}
		}

		[Fact]
		public void aConnectFromTheMarketScreenThatFailsEndsInItsErrorDialog()
		{
			signIn();
			config.eulaMarketAgree = true;
			config.tokenStartLive = 0;
			// A listener on port 0 gets a free port; stopping it after the app is pointed there
			// makes the connect fail.
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			say("edu_set_ip_server||127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
			closed.Stop();
			int before = app.printed().Count;

			say("edu_goto_market");
			AppFixture.waitFor(() => onScreen() is MarketActivity, "the market screen");
			MarketActivity market = (MarketActivity)onScreen();
			try {
				AppFixture.waitFor(() => market.getConfigData().edumarketConfig.marketError != "", "the connect error");
				// The dialog line ends with the market error text set just before.
				AppFixture.waitFor(() => app.printed().Skip(before).Any(l => l.StartsWith("Dialog: ") && l.EndsWith(": " + market.getConfigData().edumarketConfig.marketError)), "the error dialog");
			} finally {
				say("edu_market_close");
				AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen again");
				Looper.MainLooper.runAndWait(() => market.Finish());
				// The app is pointed back at this class's store for the next tests.
				say("edu_set_ip_server||127.0.0.1:" + STORE.port);
			}
		}

		[Fact]
		public void marketRewritesABookDetailAddressAndSignsOut()
		{
			signIn();
			say("edu_goto_market");
			AppFixture.waitFor(() => onScreen() is MarketActivity, "the market screen");
			MarketActivity market = (MarketActivity)onScreen();
			try {
				AppFixture.waitFor(() => app.printed().Contains("WebView: " + storeURL + "/etalase"), "the store page");
				Assert.True(market.getConfigData().edumarketConfig.hasEnterMarket);

				int before = app.printed().Count;
				// A content_detail address "sci101@7" is rewritten to c_detail with the id, the
				// row id and further segments.
				Looper.MainLooper.runAndWait(() => market.loadSpecificURL(storeURL + "/main/content_detail/sci101@7"));
				string redirect = null;
				AppFixture.waitFor(() => (redirect = app.printed().Skip(before).FirstOrDefault(l => l.StartsWith("WebView: " + storeURL + "/main/c_detail/"))) != null, "the rewritten address");
				string[] parts = redirect.Substring(("WebView: " + storeURL + "/main/c_detail/").Length).Split('/');
				Assert.Equal("sci101", parts[0]);
				Assert.Equal("7", parts[1]);
				// The key is the MD5 of both static keys followed by "41"; the third segment,
				// URL-decoded and decrypted with it, is the device's machine id.
				string key1 = StoreProtocol.md5(HelperEduStore.CLIENT_STATIC_KEY + HelperEduStore.SERVER_STATIC_KEY + "41");
				Assert.Equal(market.getConfigData().midEdu, StoreProtocol.decrypt(key1, HelperHTTP.decodeHTTPRequest(parts[2])));
				Assert.Equal("6", parts[5]);

				say("edu_signout");
				// After the sign out the market reconnects with no account and the store refuses
				// it; the account is cleared and hasEnterMarket reset.
				AppFixture.waitFor(() => (market.getConfigData().edumarketConfig.login_connect_error_api ?? "").Contains("Wrong email or password"), "the reconnect after the sign out");
				Assert.Equal("", market.getConfigData().accountEdu);
				Assert.False(market.getConfigData().edumarketConfig.hasEnterMarket);
			} finally {
				say("edu_market_close");
				AppFixture.waitFor(() => onScreen() is MainActivity, "the main screen again");
				/* the system may end the store screen in the background; the next test gets a new one */
				Looper.MainLooper.runAndWait(() => market.Finish());
			}
		}

		/* ---------------- browse ---------------- */

		[Fact]
		public void browseAnswersFromTheCatalogue()
		{
			signIn();
			// Each browse route answers from the store's catalogue data, in the order asserted.
			Assert.Equal(new[] { "1", "2", "3" }, app.page("primary_category.php")["data"].Select(c => (string)c["id"]));
			Assert.Equal(new[] { "21", "22" }, app.page("second_category.php?primaryid=2")["data"].Select(c => (string)c["id"]));
			Assert.Equal(new[] { "starter001", "math202" }, app.page("gettype.php?type=free")["items"].Select(b => (string)b["packageId"]));
			Assert.Equal("math202", (string)app.page("gettype.php?type=release")["items"][0]["packageId"]);
			Assert.Equal(new[] { "math201" }, app.page("search.php?s=algebra")["items"].Select(b => (string)b["packageId"]));
			Assert.Equal(new[] { "sci102" }, app.page("getbycategory.php?primaryid=1&secondid=12")["items"].Select(b => (string)b["packageId"]));

			// The detail of a sample id reports the full book, its price and that it is neither
			// installed nor owned.
			JObject detail = app.page("detail.php?id=sci101-SAMPLE");
			Assert.Equal("sci101", (string)detail["packageId"]);
			Assert.Equal(500, (int)detail["price"]);
			Assert.False((bool)detail["isInstall"]);
			Assert.False((bool)detail["owned"]);

			Assert.Equal(new[] { "ch1", "ch2" }, app.page("getchanel.php")["data"].Select(c => (string)c["id"]));
			JObject channel = app.page("getbychanel.php?id=ch2");
			Assert.True((bool)channel["items"].First(b => (string)b["packageId"] == "starter001")["isInstall"]);
			Assert.False((bool)channel["items"].First(b => (string)b["packageId"] == "math202")["isInstall"]);
		}

		[Fact]
		public void commentsAreListedAndASubmittedOneJoinsThem()
		{
			string email = signIn();
			// The count before the submit; afterwards there is one more and the last one is the
			// new comment.
			int before = app.page("comment.php?id=math201")["data"].Count();
			Assert.Equal("ok", (string)app.post("submitcomment.php", "id", "math201", "message", "Nice exercises")["status"]);

			JToken mine = app.page("comment.php?id=math201")["data"].Last();
			Assert.Equal(before + 1, app.page("comment.php?id=math201")["data"].Count());
			Assert.Equal("Nice exercises", (string)mine["message"]);
			// The comment carries the account's name from the store state.
			Assert.Equal((string)account(email)["name"], (string)mine["name"]);
		}

		/* ---------------- account ---------------- */

		[Fact]
		public void registerActivateAndForgotPassword()
		{
			// Registration is done from a signed-out device.
			if (config.accountEdu != "")
				app.post("deotorisasi.php");
			string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@school.example";
			Assert.Equal("ok", (string)app.post("register.php", "email", email, "password", "first1", "name", "Ana")["status"]);
			// A second registration of the same address is refused, whatever its password.
			Assert.Equal("The email is already registered", (string)app.post("register.php", "email", email, "password", "x", "name", "Ana")["message"]);
			Assert.Equal("The account is not activated yet", (string)login(email, "first1")["message"]);
			Assert.Equal("error", (string)app.post("activate.php", "code", "000")["status"]);
			Assert.Equal("ok", (string)app.post("activate.php", "code", lastMail(email))["status"]);

			// The forgotten-password mail replaces the password: the old one is refused and the
			// mailed body logs in.
			Assert.Equal("ok", (string)app.post("forgot_password.php", "email", email)["status"]);
			Assert.Equal("Wrong email or password", (string)login(email, "first1")["message"]);
			Assert.Equal("Connection OK", (string)login(email, lastMail(email))["message"]);
			Assert.Equal("Ana", config.edumarketConfig.accountAttrName);
		}

		[Fact]
		public void deauthorisedDeviceIsRestoredWithItsNameAndBooks()
		{
			string email = signIn();
			// The new device name is kept locally as well as at the store.
			Assert.Equal("Kitchen tablet", (string)app.post("changedevicename.php", "name", "Kitchen tablet")["name"]);
			Assert.Equal("Kitchen tablet", config.edumarketConfig.deviceAttrname);
			string oldMid = config.midEdu;
			changeState("accounts.json", a => ((JArray)a.OfType<JObject>().First(x => (string)x["email"] == email)["books"]).Add("lang301"));

			// Deauthorising clears the account locally and marks the device inactive at the store.
			Assert.Equal("ok", (string)app.post("deotorisasi.php")["status"]);
			Assert.Equal("", config.accountEdu);
			Assert.False((bool)state("devices.json").First(d => (string)d["mid"] == oldMid)["active"]);

			/* the app is installed anew on another device : no stored machine id for the account */
			HelperAndroid.saveMIDToCredential(main, email, "");
			Assert.Equal("Connection OK", (string)login(email, "secret1")["message"]);
			Assert.NotEqual(oldMid, config.midEdu);
			Assert.Equal("Android device 2", config.edumarketConfig.deviceAttrname);
			JArray list = (JArray)app.page("getrestorelist.php")["data"];
			JToken old = list.Single();
			Assert.Equal("Kitchen tablet", (string)old["name"]);

			// A restore with the wrong password is refused.
			Assert.Equal("error", (string)app.post("restoresys.php", "device", (string)old["id"], "password", "wrong")["status"]);
			JObject restored = app.post("restoresys.php", "device", (string)old["id"], "password", "secret1");
			// The restored device brings its bought book followed by the free ones, and its old
			// name; the restore list is then empty.
			Assert.Equal(new[] { "lang301", "starter001", "math202" }, restored["book_purchase"].Select(b => (string)b));
			Assert.Equal("Kitchen tablet", config.edumarketConfig.deviceAttrname);
			Assert.Empty((JArray)app.page("getrestorelist.php")["data"]);
		}

		[Fact]
		public void storeBooksOfOneCollectionAreInItAgainAfterASignOutAndIn()
		{
			string email = signIn();
			changeState("accounts.json", a => {
				JArray owned = (JArray)a.OfType<JObject>().First(x => (string)x["email"] == email)["books"];
				owned.Add("math201");
				owned.Add("lang301");
			});
			// One set of key headers serves the label creation and both moves.
			Dictionary<string, string> keys = engineHeaders(app);
			string label = (string)JObject.Parse(text("pages/ajax/local/collection.addlabel.php", keys, form("title", "Kelas Sore")))["data"]["id"];
			foreach (string book in new[] { "math201", "lang301" }) {
				// Each bought book is installed and moved into the new label.
				installPackage(app, book, "Buku " + book, new Dictionary<string, byte[]>());
				text("pages/ajax/local/collection.move.php", keys, form("packageId", book, "labelId", label));
			}

			Assert.Equal("ok", (string)app.post("deotorisasi.php")["status"]);
			Assert.Equal("Connection OK", (string)login(email, "secret1")["message"]);
			// After signing out and in again, the label still lists both books.
			string books = text("pages/ajax/local/collection.getbookbyid.php?id=" + label + "&start=0&limit=10", engineHeaders(app));
			Assert.Contains("\"packageId\":\"math201\"", books);
			Assert.Contains("\"packageId\":\"lang301\"", books);
		}

		[Fact]
		public void removeAccountNeedsThePassword()
		{
			string email = signIn();
			// A wrong password keeps the account at the store but signs the device out.
			app.post("remove_acc.php", "pwd", "wrong");
			Assert.NotNull(account(email));
			Assert.Equal("", config.accountEdu);

			login(email, "secret1");
			// The right password removes the account and its devices; a login with it is then
			// refused.
			app.post("remove_acc.php", "pwd", "secret1");
			Assert.Null(account(email));
			Assert.DoesNotContain(state("devices.json"), d => (string)d["account"] == email);
			Assert.Equal("Wrong email or password", (string)login(email, "secret1")["message"]);
		}

		/* ---------------- buy ---------------- */

		[Fact]
		public void buyIsRefusedWhenThePointsDoNotCoverThePrice()
		{
			string email = signIn();
			JObject refused = app.post("buy.php", "id", "sci101", "password", "secret1");
			Assert.Equal("error", (string)refused["status"]);
			// The price is compared with the account's points, 0 here.
			Assert.Equal("Not enough points: the book costs 500, the account has 0", (string)refused["message"]);

			// 600 points cover the 500 price; the password is still checked.
			changeState("accounts.json", a => a.OfType<JObject>().First(x => (string)x["email"] == email)["points"] = 600);
			Assert.Equal("Wrong password", (string)app.post("buy.php", "id", "sci101", "password", "wrong")["message"]);
			JObject bought = app.post("buy.php", "id", "sci101", "password", "secret1");
			Assert.Equal("ok", (string)bought["status"]);
			// 600 − 500 leaves 100 points.
			Assert.Equal(100, (int)bought["points"]);
			Assert.True((bool)app.page("detail.php?id=sci101")["owned"]);
			// A book already owned cannot be bought again.
			Assert.Equal("The book is already owned", (string)app.post("buy.php", "id", "sci101", "password", "secret1")["message"]);
		}
	}
}
