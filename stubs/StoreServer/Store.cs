// Stand-in for the store server: the routes the app calls, answered from the data folder (books, categories, channels, comments) and a writable state folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using HelperZone;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
	/// <summary>
	/// The store on 127.0.0.1. Read only data : books.json, categories.json, channels.json (and comments.json as
	/// the first comments). Written to the state folder by the app's calls : accounts.json, devices.json,
	/// sessions.json, comments.json, outbox.json (mails : activation codes, new passwords). Every request reads
	/// the files and writes back what it changed, so a file edited between requests counts.
	/// Nobody has points or books unless the accounts file is given them.
	/// </summary>
	public partial class Store
	{
		public int port;
		private string dataDir;
		private string stateDir;
		private HttpListener listener;
		private readonly object dataLock = new object();
		private static readonly Random RANDOM = new Random();

		public static Store start(int port, string dataDir, string stateDir)
		{
			Store store = new Store();
			store.dataDir = dataDir;
			store.stateDir = stateDir;
			Directory.CreateDirectory(stateDir);
			store.listener = listen(ref port, store.answer);
			store.port = port;
			return store;
		}

		/* an HttpListener on 127.0.0.1 at the port (0 : a free one), each request answered on the pool */
		public static HttpListener listen(ref int port, Action<HttpListenerContext> answer)
		{
			if (port == 0) {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(async () => {
				while (listener.IsListening) {
					HttpListenerContext ctx;
					try {
						ctx = await listener.GetContextAsync();
					} catch (Exception) {
						return;
					}
					_ = Task.Run(() => answer(ctx));
				}
			});
			return listener;
		}

		public void stop()
		{
			listener.Close();
		}

		/* ---------------- data files ---------------- */

		private JToken load(string name, string empty = "[]")
		{
			string path = Path.Combine(stateDir, name);
			if (!File.Exists(path))
				path = Path.Combine(dataDir, name);
			return JToken.Parse(File.Exists(path) ? File.ReadAllText(path) : empty);
		}

		private void save(string name, JToken data)
		{
			File.WriteAllText(Path.Combine(stateDir, name), data.ToString());
		}

		private static string text(JToken item, string key)
		{
			JToken v = item[key];
			return v == null ? "" : v.ToString();
		}

		private static string randomHex(int length)
		{
			return StoreProtocol.sha1(Guid.NewGuid().ToString()).Substring(0, length);
		}

		/* ---------------- HTTP ---------------- */

		private class Request
		{
			public string method;
			public string path;
			public string host;
			public Dictionary<string, string> fields = new Dictionary<string, string>();
		}

		private static void parseForm(string data, Dictionary<string, string> into)
		{
			foreach (string pair in data.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int pos = pair.IndexOf('=');
				into[WebUtility.UrlDecode(pos < 0 ? pair : pair.Substring(0, pos))] = WebUtility.UrlDecode(pos < 0 ? "" : pair.Substring(pos + 1));
			}
		}

		private void answer(HttpListenerContext ctx)
		{
			int status = 200;
			string body = "";
			try {
				Request req = new Request();
				req.method = ctx.Request.HttpMethod;
				req.path = ctx.Request.Url.AbsolutePath;
				req.host = ctx.Request.Url.Authority;
				parseForm(ctx.Request.Url.Query.TrimStart('?'), req.fields);
				if (req.method == "POST") {
					using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
						parseForm(reader.ReadToEnd(), req.fields);
				}

				int protocol = req.method == "POST" ? HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_POST : HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_GET;
				string nonce = StoreProtocol.checkRequest(protocol, req.fields);
				if (nonce != null && download(ctx, req, protocol, nonce))
					return;
				string plain = nonce == null ? midtransRoute(req) : null;
				if (plain != null) {
					body = plain;
				} else if (nonce == null) {
					status = 403;
					body = "unsigned request";
				} else {
					string reply;
					lock (dataLock)
						reply = route(req);
					if (reply == null) {
						status = 404;
						body = "no such route";
					} else if (reply.StartsWith("403:")) {
						status = 403;
						body = reply.Substring(4);
					} else {
						ctx.Response.Headers[HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY] = StoreProtocol.replyHeader(protocol, nonce);
						body = req.method == "POST" ? StoreProtocol.replyBody(nonce, reply) : reply;
					}
				}
				Console.WriteLine("Store server: " + req.method + " " + req.path + " -> " + status);
			} catch (Exception ex) {
				status = 500;
				body = ex.Message;
				Console.WriteLine("Store server error: " + ex);
			}
			byte[] data = Encoding.UTF8.GetBytes(body);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.Close();
		}

		private string route(Request req)
		{
			string p = req.path.ToLowerInvariant();
			if (p.StartsWith("/bseloader/identify2/"))
				return identify(req, "/bseloader/identify2/");
			if (p.StartsWith("/bseloader/identify/"))
				return identify(req, "/bseloader/identify/");
			if (p.StartsWith("/bseloader/identified2/"))
				return identified(req, "/bseloader/identified2/", true);
			if (p.StartsWith("/bseloader/identified/"))
				return identified(req, "/bseloader/identified/", false);
			if (req.method != "POST")
				return null;
			switch (p) {
				case "/api/user/login":
				case "/api/user/login2": return login(req);
				case "/api/user/check_acc":
				case "/api/user/check_acc2": return checkAccount(req);
				case "/api/user/register": return register(req);
				case "/api/user/activate": return activate(req);
				case "/api/user/forgot": return forgot(req);
				case "/api/user/machineout":
				case "/api/user/machineout2": return deauthorize(req);
				case "/api/user/remove_acc":
				case "/api/user/remove_acc2": return removeAccount(req);
				case "/api/user/buy": return buy(req);
				case "/api/device/content": return ownedContent(req);
				case "/api/device/getbyuserinactive": return restoreList(req);
				case "/api/device/restore": return restore(req);
				case "/api/device/changedevicename": return changeDeviceName(req);
				case "/api/home": return home(req);
				case "/api/primary_category": return primaryCategory(req);
				case "/api/second_category": return secondCategory(req);
				case "/api/book/getbytype": return getByType(req);
				case "/api/book/search": return search(req);
				case "/api/book/getbycategory": return getByCategory(req);
				case "/api/book/getbyid": return getById(req);
				case "/api/comment": return comments(req);
				case "/api/comment/submit": return submitComment(req);
				case "/api/chanel/": return channels(req);
				case "/api/chanel/book": return channelBooks(req);
			}
			return voucherRoute(req);
		}

		private static string ok(JObject data)
		{
			JObject reply = new JObject();
			reply["status"] = "ok";
			foreach (JProperty property in data.Properties())
				reply[property.Name] = property.Value;
			return reply.ToString(Newtonsoft.Json.Formatting.None);
		}

		private static string ok(string message)
		{
			return ok(new JObject(new JProperty("message", message)));
		}

		private static string error(string message)
		{
			return new JObject(new JProperty("status", "error"), new JProperty("message", message)).ToString(Newtonsoft.Json.Formatting.None);
		}

		private static string field(Request req, string name)
		{
			string value;
			return req.fields.TryGetValue(name, out value) ? value : "";
		}

		/* ---------------- accounts, devices, sessions ---------------- */

		private static JObject findBy(JArray list, string key, string value)
		{
			return list.OfType<JObject>().FirstOrDefault(item => text(item, key) == value);
		}

		private static string passwordHash(string email, string password)
		{
			return StoreProtocol.sha1(email.ToLowerInvariant() + "|" + password);
		}

		/* the account of a session token, or null */
		private JObject accountOfToken(Request req, JArray accounts, out JObject session)
		{
			session = findBy((JArray)load("sessions.json"), "token", field(req, HelperWebEduPattern.DRATALIN_TOKEN_PARAM));
			if (session == null || text(session, "account") == "")
				return null;
			return findBy(accounts, "email", text(session, "account"));
		}

		/* step 1 : mid=<mid> under the server key -> mid|dynamic id|table id|token| under the client key */
		private string identify(Request req, string prefix)
		{
			string[] parts = req.path.Substring(prefix.Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
			string plain = StoreProtocol.decrypt(HelperEduStore.SERVER_STATIC_KEY, HelperHTTP.decodeHTTPRequest(parts[0]));
			if (!plain.StartsWith("mid=") || plain.Length == 4)
				return "403:bad identity";
			string mid = plain.Substring(4);

			JArray devices = (JArray)load("devices.json");
			JObject device = devices.OfType<JObject>().FirstOrDefault(d => text(d, "mid") == mid && (bool)d["active"]);
			JArray sessions = (JArray)load("sessions.json");
			JObject session = new JObject();
			session["mid"] = mid;
			session["dynamic"] = randomHex(16);
			session["table"] = RANDOM.Next(1000, 1000000);
			session["token"] = randomHex(40);
			session["account"] = device == null ? "" : text(device, "account");
			sessions.Add(session);
			save("sessions.json", sessions);

			string reply = mid + "|" + text(session, "dynamic") + "|" + text(session, "table") + "|" + text(session, "token") + "|";
			return HelperHTTP.encodeHTTPRequest(StoreProtocol.encrypt(HelperEduStore.CLIENT_STATIC_KEY, reply));
		}

		/* step 2 : mid=<mid>appid=6 under reverse(server key + dynamic id), |table id*2 ->
		 * last store page;account;name;email[;device name;1 when the device is new]; under the client key */
		private string identified(Request req, string prefix, bool withDevice)
		{
			string[] parts = req.path.Substring(prefix.Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
			string[] data = HelperHTTP.decodeHTTPRequest(parts[0]).Split('|');
			int table = int.Parse(data[1]) >> 1;
			JArray sessions = (JArray)load("sessions.json");
			JObject session = sessions.OfType<JObject>().LastOrDefault(s => (int)s["table"] == table);
			if (session == null)
				return "403:unknown session";
			string plain = StoreProtocol.decrypt(HelperGeneral.Reverse(HelperEduStore.SERVER_STATIC_KEY + text(session, "dynamic")), data[0]);
			if (plain != "mid=" + text(session, "mid") + "appid=" + HelperEduStore.MARKET_APP_TYPE_MOBILE)
				return "403:bad identity";
			JArray accounts = (JArray)load("accounts.json");
			JObject account = findBy(accounts, "email", text(session, "account"));
			if (account == null)
				return "403:no account on this device";
			JArray devices = (JArray)load("devices.json");
			JObject device = devices.OfType<JObject>().First(d => text(d, "mid") == text(session, "mid") && text(d, "account") == text(account, "email"));

			string reply = "http://" + req.host + "/etalase;" + text(account, "id") + ";" + text(account, "name") + ";" + text(account, "email") + ";";
			if (withDevice) {
				reply += text(device, "name") + ";" + ((bool)device["new"] ? "1" : "0") + ";";
				device["new"] = false;
				save("devices.json", devices);
			}
			return HelperHTTP.encodeHTTPRequest(StoreProtocol.encrypt(HelperEduStore.CLIENT_STATIC_KEY, reply));
		}

		/* email, password, mid : binds the device's session to the account; a device the account already
		 * authorised may come without the password (the store screen reconnects so) */
		private string login(Request req)
		{
			string email = field(req, "email");
			string mid = field(req, "mid");
			JArray accounts = (JArray)load("accounts.json");
			JObject account = findBy(accounts, "email", email);
			JArray devices = (JArray)load("devices.json");
			bool authorised = field(req, "password") == "" && devices.OfType<JObject>().Any(d => text(d, "mid") == mid && text(d, "account") == email && (bool)d["active"]);
			if (account == null || (!authorised && text(account, "password") != passwordHash(email, field(req, "password"))))
				return error("Wrong email or password");
			if (!(bool)account["active"])
				return error("The account is not activated yet");
			JArray sessions = (JArray)load("sessions.json");
			JObject session = sessions.OfType<JObject>().LastOrDefault(s => text(s, "mid") == mid);
			if (session == null)
				return error("Unknown device");
			session["account"] = email;
			save("sessions.json", sessions);

			JObject device = devices.OfType<JObject>().FirstOrDefault(d => text(d, "mid") == mid && text(d, "account") == email);
			if (device == null) {
				device = new JObject();
				device["mid"] = mid;
				device["id"] = StoreProtocol.sha1(mid);
				device["account"] = email;
				device["name"] = "Android device " + (devices.OfType<JObject>().Count(d => text(d, "account") == email) + 1);
				device["new"] = true;
				devices.Add(device);
			}
			device["active"] = true;
			save("devices.json", devices);
			return ok("Login OK");
		}

		/* user (account id), mid : ok while the account exists and this device is authorised for it */
		private string checkAccount(Request req)
		{
			JObject account = findBy((JArray)load("accounts.json"), "id", field(req, "user"));
			if (account == null)
				return error("Account not found");
			JArray devices = (JArray)load("devices.json");
			if (!devices.OfType<JObject>().Any(d => text(d, "mid") == field(req, "mid") && text(d, "account") == text(account, "email") && (bool)d["active"]))
				return error("This device is not authorised for the account");
			return ok("Account active");
		}

		private void sendMail(string to, string subject, string body)
		{
			JArray outbox = (JArray)load("outbox.json");
			outbox.Add(new JObject(new JProperty("to", to), new JProperty("subject", subject), new JProperty("body", body)));
			save("outbox.json", outbox);
		}

		/* email, password, username : a new inactive account, its activation code goes out by mail */
		private string register(Request req)
		{
			string email = field(req, "email").Trim();
			string password = field(req, "password");
			string name = field(req, "username").Trim();
			if (email.IndexOf('@') <= 0 || password == "" || name == "")
				return error("Email, password and name are needed");
			JArray accounts = (JArray)load("accounts.json");
			if (findBy(accounts, "email", email) != null)
				return error("The email is already registered");
			JObject account = new JObject();
			account["id"] = "U" + randomHex(8).ToUpperInvariant();
			account["email"] = email;
			account["name"] = name;
			account["password"] = passwordHash(email, password);
			account["active"] = false;
			account["activation"] = RANDOM.Next(100000, 1000000).ToString();
			account["points"] = 0;
			account["books"] = new JArray();
			accounts.Add(account);
			save("accounts.json", accounts);
			sendMail(email, "Activation code", text(account, "activation"));
			return ok("Registered. The activation code was sent to " + email);
		}

		/* code : activates the account it was sent for */
		private string activate(Request req)
		{
			string code = field(req, "code").Trim();
			JArray accounts = (JArray)load("accounts.json");
			JObject account = accounts.OfType<JObject>().FirstOrDefault(a => !(bool)a["active"] && code != "" && text(a, "activation") == code);
			if (account == null)
				return error("The activation code is not valid");
			account["active"] = true;
			account["activation"] = "";
			save("accounts.json", accounts);
			return ok("Account activated");
		}

		/* email : a new password goes out by mail */
		private string forgot(Request req)
		{
			string email = field(req, "email").Trim();
			JArray accounts = (JArray)load("accounts.json");
			JObject account = findBy(accounts, "email", email);
			if (account == null)
				return error("The email is not registered");
			string password = randomHex(10);
			account["password"] = passwordHash(email, password);
			save("accounts.json", accounts);
			sendMail(email, "New password", password);
			return ok("A new password was sent to " + email);
		}

		/* user, mid : the device leaves the account (kept for a later restore), its sessions end */
		private string deauthorize(Request req)
		{
			JObject account = findBy((JArray)load("accounts.json"), "id", field(req, "user"));
			if (account == null)
				return error("Account not found");
			JArray devices = (JArray)load("devices.json");
			JObject device = devices.OfType<JObject>().FirstOrDefault(d => text(d, "mid") == field(req, "mid") && text(d, "account") == text(account, "email"));
			if (device == null || !(bool)device["active"])
				return error("This device is not authorised for the account");
			device["active"] = false;
			save("devices.json", devices);
			endSessions(s => text(s, "mid") == field(req, "mid"));
			return ok("Device deauthorised");
		}

		private void endSessions(Func<JObject, bool> which)
		{
			JArray sessions = (JArray)load("sessions.json");
			foreach (JObject s in sessions.OfType<JObject>().Where(which).ToList())
				s.Remove();
			save("sessions.json", sessions);
		}

		/* user, mid, password : the account, its devices and sessions are gone */
		private string removeAccount(Request req)
		{
			JArray accounts = (JArray)load("accounts.json");
			JObject account = findBy(accounts, "id", field(req, "user"));
			if (account == null)
				return error("Account not found");
			string email = text(account, "email");
			if (text(account, "password") != passwordHash(email, field(req, "password")))
				return error("Wrong password");
			account.Remove();
			save("accounts.json", accounts);
			JArray devices = (JArray)load("devices.json");
			foreach (JObject d in devices.OfType<JObject>().Where(d => text(d, "account") == email).ToList())
				d.Remove();
			save("devices.json", devices);
			endSessions(s => text(s, "account") == email);
			return ok("Account removed");
		}

		/* id, pass : the book for the account's points; refused when they don't cover the price */
		private string buy(Request req)
		{
			JArray accounts = (JArray)load("accounts.json");
			JObject session;
			JObject account = accountOfToken(req, accounts, out session);
			if (account == null)
				return error("Session not valid");
			if (text(account, "password") != passwordHash(text(account, "email"), field(req, "pass")))
				return error("Wrong password");
			JObject book = findBy((JArray)load("books.json"), "packageId", field(req, "id"));
			if (book == null)
				return error("Book not found");
			JArray owned = (JArray)account["books"];
			if (owned.Any(b => b.ToString() == text(book, "packageId")))
				return error("The book is already owned");
			long points = (long)account["points"];
			long price = (long)book["price"];
			if (points < price)
				return error("Not enough points: the book costs " + price + ", the account has " + points);
			account["points"] = points - price;
			owned.Add(text(book, "packageId"));
			save("accounts.json", accounts);
			return ok(new JObject(new JProperty("message", "Book bought"), new JProperty("id", text(book, "packageId")), new JProperty("points", points - price)));
		}

		/* the books an account holds : those it bought and the free ones */
		private JArray heldBooks(JObject account)
		{
			JArray held = (JArray)account["books"].DeepClone();
			foreach (JObject b in books(b => (long)b["price"] == 0))
				if (!held.Any(h => h.ToString() == text(b, "packageId")))
					held.Add(text(b, "packageId"));
			return held;
		}

		private string ownedContent(Request req)
		{
			JObject session;
			JObject account = accountOfToken(req, (JArray)load("accounts.json"), out session);
			if (account == null)
				return error("Session not valid");
			return ok(new JObject(new JProperty("items", heldBooks(account))));
		}

		/* the account's deauthorised devices */
		private string restoreList(Request req)
		{
			JObject session;
			JObject account = accountOfToken(req, (JArray)load("accounts.json"), out session);
			if (account == null)
				return error("Session not valid");
			JArray list = new JArray();
			foreach (JObject d in ((JArray)load("devices.json")).OfType<JObject>().Where(d => text(d, "account") == text(account, "email") && !(bool)d["active"]))
				list.Add(new JObject(new JProperty("id", d["id"]), new JProperty("name", d["name"])));
			return ok(new JObject(new JProperty("data", list)));
		}

		/* mid (sha1 of this device's mid), nmid (id of a deauthorised device), password : this device takes the
		 * old one's place and name; the books the account holds come back */
		private string restore(Request req)
		{
			JArray accounts = (JArray)load("accounts.json");
			JObject session;
			JObject account = accountOfToken(req, accounts, out session);
			if (account == null)
				return error("Session not valid");
			string email = text(account, "email");
			if (text(account, "password") != passwordHash(email, field(req, "password")))
				return error("Wrong password");
			JArray devices = (JArray)load("devices.json");
			JObject old = devices.OfType<JObject>().FirstOrDefault(d => text(d, "id") == field(req, "nmid") && text(d, "account") == email && !(bool)d["active"]);
			JObject current = devices.OfType<JObject>().FirstOrDefault(d => text(d, "id") == field(req, "mid") && text(d, "account") == email && (bool)d["active"]);
			if (old == null || current == null)
				return error("Device not found");
			current["name"] = old["name"];
			old.Remove();
			save("devices.json", devices);
			return ok(new JObject(new JProperty("name", current["name"]), new JProperty("book_purchase", heldBooks(account))));
		}

		/* name : of the session's device */
		private string changeDeviceName(Request req)
		{
			JObject session;
			JObject account = accountOfToken(req, (JArray)load("accounts.json"), out session);
			string name = field(req, "name").Trim();
			if (account == null)
				return error("Session not valid");
			if (name == "")
				return error("The name is empty");
			JArray devices = (JArray)load("devices.json");
			JObject device = devices.OfType<JObject>().First(d => text(d, "mid") == text(session, "mid") && text(d, "account") == text(account, "email"));
			device["name"] = name;
			save("devices.json", devices);
			return ok(new JObject(new JProperty("name", name)));
		}

		/* ---------------- catalogue ---------------- */

		private JArray books(Func<JObject, bool> which)
		{
			return new JArray(((JArray)load("books.json")).OfType<JObject>().Where(which));
		}

		/* a section of books for each primary category */
		private string home(Request req)
		{
			JArray sections = new JArray();
			foreach (JObject category in load("categories.json")["primary"])
				sections.Add(new JObject(new JProperty("id", category["id"]), new JProperty("title", category["name"]),
					new JProperty("items", books(b => text(b, "category") == text(category, "id")))));
			return ok(new JObject(new JProperty("data", sections)));
		}

		private string primaryCategory(Request req)
		{
			return ok(new JObject(new JProperty("data", load("categories.json")["primary"])));
		}

		private string secondCategory(Request req)
		{
			JArray list = new JArray(load("categories.json")["second"].Where(c => text(c, "parent") == field(req, "parent")));
			return ok(new JObject(new JProperty("data", list)));
		}

		/* type : since (newest first), downloaded, viewed (most first), free, premium, "" (all) */
		private string getByType(Request req)
		{
			string type = field(req, "type");
			IEnumerable<JObject> list = ((JArray)load("books.json")).OfType<JObject>();
			if (type == "since")
				list = list.OrderByDescending(b => text(b, "release"));
			else if (type == "downloaded" || type == "viewed")
				list = list.OrderByDescending(b => (long)b[type]);
			else if (type == "free")
				list = list.Where(b => (long)b["price"] == 0);
			else if (type == "premium")
				list = list.Where(b => (long)b["price"] > 0);
			return ok(new JObject(new JProperty("items", new JArray(list))));
		}

		/* key : in the title or the author */
		private string search(Request req)
		{
			string key = field(req, "key").Trim();
			return ok(new JObject(new JProperty("items", books(b => key != "" && (text(b, "title").IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0
				|| text(b, "author").IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)))));
		}

		/* id : primary category, second (optional) : second category */
		private string getByCategory(Request req)
		{
			string second = field(req, "second");
			return ok(new JObject(new JProperty("items", books(b => text(b, "category") == field(req, "id") && (second == "" || text(b, "second") == second)))));
		}

		/* id : the book, with owned (by the session's account) and its comment count */
		private string getById(Request req)
		{
			JObject book = findBy((JArray)load("books.json"), "packageId", field(req, "id"));
			if (book == null)
				return error("Book not found");
			JObject session;
			JObject account = accountOfToken(req, (JArray)load("accounts.json"), out session);
			book["owned"] = account != null && ((JArray)account["books"]).Any(b => b.ToString() == text(book, "packageId"));
			book["comments"] = load("comments.json").Count(c => text(c, "book") == text(book, "packageId"));
			return ok(book);
		}

		private string comments(Request req)
		{
			return ok(new JObject(new JProperty("data", new JArray(load("comments.json").Where(c => text(c, "book") == field(req, "id"))))));
		}

		/* id, message : under the session's account name */
		private string submitComment(Request req)
		{
			JObject session;
			JObject account = accountOfToken(req, (JArray)load("accounts.json"), out session);
			if (account == null)
				return error("Session not valid");
			if (findBy((JArray)load("books.json"), "packageId", field(req, "id")) == null)
				return error("Book not found");
			JArray list = (JArray)load("comments.json");
			list.Add(new JObject(new JProperty("book", field(req, "id")), new JProperty("name", account["name"]),
				new JProperty("message", field(req, "message").Trim()), new JProperty("time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))));
			save("comments.json", list);
			return ok("Comment saved");
		}

		private string channels(Request req)
		{
			JArray list = new JArray();
			foreach (JObject c in (JArray)load("channels.json"))
				list.Add(new JObject(new JProperty("id", c["id"]), new JProperty("name", c["name"]), new JProperty("count", ((JArray)c["books"]).Count)));
			return ok(new JObject(new JProperty("data", list)));
		}

		/* id : the channel's books */
		private string channelBooks(Request req)
		{
			JObject channel = findBy((JArray)load("channels.json"), "id", field(req, "id"));
			if (channel == null)
				return error("Channel not found");
			List<string> ids = channel["books"].Select(b => b.ToString()).ToList();
			return ok(new JObject(new JProperty("name", channel["name"]), new JProperty("items", books(b => ids.Contains(text(b, "packageId"))))));
		}
	}
}
