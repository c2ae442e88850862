// Stand-in for the store server: the top-up routes the app calls (vouchers by bank transfer, voucher codes, the check of
// Google Play purchases, the Midtrans orders), answered from data/vouchers.json and the state folder.
using System;
using System.Linq;
using HelperZone;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
	/// <summary>
	/// Read only data : vouchers.json (vouchers with their Google Play products, banks, Midtrans vouchers). Written to the
	/// state folder : transactions.json (bank transfer orders), midtrans.json (Snap inits and the Midtrans orders the app
	/// reported). Read only here, given by a test : voucher_codes.json ([{code, points}]) and google_purchases.json (the
	/// purchases Google Play knows : [{purchaseToken, productId}]); a code or a purchase found there is used once.
	/// Nothing else gives points : a bank transfer waits for the store's staff, who are not here, and a Midtrans report
	/// is kept as the app sent it.
	/// </summary>
	public partial class Store
	{
		/* the signed /api/topup and /api/check_topup routes, or null */
		private string voucherRoute(Request req)
		{
			switch (req.path.ToLowerInvariant()) {
				case "/api/topup/get_voucher": return ok(new JObject(new JProperty("data", load("vouchers.json", "{}")["vouchers"])));
				case "/api/topup/get_bank": return ok(new JObject(new JProperty("data", load("vouchers.json", "{}")["banks"])));
				case "/api/topup/buy_voucher": return buyVoucher(req);
				case "/api/topup/confirm": return confirmTransfer(req);
				case "/api/topup/del_transaction": return deleteTransaction(req);
				case "/api/topup/get_transaction": return transactions(req);
				case "/api/topup/isi": return injectVoucher(req);
				case "/api/check_topup/google": return checkGooglePurchase(req);
			}
			return null;
		}

		/* the /api/midtrans routes : the app posts them unsigned and reads plain JSON; null for other paths */
		private string midtransRoute(Request req)
		{
			if (req.method != "POST")
				return null;
			lock (dataLock) {
				switch (req.path.ToLowerInvariant()) {
					case "/api/midtrans/voucher": return ok(new JObject(new JProperty("data", load("vouchers.json", "{}")["midtrans"])));
					case "/api/midtrans/init": return midtransInit(req);
					case "/api/midtrans/confirm": return midtransConfirm(req);
					case "/api/midtrans/sync": return midtransSync(req);
				}
			}
			return null;
		}

		private JObject sessionAccount(Request req, JArray accounts)
		{
			JObject session;
			return accountOfToken(req, accounts, out session);
		}

		/* ---------------- bank transfer ---------------- */

		/* nominal, bank : a new order that waits for the transfer */
		private string buyVoucher(Request req)
		{
			JObject account = sessionAccount(req, (JArray)load("accounts.json"));
			if (account == null)
				return error("Session not valid");
			JObject data = (JObject)load("vouchers.json", "{}");
			JToken voucher = data["vouchers"].FirstOrDefault(v => text(v, "nominal") == field(req, "nominal"));
			JToken bank = data["banks"].FirstOrDefault(b => text(b, "id") == field(req, "bank"));
			if (voucher == null || bank == null)
				return error("Unknown voucher or bank");
			JArray list = (JArray)load("transactions.json");
			JObject order = new JObject();
			order["id"] = "TRX" + randomHex(10).ToUpperInvariant();
			order["account"] = account["email"];
			order["nominal"] = voucher["nominal"];
			order["price"] = voucher["price"];
			order["bank"] = bank;
			order["status"] = "waiting_transfer";
			order["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			list.Add(order);
			save("transactions.json", list);
			return ok(new JObject(new JProperty("message", "Transfer " + text(voucher, "price") + " to " + text(bank, "name") + " " + text(bank, "account")), new JProperty("data", order)));
		}

		private JObject accountTransaction(JArray list, JObject account, string id)
		{
			return list.OfType<JObject>().FirstOrDefault(t => text(t, "id") == id && text(t, "account") == text(account, "email"));
		}

		/* id, nominal, bank, name, time_transfer : the buyer says the transfer is made; the staff check it */
		private string confirmTransfer(Request req)
		{
			JObject account = sessionAccount(req, (JArray)load("accounts.json"));
			if (account == null)
				return error("Session not valid");
			JArray list = (JArray)load("transactions.json");
			JObject order = accountTransaction(list, account, field(req, "id"));
			if (order == null || text(order, "nominal") != field(req, "nominal") || text(order["bank"], "id") != field(req, "bank"))
				return error("Transaction not found");
			order["status"] = "waiting_verification";
			order["transfer_name"] = field(req, "name");
			order["transfer_time"] = field(req, "time_transfer");
			save("transactions.json", list);
			return ok(new JObject(new JProperty("message", "The transfer will be checked"), new JProperty("data", order)));
		}

		/* id : an order of the account */
		private string deleteTransaction(Request req)
		{
			JObject account = sessionAccount(req, (JArray)load("accounts.json"));
			if (account == null)
				return error("Session not valid");
			JArray list = (JArray)load("transactions.json");
			JObject order = accountTransaction(list, account, field(req, "id"));
			if (order == null)
				return error("Transaction not found");
			order.Remove();
			save("transactions.json", list);
			return ok("Transaction removed");
		}

		private string transactions(Request req)
		{
			JObject account = sessionAccount(req, (JArray)load("accounts.json"));
			if (account == null)
				return error("Session not valid");
			return ok(new JObject(new JProperty("data", new JArray(((JArray)load("transactions.json")).OfType<JObject>().Where(t => text(t, "account") == text(account, "email"))))));
		}

		/* ---------------- codes and Google Play ---------------- */

		private string addPoints(JArray accounts, JObject account, long points)
		{
			account["points"] = (long)account["points"] + points;
			save("accounts.json", accounts);
			return ok(new JObject(new JProperty("message", points + " points added"), new JProperty("points", account["points"])));
		}

		/* code : a voucher code the store issued, used once */
		private string injectVoucher(Request req)
		{
			JArray accounts = (JArray)load("accounts.json");
			JObject account = sessionAccount(req, accounts);
			if (account == null)
				return error("Session not valid");
			JArray codes = (JArray)load("voucher_codes.json");
			JObject code = codes.OfType<JObject>().FirstOrDefault(c => text(c, "code") == field(req, "code").Trim() && c["used_by"] == null);
			if (code == null)
				return error("The voucher code is not valid");
			code["used_by"] = account["email"];
			save("voucher_codes.json", codes);
			return addPoints(accounts, account, (long)code["points"]);
		}

		/* purchase (Google's purchase JSON), signature : the voucher's points when Google Play knows the purchase */
		private string checkGooglePurchase(Request req)
		{
			JArray accounts = (JArray)load("accounts.json");
			JObject account = sessionAccount(req, accounts);
			if (account == null)
				return error("Session not valid");
			JObject purchase = JObject.Parse(field(req, "purchase"));
			JArray known = (JArray)load("google_purchases.json");
			JObject held = known.OfType<JObject>().FirstOrDefault(p => text(p, "purchaseToken") == text(purchase, "purchaseToken") && text(p, "productId") == text(purchase, "productId"));
			if (held == null)
				return error("Google Play does not know the purchase");
			if (held["used_by"] != null)
				return error("The purchase was already counted");
			JToken voucher = load("vouchers.json", "{}")["vouchers"].FirstOrDefault(v => text(v, "google_product") == text(purchase, "productId"));
			if (voucher == null)
				return error("Unknown product");
			held["used_by"] = account["email"];
			save("google_purchases.json", known);
			return addPoints(accounts, account, (long)voucher["nominal"]);
		}

		/* ---------------- Midtrans ---------------- */

		private JObject midtransState()
		{
			return (JObject)load("midtrans.json", "{\"inits\":[],\"orders\":[]}");
		}

		/* token, email, request, purchase_token : a Snap order starts; verify = md5(token + snap token) */
		private string midtransInit(Request req)
		{
			JObject account = sessionAccount(req, (JArray)load("accounts.json"));
			if (account == null || text(account, "email") != field(req, "email"))
				return error("Session not valid");
			JObject state = midtransState();
			((JArray)state["inits"]).Add(new JObject(new JProperty("account", account["email"]), new JProperty("purchase_token", field(req, "purchase_token")),
				new JProperty("request", field(req, "request"))));
			save("midtrans.json", state);
			return ok(new JObject(new JProperty("verify", StoreProtocol.md5(field(req, HelperWebEduPattern.DRATALIN_TOKEN_PARAM) + field(req, "purchase_token")))));
		}

		/* email, ops (report, cancel), response (the gateway's answer) : kept as the order's last state; verify = md5(response) */
		private string midtransConfirm(Request req)
		{
			JObject account = sessionAccount(req, (JArray)load("accounts.json"));
			if (account == null || text(account, "email") != field(req, "email"))
				return error("Session not valid");
			JObject response = JObject.Parse(field(req, "response"));
			JObject state = midtransState();
			JArray orders = (JArray)state["orders"];
			JObject order = orders.OfType<JObject>().FirstOrDefault(o => text(o, "order_id") == text(response, "order_id"));
			if (order == null) {
				order = new JObject(new JProperty("order_id", response["order_id"]), new JProperty("account", account["email"]));
				orders.Add(order);
			}
			if (text(order, "account") != text(account, "email"))
				return error("Order of another account");
			order["ops"] = field(req, "ops");
			order["response"] = response;
			save("midtrans.json", state);
			return ok(new JObject(new JProperty("verify", StoreProtocol.md5(field(req, "response")))));
		}

		/* email, myorders (the app's pending orders, each with the gateway's last answer) : the Midtrans orders among them
		 * are kept with that answer and listed back; verify = md5(myorders) */
		private string midtransSync(Request req)
		{
			JObject account = sessionAccount(req, (JArray)load("accounts.json"));
			if (account == null || text(account, "email") != field(req, "email"))
				return error("Session not valid");
			JObject state = midtransState();
			JArray orders = (JArray)state["orders"];
			JArray list = new JArray();
			foreach (JToken mine in JArray.Parse(field(req, "myorders"))) {
				JObject response = JObject.Parse(text(mine, "response_data"));
				if (text(response, "order_id") == "")
					continue;
				JObject order = orders.OfType<JObject>().FirstOrDefault(o => text(o, "order_id") == text(response, "order_id"));
				if (order == null) {
					order = new JObject(new JProperty("order_id", response["order_id"]), new JProperty("account", account["email"]));
					orders.Add(order);
				}
				if (text(order, "account") != text(account, "email"))
					continue;
				order["ops"] = "sync";
				order["response"] = response;
				list.Add(response);
			}
			save("midtrans.json", state);
			return ok(new JObject(new JProperty("verify", StoreProtocol.md5(field(req, "myorders"))), new JProperty("midtrans", list)));
		}
	}
}
