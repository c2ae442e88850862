using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using and_eduplayer;
using and_eduplayer.managerdb;
using and_eduplayer.marketops;
using and_eduplayer.paygate;
using HelperZone;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using StoreServer;
using Xunit;
using static Dratalin.Tests.LocalServer;

namespace Dratalin.Tests
{
	/// <summary>
	/// Purchases against the stand-ins, which answer unpaid: the store server replacement (its own instance here), its
	/// Midtrans gateway stand-in (the app's Midtrans addresses point at it, as the host does with DRATALIN_MIDTRANS_URL)
	/// and the Google Play billing stand-in (holding the store's voucher products, as the host gives them).
	/// </summary>
	[Collection("app")]
	public class PaymentTests
	{
		private readonly AppFixture app;
		/// <summary>
		/// Static so the store, the gateway and the state folder outlive each test's instance,
		/// since xUnit builds a new class instance for every test.
		/// </summary>
		private static Store STORE;
		private static MidtransGateway GATEWAY;
		/// <summary>
		/// Reassigned by every constructor, always to the same path, because useStore combines the
		/// fixed folder name with the same device folder.
		/// </summary>
		private static string STATE;

		public PaymentTests(AppFixture app)
		{
			this.app = app;
			// The lock keeps two constructors from starting two gateways, and pointMidtransAt and
			// installPlayProducts run only with that first start.
			lock (typeof(PaymentTests)) {
				if (GATEWAY == null) {
					GATEWAY = MidtransGateway.start(0);
					DratalinHost.Program.pointMidtransAt("http://127.0.0.1:" + GATEWAY.port);
					DratalinHost.Program.installPlayProducts(Path.Combine(AppContext.BaseDirectory, "play", "vouchers.json"));
				}
			}
			// Runs on every construction: the store itself starts once, but edu_set_ip_server is
			// sent again so the app talks to this store even after another class pointed it
			// elsewhere.
			STATE = useStore(app, ref STORE, "pay-store-state");
		}

		private MainActivity main { get { return (MainActivity)app.MAIN; } }
		private ConfigBase config { get { return main.getConfigData(); } }

		/* ---------------- helpers ---------------- */

		private static JToken state(string file, string empty = "[]")
		{
			// A missing file reads as the fallback text, "[]" by default or "{}" where the caller
			// expects an object, so a store that has not written it yet looks empty.
			string path = Path.Combine(STATE, file);
			return JToken.Parse(File.Exists(path) ? File.ReadAllText(path) : empty);
		}

		/* the test's own change of the store's data */
		private static void changeState(string file, Action<JArray> change)
		{
			// The cast needs the file, or the fallback, to hold an array, and the whole array is
			// written back over the store's file.
			JArray data = (JArray)state(file);
			change(data);
			File.WriteAllText(Path.Combine(STATE, file), data.ToString());
		}

		private static long points(string email)
		{
			// First throws when no account has this email, and the points value is read as a long.
			return (long)state("accounts.json").First(a => (string)a["email"] == email)["points"];
		}

		/* a new active account, signed in through the app; its email */
		private string signIn()
		{
			// Ten hex characters of a new GUID keep each account's email unique among the tests
			// sharing this store.
			string email = "p" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@school.example";
			// Any account still signed in from an earlier test is signed out before the new one
			// registers.
			if (config.accountEdu != "")
				app.post("deotorisasi.php");
			Assert.Equal("ok", (string)app.post("register.php", "email", email, "password", "secret1", "name", "Payer")["status"]);
			// The store replacement keeps sent mail in outbox.json, and the whole body of the last
			// message to this address is used as the activation code.
			string code = (string)state("outbox.json").Last(m => (string)m["to"] == email)["body"];
			Assert.Equal("ok", (string)app.post("activate.php", "code", code)["status"]);
			// Login answers with a message rather than a status, so the check is on its text.
			Assert.Equal("Connection OK", (string)app.post("login.php", "email", email, "password", "secret1")["message"]);
			return email;
		}

		private IDictionary<string, VoucherUnconfirmed> pendingOrders()
		{
			// Only the pending orders bound to the signed-in account, keyed by order id as the
			// tests index them.
			return main.getBossDB().voucherGetAllData(main.getVoucherPurchaseHandler().getAccountBoundVoucherPendingData());
		}

		/* ---------------- store vouchers ---------------- */

		[Fact]
		public void aBankTransferVoucherWaitsForTheStoreAndGivesNoPoints()
		{
			string email = signIn();
			// These are the store's voucher nominals and banks, and a nominal outside this list is
			// refused, as the 123 check below shows.
			Assert.Equal(new[] { 20000L, 50000L, 100000L }, app.page("get_voucher.php")["data"].Select(v => (long)v["nominal"]));
			Assert.Equal(new[] { "bca", "mandiri" }, app.page("get_bank.php")["data"].Select(b => (string)b["id"]));

			JObject bought = app.post("buy_voucher.php", "nominal", "20000", "bank", "bca");
			Assert.Equal("ok", (string)bought["status"]);
			string id = (string)bought["data"]["id"];
			Assert.Equal("waiting_transfer", (string)bought["data"]["status"]);
			Assert.Equal("error", (string)app.post("buy_voucher.php", "nominal", "123", "bank", "bca")["status"]);

			// Confirming the transfer only moves the order to waiting_verification, and nothing in
			// this test verifies it, so the points stay 0.
			JObject confirmed = app.post("confirm.php", "nominal", "20000", "id", id, "bank", "bca", "name", "Payer", "time_transfer", "2026-12-14 10:00");
			Assert.Equal("waiting_verification", (string)confirmed["data"]["status"]);
			Assert.Equal(new[] { id }, app.page("get_transaction.php")["data"].Select(t => (string)t["id"]));
			Assert.Equal(0, points(email));

			// Deleting the transaction removes it from the list the store returns.
			Assert.Equal("ok", (string)app.post("del_transaction.php", "id", id)["status"]);
			Assert.Empty(app.page("get_transaction.php")["data"]);
		}

		[Fact]
		public void aVoucherCodeCountsOnlyWhenTheStoreIssuedItAndOnlyOnce()
		{
			string email = signIn();
			// Until the code is in the store's voucher_codes.json, it is refused and the balance
			// stays at 0.
			Assert.Equal("The voucher code is not valid", (string)app.post("inject_voucher.php", "code", "ABCD-1234")["message"]);
			Assert.Equal(0, points(email));

			// The test issues the code itself, worth 50000 points, by adding it to the store's
			// state file.
			changeState("voucher_codes.json", c => c.Add(new JObject(new JProperty("code", "ABCD-1234"), new JProperty("points", 50000))));
			JObject used = app.post("inject_voucher.php", "code", "ABCD-1234");
			Assert.Equal("ok", (string)used["status"]);
			Assert.Equal(50000, points(email));
			// A second use of the same code answers error.
			Assert.Equal("error", (string)app.post("inject_voucher.php", "code", "ABCD-1234")["status"]);
		}

		/* ---------------- Google Play ---------------- */

		[Fact]
		public void googleVouchersAreListedAndABuyEndsUnpaid()
		{
			string email = signIn();
			JObject list = app.page("get_local_voucher.php");
			Assert.Equal("ok", (string)list["status"]);
			// The products follow vouchers.json as the constructor installed it, and the 20k
			// product is priced IDR 25.000 but counts 20000 points.
			Assert.Equal(new[] { "dratalin_voucher_20k", "dratalin_voucher_50k", "dratalin_voucher_100k" }, list["data"].Select(p => (string)p["productId"]));
			Assert.Equal("IDR 25.000", (string)list["data"][0]["price"]);
			Assert.Equal(20000, (long)list["data"][0]["poin"]);
			Assert.Equal(50000, HelperAndroid.androidInAppVoucherMap["dratalin_voucher_50k"]);

			/* Google Play's purchase flow ends without a payment */
			Assert.Equal(HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_CANCEL + "()", app.console("edu_voucher_buy||dratalin_voucher_20k", "fendaza.voucherCtrl."));
			Assert.Equal(HelperCommProtocol.JS_SCRIPT_TOPUP_DEVICE_SPEC_FAILED + "()", app.console("edu_voucher_buy||no_such_product", "fendaza.voucherCtrl."));
			Assert.Empty(pendingOrders());
			Assert.Equal(0, points(email));
		}

		/* an old pending purchase file, as versions before DB 3 wrote them */
		private void writeOldPendingFile(string orderId, string productId, string token)
		{
			// The purchase JSON, the status, the token and the signature are encoded with
			// encodeHTTPRequest, while the nominal, the time and the price stay plain values.
			JObject purchase = new JObject(new JProperty("orderId", orderId), new JProperty("packageName", "co.dratalin.eduplayer"), new JProperty("productId", productId),
				new JProperty("purchaseTime", "1765700000000"), new JProperty("purchaseToken", token), new JProperty("purchaseState", "0"));
			JObject file = new JObject();
			file["purchaseDataJSON"] = HelperHTTP.encodeHTTPRequest(purchase.ToString(Newtonsoft.Json.Formatting.None));
			file["status"] = HelperHTTP.encodeHTTPRequest(EduMarketAndroidBillingHandlerV2.DRATALIN_GOOGLE_PURCHASE_VOUCHER_BUY_ONLY.ToString());
			file["purchaseToken"] = HelperHTTP.encodeHTTPRequest(token);
			file["purchaseSignature"] = HelperHTTP.encodeHTTPRequest("sig-" + token);
			file["currencyNominal"] = "20000";
			// A fixed time, so that the listed order_time can be checked exactly.
			file["orderTime"] = new DateTime(2025, 3, 4, 5, 6, 7);
			file["realPrice"] = "25000";
			string dir = Path.Combine(main.FilesDir.AbsolutePath, HelperAndroid.GOOGLE_PURCHASE_UNCONFIRMED_FOLDER);
			Directory.CreateDirectory(dir);
			// The file name starts with the SHA-1 hash of the signed-in account, and the test
			// checks below that another account name finds no file.
			File.WriteAllText(Path.Combine(dir, HelperAndroid.HelperCrypto.hashSHA1(config.accountEdu) + "_" + orderId + ".json"), file.ToString());
		}

		[Fact]
		public void oldPendingGooglePurchasesMoveToTheDBAndStayUnpaidUntilPlayAndTheStoreKnowThem()
		{
			/* the start ran the version 3 migration (no old files in a new device) and marked it done */
			Assert.Equal(1, main.GetSharedPreferences(HelperContent.DRATALIN_AUTHOR_CODE, FileCreationMode.Private).GetInt(HelperDB.DB_MARKER_MIGRATED_TO_VERSION_3, 0));
			Assert.DoesNotContain(app.printed(), l => l.StartsWith("Dialog:") && l.Contains(" - D"));

			/* the migration's steps on an old file of this account : read, saved as a pending order, files removed */
			string email = signIn();
			// GPA. plus twelve hex characters gives a unique order id in the shape of a Play order
			// id.
			string orderId = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 12);
			string token = "tok" + Guid.NewGuid().ToString("N");
			writeOldPendingFile(orderId, "dratalin_voucher_20k", token);
			// The account's pending files come back as a JSON array, and Single expects exactly
			// the file just written.
			JArray files = JArray.Parse(HelperAndroid.getGooglePendingPurchaseJSONForCurrentUser(main, config.accountEdu));
			JObject old = (JObject)files.Single();
			// Appending x names another account, whose hash matches no file name, so the list is
			// empty.
			Assert.Empty(JArray.Parse(HelperAndroid.getGooglePendingPurchaseJSONForCurrentUser(main, config.accountEdu + "x")));
			// Runs before androidInAppVoucherMap is read in the next statement, where the file's
			// productId gives the order its 20000 points.
			EduMarketAndroidBillingHandlerV2.helperGetAllProductJSON(main, main.getGoogleInAppManager());
			JObject purchase = JObject.Parse(HelperHTTP.decodeHTTPRequest((string)old["purchaseDataJSON"]));
			// The token and the signature are decoded back from the file, and the order is saved
			// as unconfirmed, needing a Play consume before any sync.
			Assert.True(main.getBossDB().voucherSavePendingTransaction(main.getVoucherPurchaseHandler().getAccountBoundVoucherPendingData(), (string)purchase["orderId"], "Voucher 20.000",
				HelperAndroid.androidInAppVoucherMap[(string)purchase["productId"]], HelperGeneral.getFormattedDateTimeForFileSave(old["orderTime"].Value<DateTime>()), (string)old["realPrice"],
				VoucherPurchaseConnector.PAYMENT_GOOGLE_PLAY, purchase.ToString(Newtonsoft.Json.Formatting.None), VoucherPurchaseConnector.STATUS_UNCONFIRMED_NEED_CONSUME_BEFORE_SYNC,
				HelperHTTP.decodeHTTPRequest((string)old["purchaseToken"]), HelperHTTP.decodeHTTPRequest((string)old["purchaseSignature"])));
			// Removing the files deletes the whole unconfirmed folder, as the next line checks.
			HelperAndroid.removeGooglePurchaseUnconfirmedFile(main);
			Assert.False(Directory.Exists(Path.Combine(main.FilesDir.AbsolutePath, HelperAndroid.GOOGLE_PURCHASE_UNCONFIRMED_FOLDER)));

			JToken listed = app.page("get_unsync_voucher.php")["data"].Single();
			Assert.Equal(orderId, (string)listed["order_id"]);
			Assert.Equal(20000, (long)listed["voucher_poin"]);
			// The file's orderTime, 2025-03-04 05:06:07, passes through
			// getFormattedDateTimeForFileSave as year, month and day, then an underscore, then
			// hour, minute and second, giving 20250304_050607.
			Assert.Equal("20250304_050607", (string)listed["order_time"]);

			/* Google Play holds no such purchase : it is not consumed, the order stays */
			Assert.Equal("ok", (string)app.page("submit_unsync_voucher.php")["status"]);
			// Without a matching Play purchase, the sync still answers ok but leaves the order in
			// its need-consume state.
			Assert.Equal(VoucherPurchaseConnector.STATUS_UNCONFIRMED_NEED_CONSUME_BEFORE_SYNC, pendingOrders()[orderId].status_payment);
			Assert.Equal(0, points(email));

			/* the test's own purchase at Google Play : consumed, but the store's check at Google does not know it */
			InAppBillingImplementation.addPurchaseForTest(ItemType.InAppPurchase, new InAppBillingPurchase() { Id = orderId, ProductId = "dratalin_voucher_20k", PurchaseToken = token, State = PurchaseState.Purchased });
			app.page("submit_unsync_voucher.php");
			Assert.Equal(VoucherPurchaseConnector.STATUS_UNCONFIRMED_NEED_SYNC, pendingOrders()[orderId].status_payment);
			Assert.Equal(0, points(email));

			/* the test's own record of it at Google's side of the store : counted once, the order is done */
			changeState("google_purchases.json", p => p.Add(new JObject(new JProperty("purchaseToken", token), new JProperty("productId", "dratalin_voucher_20k"))));
			// Once the store's google_purchases.json holds the token, the sync credits the 20000
			// points and drops the order from the DB.
			app.page("submit_unsync_voucher.php");
			Assert.False(pendingOrders().ContainsKey(orderId));
			Assert.Equal(20000, points(email));
		}

		/* ---------------- Midtrans ---------------- */

		[Fact]
		public void aMidtransBankTransferIsKeptPendingAndStaysPendingAfterSync()
		{
			string email = signIn();
			// The four Midtrans vouchers are a separate list from the store's bank-transfer
			// vouchers.
			Assert.Equal(new[] { "midtrans_voucher_20k", "midtrans_voucher_50k", "midtrans_voucher_100k", "midtrans_voucher_200k" }, app.page("get_midtrans_voucher.php")["data"].Select(v => (string)v["id"]));

			JObject paid = app.post("midtrans_init.php", "voucher", "midtrans_voucher_20k", "method_payment", "midtrans_bank_transfer");
			Assert.Equal("ok", (string)paid["status"]);
			Assert.Equal("pending", (string)paid["payment_status"]);
			// A Midtrans order is kept in the app's DB at once, so it shows among the unsynced
			// vouchers with the gateway's pending status.
			JToken order = app.page("get_unsync_voucher.php")["data"].Single();
			string orderId = (string)order["order_id"];
			Assert.StartsWith("MT-V02-", orderId);
			Assert.Equal("pending", (string)order["status_payment"]);
			Assert.Equal(29000, (long)order["voucher_price"]);
			/* the store heard of the order as the gateway answered it */
			Assert.Equal("pending", (string)state("midtrans.json", "{}")["orders"].Single(o => (string)o["order_id"] == orderId)["response"]["transaction_status"]);

			// The sync does not confirm a pending order: it keeps its status and gives no points.
			JObject synced = app.page("submit_unsync_voucher.php");
			Assert.Equal("ok", (string)synced["status"]);
			Assert.Equal("pending", pendingOrders()[orderId].status_payment);
			Assert.Equal(0, points(email));
		}

		[Fact]
		public void aMidtransRedirectPaymentGivesTheBankPageAndACancelledOrderLeavesOnSync()
		{
			signIn();
			JObject paid = app.post("midtrans_init.php", "voucher", "midtrans_voucher_50k", "method_payment", "midtrans_bri_epay");
			Assert.Equal("pending", (string)paid["payment_status"]);
			Assert.StartsWith("http://127.0.0.1:" + GATEWAY.port + "/v2/bri_epay/redirect/", (string)paid["redirect_url_exist"]);
			// The account is new, so its only pending order is the one just made.
			string orderId = pendingOrders().Keys.Single();

			/* the buyer cancels at the gateway : the sync drops the order */
			Assert.Equal("cancel", (string)JObject.Parse(HTTP.PostAsync("http://127.0.0.1:" + GATEWAY.port + "/v2/" + orderId + "/cancel", null).Result.Content.ReadAsStringAsync().Result)["transaction_status"]);
			// After the gateway reports the cancel, the sync removes the order from the DB.
			app.page("submit_unsync_voucher.php");
			Assert.Empty(pendingOrders());
		}

		[Fact]
		public void snapStartsWithTheStoresVerificationAndOnlyASettlementIsConfirmed()
		{
			string email = signIn();
			JObject snap = app.post("midtrans_init.php", "voucher", "midtrans_voucher_100k", "method_payment", "midtrans_snap_api");
			// Snap answers indirect_init and a token instead of a payment result, and the store
			// recorded this init with that same token.
			Assert.Equal("indirect_init", (string)snap["payment_status"]);
			string token = (string)snap["server_response_data"]["token"];
			Assert.Equal(token, (string)state("midtrans.json", "{}")["inits"].Last()["purchase_token"]);

			// A report as Snap's page would send it, starting as pending with status code 201.
			JObject pending = new JObject(new JProperty("status_code", "201"), new JProperty("transaction_status", "pending"), new JProperty("order_id", "MT-V10-1-2"),
				new JProperty("transaction_time", "2026-12-14 10:00:00"));
			// postText returns the raw body, so the refusal can be read by the strict parser
			// below.
			string refused = app.postText("midtrans_confirm.php", "gateway", "midtrans", "voucher", "midtrans_voucher_100k", "method_payment", "midtrans_snap_api",
				"response_data", HelperHTTP.encodeHTTPRequest(pending.ToString()));
			/* strict JSON, as the page's JSON.parse reads it */
			using (System.Text.Json.JsonDocument reply = System.Text.Json.JsonDocument.Parse(refused))
				Assert.Equal("error", reply.RootElement.GetProperty("status").GetString());

			/* the test's own settlement, as Snap's page would report it : confirmed to the store, which gives no points for a report */
			pending["status_code"] = "200";
			// Only a settlement with status 200 is accepted: the reply says completed, yet the
			// points stay 0.
			pending["transaction_status"] = "settlement";
			JObject settled = app.post("midtrans_confirm.php", "gateway", "midtrans", "voucher", "midtrans_voucher_100k", "method_payment", "midtrans_snap_api",
				"response_data", HelperHTTP.encodeHTTPRequest(pending.ToString()));
			Assert.Equal("completed", (string)settled["payment_status"]);
			Assert.Equal(0, points(email));
		}

		[Fact]
		public void thePagesMidtransNoticeComesBackWhenTheReloadedEngineAsksForItsHome()
		{
			// Both waits skip the lines printed before this test, so an earlier reload or notice
			// cannot satisfy them.
			int before = app.printed().Count;
			say("edu_midtrans_pay_pending");
			// The pending notice first reloads the engine page, which shows up as its access
			// address printed by the WebView.
			AppFixture.waitFor(() => app.printed().Skip(before).Contains("WebView: " + HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS), "the engine reload");
			/* the reloaded page asks for its home list */
			Assert.Equal(200, app.get("pages/ajax/local/home.php", engineHeaders(app)).status);
			// The notice comes only after the reloaded page asks for home.php, as a javascript
			// call with 'pending'.
			AppFixture.waitFor(() => app.printed().Skip(before).Contains("WebView: javascript:" + HelperCommProtocol.JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION + "('pending')"), "the Midtrans notice");
		}
	}
}
