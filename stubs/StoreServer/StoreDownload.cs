// Stand-in for the store server: its download routes (book packages, audio and video resources, widget components), built from the data folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using HelperZone;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
	/// <summary>
	/// bseloader/webstore_http_download/h/mid/account/book/file/6[/player version] and
	/// bseloader/comp_http_download/h/mid/account/version/file/6 : the file is read from the data folder's
	/// books/[id]/ (the book's package, its store manifest, one package per file under audio/ and video/) and
	/// widgets/[id]/ (a component package), zipped under the passwords the app derives, once, into the state
	/// folder's packages/ (again when a data file is newer), so that a Range request resumes the same bytes.
	/// Headers : eduname (author), eduver (version), edulimit (rental days) of the book.
	/// </summary>
	public partial class Store
	{
		private const string DOWNLOAD_ROUTE = "/bseloader/webstore_http_download/";
		private const string COMPONENT_ROUTE = "/bseloader/comp_http_download/";

		/* the app's package password, written from its formula : sha1(md5(piece) + sha1(prefix)) + sum^2 */
		private static string packagePassword(string id, bool component = false)
		{
			string prefix, piece;
			int counter;
			if (component)
				HelperEduStore.getPasswordComponentForLib(id, out prefix, out counter, out piece);
			else
				HelperEduStore.getPasswordComponentForPackage(id, out prefix, out counter, out piece);
			return StoreProtocol.sha1(StoreProtocol.md5(piece) + StoreProtocol.sha1(prefix)) + (counter * counter).ToString();
		}

		/* true when the request is a download : answered here */
		private bool download(HttpListenerContext ctx, Request req, int protocol, string nonce)
		{
			string p = req.path.ToLowerInvariant();
			bool component = p.StartsWith(COMPONENT_ROUTE);
			if (!component && !p.StartsWith(DOWNLOAD_ROUTE))
				return false;
			int status = 200;
			string error = null;
			try {
				string[] parts = req.path.Substring((component ? COMPONENT_ROUTE : DOWNLOAD_ROUTE).Length).Split('/', StringSplitOptions.RemoveEmptyEntries)
					.Select(HelperHTTP.decodeHTTPRequest).ToArray();
				string file, bookId;
				JObject book;
				lock (dataLock)
					error = entitled(parts, component, out file, out bookId, out book);
				if (error == null) {
					string package = packageFile(file, bookId, component);
					if (package == null) {
						status = 404;
						error = "no such file";
					} else {
						ctx.Response.Headers[HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY] = StoreProtocol.replyHeader(protocol, nonce);
						ctx.Response.Headers[HelperWebEduPattern.HTTP_HEADER_EDU_ACCOUT_NAME] = book == null ? "" : text(book, "author");
						ctx.Response.Headers[HelperWebEduPattern.HTTP_HEADER_EDU_VERSION_CONTROL] = book == null ? "0" : text(book, "version");
						ctx.Response.Headers[HelperWebEduPattern.HTTP_HEADER_EDU_RENTAL_LIMIT_DAY] = book == null ? "0" : text(book, "rental");
						status = sendFile(ctx, package);
					}
				} else
					status = 403;
			} catch (Exception ex) {
				status = 500;
				error = ex.Message;
				Console.WriteLine("Store server error: " + ex);
			}
			Console.WriteLine("Store server: " + req.method + " " + req.path + " -> " + status);
			if (error != null) {
				byte[] data = Encoding.UTF8.GetBytes(error);
				ctx.Response.StatusCode = status;
				ctx.Response.ContentLength64 = data.Length;
				ctx.Response.OutputStream.Write(data, 0, data.Length);
			}
			ctx.Response.Close();
			return true;
		}

		/* the URL's keys as the app builds them; null when the session's account may have the file, else why not */
		private string entitled(string[] parts, bool component, out string file, out string bookId, out JObject book)
		{
			file = bookId = null;
			book = null;
			if (parts.Length < 6 || parts[5] != HelperEduStore.MARKET_APP_TYPE_MOBILE.ToString())
				return "bad request";
			string h = parts[0];
			string mid = StoreProtocol.decrypt(StoreProtocol.md5(HelperGeneral.Reverse(HelperEduStore.CLIENT_STATIC_KEY) + HelperEduStore.SERVER_STATIC_KEY + HelperGeneral.Reverse(h)), parts[1]);
			JObject session = ((JArray)load("sessions.json")).OfType<JObject>().LastOrDefault(s => text(s, "mid") == mid);
			if (session == null)
				return "unknown device";
			string dynamic = text(session, "dynamic");
			string accountId = StoreProtocol.decrypt(HelperGeneral.Reverse(StoreProtocol.md5(StoreProtocol.md5(h + dynamic) + StoreProtocol.md5(HelperGeneral.Reverse(mid + h)))), parts[2]);
			JObject account = findBy((JArray)load("accounts.json"), "id", accountId);
			if (account == null || text(account, "email") != text(session, "account"))
				return "session not valid";
			string target = StoreProtocol.decrypt(StoreProtocol.md5(StoreProtocol.md5(HelperGeneral.Reverse(dynamic + mid + accountId)) + StoreProtocol.md5(h) + parts[1] + parts[2]), parts[3]);
			if (StoreProtocol.md5(accountId + target + mid) != h)
				return "bad request";
			file = StoreProtocol.decrypt(StoreProtocol.md5(target + HelperGeneral.Reverse(dynamic)), parts[4]);
			if (component)
				return null;
			bookId = target;
			book = findBy((JArray)load("books.json"), "packageId", target);
			if (book == null)
				return "book not found";
			/* a book with a sample : its store manifest and its sample package for anyone signed in */
			if ((bool)book["sample"] && (file == target + HelperEduStore.MARKET_CONTENT_MANIFEST_PACKAGE || file == target + HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX + HelperEduStore.MARKET_EXTENSION_PACKAGE))
				return null;
			return heldBooks(account).Any(b => b.ToString() == target) ? null : "the book is not owned";
		}

		/* the cached package of a file name the app asks for, built when missing or older than its data; null when no data makes it */
		private string packageFile(string file, string bookId, bool component)
		{
			string books = Path.Combine(dataDir, "books");
			string cache = Path.Combine(stateDir, "packages");
			Directory.CreateDirectory(cache);
			if (component) {
				string widget = Directory.Exists(Path.Combine(dataDir, "widgets")) ? Directory.GetDirectories(Path.Combine(dataDir, "widgets"))
					.FirstOrDefault(d => StoreProtocol.sha1(Path.GetFileName(d)) + HelperEduStore.COMPONENT_EXTENSION_PACKAGE == file) : null;
				if (widget == null)
					return null;
				string id = Path.GetFileName(widget);
				return cached(Path.Combine(cache, file), widget, () => zip(Path.Combine(cache, file), packagePassword(id, true),
					Directory.GetFiles(widget, "*", SearchOption.AllDirectories).ToDictionary(f => id + "/" + Path.GetRelativePath(widget, f).Replace('\\', '/'), f => f)));
			}
			if (file == HelperEduStore.MARKET_EXTENSION_PACKAGE || file.IndexOf('/') >= 0 || file.IndexOf("..") >= 0)
				return null;
			string folder = Path.Combine(books, bookId);
			string contentId = file.Substring(0, Math.Max(0, file.Length - HelperEduStore.MARKET_EXTENSION_PACKAGE.Length));
			if (file.EndsWith(HelperEduStore.MARKET_EXTENSION_PACKAGE) && (contentId == bookId || contentId == bookId + HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX)) {
				/* the book (or its sample, from books/[id]-SAMPLE/) : id/... without its audio and video */
				string source = Path.Combine(books, contentId);
				if (!Directory.Exists(source))
					return null;
				return cached(Path.Combine(cache, file), source, () => zip(Path.Combine(cache, file), packagePassword(contentId),
					Directory.GetFiles(source, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(source, f).Replace('\\', '/'))
						.Where(f => !f.StartsWith(HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO + "/") && !f.StartsWith(HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO + "/"))
						.ToDictionary(f => contentId + "/" + f, f => Path.Combine(source, f))));
			}
			if (!Directory.Exists(folder))
				return null;
			if (file == bookId + HelperEduStore.MARKET_CONTENT_MANIFEST_PACKAGE)
				return storeManifest(folder, bookId, cache);
			string prefix = bookId + HelperEduStore.EM_PUB_COMBINER_RESOURCE;
			if (!file.StartsWith(prefix))
				return null;
			/* one audio or video file : its package holds the file under its own name */
			string resource = file.Substring(prefix.Length);
			string media = new[] { HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO, HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO }
				.Select(m => Path.Combine(folder, m, resource)).FirstOrDefault(File.Exists);
			if (media == null)
				return null;
			return cached(Path.Combine(cache, file), media, () => zip(Path.Combine(cache, file), packagePassword(file), new System.Collections.Generic.Dictionary<string, string> { { resource, media } }));
		}

		/* the store manifest (.edumf) : the XML the downloader reads, with the sizes of the packages, zipped under the manifest password */
		private string storeManifest(string folder, string bookId, string cache)
		{
			string target = Path.Combine(cache, bookId + HelperEduStore.MARKET_CONTENT_MANIFEST_PACKAGE);
			string content = packageFile(bookId + HelperEduStore.MARKET_EXTENSION_PACKAGE, bookId, false);
			return cached(target, folder, () => {
				XElement subcontent = new XElement(HelperEduStore.EDU_XML_ATTR_SUBC);
				long all = new FileInfo(content).Length;
				int count = 0;
				foreach (string media in new[] { HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO, HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO }.Select(m => Path.Combine(folder, m)).Where(Directory.Exists)) {
					foreach (string f in Directory.GetFiles(media).OrderBy(f => f)) {
						string name = bookId + HelperEduStore.EM_PUB_COMBINER_RESOURCE + Path.GetFileName(f);
						long size = new FileInfo(packageFile(name, bookId, false)).Length;
						all += size;
						count++;
						subcontent.Add(new XElement(HelperEduStore.EDU_XML_ATTR_SUBC_PREFIX_ITEM + count,
							new XElement(HelperEduStore.EDU_XML_ATTR_SUBC_ITEM_NAME, name), new XElement(HelperEduStore.EDU_XML_ATTR_SUBC_ITEM_SIZE, size)));
					}
				}
				JObject manifest = JObject.Parse(File.ReadAllText(Path.Combine(folder, bookId + HelperContent.CONTENT_MANIFEST_POSTFIX_PATTERN)));
				XElement xml = new XElement(HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_ROOT,
					/* the downloader takes only the desktop app type here */
					new XElement(HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_APPTYPE_NODE, HelperEduStore.MARKET_APP_TYPE_DESKTOP),
					new XElement(HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_VERSION_NODE, HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_VERSION),
					new XElement(HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_PACKAGE_FILE, bookId),
					new XElement(HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_ALL_SIZE, all),
					new XElement(HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_ATTRIBUTE_NODE,
						new XElement(HelperEduStore.EDU_XML_ATTR_CONTENT_VERSION, text(manifest, "version")),
						new XElement(HelperEduStore.EDU_XML_ATTR_ID, bookId),
						new XElement(HelperEduStore.EDU_XML_ATTR_TITLE, text(manifest, "title")),
						new XElement(HelperEduStore.EDU_XML_ATTR_DATA, bookId),
						new XElement(HelperEduStore.EDU_XML_ATTR_ADMIN_SECONDARY_ID, bookId),
						new XElement(HelperEduStore.EDU_XML_ATTR_DATA_SIZE, new FileInfo(content).Length),
						new XElement(HelperEduStore.EDU_XML_ATTR_SUB_CONTENT_COUNT, count),
						subcontent));
				string password = packagePassword(bookId);
				string entry = sha512(HelperEduStore.EM_PUB_EDU_MANIFEST_PREFIX + bookId + password);
				string path = Path.Combine(cache, entry);
				File.WriteAllText(path, xml.ToString());
				zip(target, packagePassword(StoreProtocol.sha1(HelperEduStore.EM_PUB_EDU_MANIFEST_PREFIX + StoreProtocol.sha1(bookId) + password)),
					new System.Collections.Generic.Dictionary<string, string> { { entry, path } });
				File.Delete(path);
			}, content);
		}

		private static string sha512(string data) { return Convert.ToHexString(System.Security.Cryptography.SHA512.HashData(Encoding.UTF8.GetBytes(data))).ToLowerInvariant(); }

		/* the package at target, (re)built when it is missing or older than the source (a file or folder, or the extra file) */
		private string cached(string target, string source, Action build, string extra = null)
		{
			lock (dataLock) {
				DateTime newest = Directory.Exists(source) ? Directory.GetFiles(source, "*", SearchOption.AllDirectories).Select(File.GetLastWriteTimeUtc).Append(Directory.GetLastWriteTimeUtc(source)).Max()
					: File.GetLastWriteTimeUtc(source);
				if (extra != null && File.GetLastWriteTimeUtc(extra) > newest)
					newest = File.GetLastWriteTimeUtc(extra);
				if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < newest)
					build();
			}
			return target;
		}

		private static void zip(string target, string password, System.Collections.Generic.Dictionary<string, string> entries)
		{
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(target + ".part"))) {
				zip.Password = password;
				foreach (var entry in entries.OrderBy(e => e.Key)) {
					zip.PutNextEntry(new ZipEntry(entry.Key));
					byte[] data = File.ReadAllBytes(entry.Value);
					zip.Write(data, 0, data.Length);
				}
			}
			File.Move(target + ".part", target, true);
		}

		/* the file, or with Range: bytes=N- (or N-M) the rest from N : 206 with its Content-Range, 416 past the end */
		private static int sendFile(HttpListenerContext ctx, string path)
		{
			byte[] data = File.ReadAllBytes(path);
			long from = 0, to = data.Length - 1;
			string range = ctx.Request.Headers["Range"];
			int status = 200;
			if (range != null && range.StartsWith("bytes=")) {
				string[] ends = range.Substring(6).Split('-');
				from = long.Parse(ends[0]);
				if (ends.Length > 1 && ends[1] != "")
					to = Math.Min(to, long.Parse(ends[1]));
				if (from >= data.Length) {
					ctx.Response.StatusCode = 416;
					ctx.Response.AddHeader("Content-Range", "bytes */" + data.Length);
					ctx.Response.ContentLength64 = 0;
					return 416;
				}
				status = 206;
				ctx.Response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + data.Length);
			}
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/octet-stream";
			ctx.Response.ContentLength64 = to - from + 1;
			ctx.Response.OutputStream.Write(data, (int)from, (int)(to - from + 1));
			return status;
		}
	}
}
