/*
 * Checks how the app's local server serves book content: starter books from the obb, installed
 * packages served before it, byte ranges, availability checks, saved images, component and widget
 * storage, and page notes. Each request goes through the LocalServer helpers against the shared
 * running app. Tests of storage and notes first install a package and open it in the player,
 * because those routes act on the open book. Expected bodies come from the obb folder beside the
 * test binaries, so the server's output is compared with its real source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using and_eduplayer;
using and_eduplayer.httpops;
using HelperZone;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratalin.Tests
{
	[Collection("app")]
	public class BookContentTests
	{
		private readonly AppFixture app;
		/// <summary>
		/// The starter page as shipped, used as the expected body for whole and partial reads.
		/// </summary>
		private static readonly string PAGE1 = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "obb", "bse-player", "data", "starter001", "page1.html"));

		public BookContentTests(AppFixture app) { this.app = app; }

		/// <summary>
		/// Returns the status, the body as text and the Content-Range header, which is null when
		/// the reply has none.
		/// </summary>
		static (int status, string body, string range) read(string route, string range = null)
		{
			HttpResponseMessage response = LocalServer.send(route, null, null, range);
			return ((int)response.StatusCode, response.Content.ReadAsStringAsync().Result, response.Content.Headers.ContentRange?.ToString());
		}

		[Fact]
		public void starterBookFilesComeFromTheObbAndItsManifestIsAdapted()
		{
			// A cache-busting query is ignored when finding the file, and a full read carries no
			// Content-Range.
			Assert.Equal((200, PAGE1, (string)null), read("bse-player/data/starter001/page1.html?_=77"));

			var manifest = read("bse-player/data/starter001/starter001-manifest.json");
			JObject json = JObject.Parse(manifest.body);
			// The manifest's relative cover becomes an absolute URL on the local server.
			Assert.Equal("http://localhost:13131/bse-player/data/starter001/cover.png", (string)json["screenshot"]);
			// Obb books are reported as not deletable, unlike the installed package below.
			Assert.False((bool)json["delete"]);
			Assert.Equal("Latihan", (string)json["chapter"]["2"]);

			Assert.Equal(400, read("bse-player/data/starter001/missing.html").status);
			// An encoded dot-dot segment gets the same 400 as a missing file.
			Assert.Equal(400, read("bse-player/data/starter001/%2E%2E/x.html").status);
		}

		[Fact]
		public void rangesGiveTheAskedBytes()
		{
			// Both ends are inclusive: bytes=10-19 gives ten bytes starting at offset 10.
			Assert.Equal((206, PAGE1.Substring(10, 10), "bytes 10-19/" + PAGE1.Length), read("bse-player/data/starter001/page1.html", "bytes=10-19"));
			// An open end runs to the last byte.
			Assert.Equal((206, PAGE1.Substring(200), "bytes 200-" + (PAGE1.Length - 1) + "/" + PAGE1.Length), read("bse-player/data/starter001/page1.html", "bytes=200-"));
			// A suffix range takes the last 8 bytes.
			Assert.Equal((206, PAGE1.Substring(PAGE1.Length - 8), "bytes " + (PAGE1.Length - 8) + "-" + (PAGE1.Length - 1) + "/" + PAGE1.Length), read("bse-player/data/starter001/page1.html", "bytes=-8"));
			// A suffix longer than the file is clipped to the whole file but is still answered
			// with 206.
			Assert.Equal((206, PAGE1, "bytes 0-" + (PAGE1.Length - 1) + "/" + PAGE1.Length), read("bse-player/data/starter001/page1.html", "bytes=-5000"));
		}

		[Fact]
		public void installedPackageServesItsFilesBeforeTheObb()
		{
			// Byte i is i*7 mod 251. The pattern's period of 251 does not divide 256 KiB, so a
			// chunk copied from the wrong buffer would show.
			byte[] large = Enumerable.Range(0, 700000).Select(i => (byte)(i * 7 % 251)).ToArray();
			LocalServer.installPackage(app, "pkgbook", "Buku Paket", new Dictionary<string, byte[]> { { "page1.html", Encoding.UTF8.GetBytes("<p>paket satu</p>") }, { "video.bin", large } });

			// Served from the installed package, with the query ignored.
			Assert.Equal((200, "<p>paket satu</p>", (string)null), read("bse-player/data/pkgbook/page1.html?v=2"));
			// Offsets 3 to 7 of "<p>paket satu</p>" are "paket", and 17 is the page's full length.
			Assert.Equal((206, "paket", "bytes 3-7/17"), read("bse-player/data/pkgbook/page1.html", "bytes=3-7"));
			// a range of several buffers (256 KiB each)
			HttpResponseMessage ranged = LocalServer.send("bse-player/data/pkgbook/video.bin", null, null, "bytes=1000-650999");
			// Offsets 1000 to 650999 are 650000 bytes, crossing three 262144-byte buffers (262144,
			// 262144, then 125712), and the whole slice must match.
			Assert.Equal(large.Skip(1000).Take(650000).ToArray(), ranged.Content.ReadAsByteArrayAsync().Result);
			JObject manifest = JObject.Parse(read("bse-player/data/pkgbook/pkgbook-manifest.json").body);
			// Installed packages are deletable.
			Assert.True((bool)manifest["delete"]);
			Assert.Equal("http://localhost:13131/bse-player/data/pkgbook/cover.png", (string)manifest["screenshot"]);
		}

		[Fact]
		public void availabilityCheckAnswersOkForReadyDataAndQueuesTheRest()
		{
			// a store widget package of version 2, as the resource fetcher installs it
			Java.IO.File widget = HelperAndroid.getWidgetComponentFromStore("wquiz");
			// The zip is encrypted with the component's password and holds only a manifest
			// declaring version 2.
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(widget.AbsolutePath))) {
				zip.Password = HelperAndroid.getPasswordForComponentLib("wquiz");
				zip.PutNextEntry(new ZipEntry("wquiz/manifest.json"));
				byte[] data = Encoding.UTF8.GetBytes("{\"version\":\"2\"}");
				zip.Write(data, 0, data.Length);
			}
			string check = "bse-player/data/starter001/component/widgets/wquiz/index.html?src=cek&type=widget&job=j1&ver=";
			// The stored version 2 satisfies a request for version 2; a request for 3 fails with
			// 500.
			Assert.Equal((200, "OK", (string)null), read(check + "2"));
			Assert.Equal(500, read(check + "3").status);

			// audio of a store book: ready once its resource package and its decoded cache are there
			LocalServer.installPackage(app, "avbook", "Buku Suara", new Dictionary<string, byte[]>());
			string audio = "bse-player/data/avbook/audio/a1.ogg?src=cek&type=audio&job=j2";
			// Fails while neither the resource file nor the decoded cache file exists.
			Assert.Equal(500, read(audio).status);
			File.WriteAllBytes(HelperAndroid.getContentPackageStoreResource("avbook", "a1.ogg").AbsolutePath, new byte[] { 1 });
			// The cache file name is the current cache prefix plus the MD5 of the route path
			// without its query.
			File.WriteAllBytes(new Java.IO.File(HelperAndroid.getActionDirInTemp(app.MAIN), HelperGeneral.CACHE_PREFIX_VERSION_CURRENT + HelperAndroid.HelperCrypto.hashMD5("bse-player/data/avbook/audio/a1.ogg")).AbsolutePath, new byte[] { 1 });
			// Answers OK once both files exist.
			Assert.Equal((200, "OK", (string)null), read(audio));
		}

		[Fact]
		public void savedImageIsWrittenWhereTheUserPicks()
		{
			// Starts with the JPEG start-of-image marker FF D8.
			byte[] image = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
			// The data field is the image marker followed by the base64 bytes, and the reply is
			// the chosen file name.
			string name = LocalServer.text("bse-player/save-image", null, new Dictionary<string, string> { { "data", HelperGeneral.BASE64_IMG_MARKER + Convert.ToBase64String(image) } });
			// The name is a fixed word, eight digits, six digits and then .jpg.
			Assert.Matches("^(gambar|image)_\\d{8}_\\d{6}\\.jpg$", name);

			string picked = Path.Combine(app.DEVICE, "external", "Documents", name);
			// The file lands in the device's external Documents folder. The test waits for its
			// full length, not mere existence, so a partly written file does not fail the
			// comparison.
			AppFixture.waitFor(() => File.Exists(picked) && File.ReadAllBytes(picked).Length == image.Length, "the saved image");
			Assert.Equal(image, File.ReadAllBytes(picked));
			// A form without the data field is answered with 500.
			Assert.Equal(500, LocalServer.send("bse-player/save-image", null, new FormUrlEncodedContent(new Dictionary<string, string> { { "other", "x" } })).StatusCode == System.Net.HttpStatusCode.InternalServerError ? 500 : 0);
		}

		[Fact]
		public void componentStorageSavesListsReadsAndDeletesItems()
		{
			LocalServer.installPackage(app, "stbook", "Buku Simpan", new Dictionary<string, byte[]>());
			// Storage routes act on the book that is open in the player.
			LocalServer.openInPlayer("stbook");

			// An empty update_uid creates a new item. The reply is a JSON array whose first
			// element carries the new uid.
			string saved = LocalServer.text("bse-player/storagesys/utfsaveitem", null, new Dictionary<string, string> { { "component_id", "quiz" }, { "type", "answer" }, { "info", "try 1" }, { "update_uid", "" }, { "core_data", "jawaban A" } });
			string uid = (string)JArray.Parse(saved)[0]["uid"];
			Assert.Equal("jawaban A", LocalServer.text("bse-player/storagesys/getitem", null, new Dictionary<string, string> { { "uid", uid } }));

			// The binary item goes as multipart form data, with is_binary set and core_data sent
			// as a file part.
			MultipartFormDataContent form = new MultipartFormDataContent();
			form.Add(new StringContent("quiz"), "component_id");
			form.Add(new StringContent("true"), "is_binary");
			form.Add(new StringContent("drawing"), "type");
			form.Add(new StringContent("sketch"), "info");
			form.Add(new StringContent(""), "update_uid");
			form.Add(new ByteArrayContent(new byte[] { 0, 1, 2, 250 }), "core_data", "sketch.bin");
			HttpResponseMessage binary = LocalServer.send("bse-player/storagesys/saveitem", null, form);
			Assert.Equal(200, (int)binary.StatusCode);
			JObject item = (JObject)JArray.Parse(binary.Content.ReadAsStringAsync().Result)[0];
			Assert.True((bool)item["binary"]);
			// getitem returns the stored bytes unchanged, including 250, which is above the ASCII
			// range.
			Assert.Equal(new byte[] { 0, 1, 2, 250 }, LocalServer.send("bse-player/storagesys/getitem", null, new FormUrlEncodedContent(new Dictionary<string, string> { { "uid", (string)item["uid"] } })).Content.ReadAsByteArrayAsync().Result);

			// a text item saved again with quotes in its info and empty text
			string resaved = LocalServer.text("bse-player/storagesys/saveitem", null, new Dictionary<string, string> { { "component_id", "quiz" }, { "is_binary", "false" }, { "type", "answer" }, { "info", "try \"2\"" }, { "update_uid", uid }, { "core_data", "" } });
			// The quotes come back intact through the JSON reply.
			Assert.Equal("try \"2\"", (string)JArray.Parse(resaved)[0]["info"]);
			Assert.Equal("", LocalServer.text("bse-player/storagesys/getitem", null, new Dictionary<string, string> { { "uid", uid } }));

			JArray list = JArray.Parse(LocalServer.text("bse-player/storagesys/getlist", null, new Dictionary<string, string> { { "component_id", "quiz" }, { "filter", "" } }));
			// Both lists are sorted before comparing, so the test does not depend on list order.
			Assert.Equal(new[] { "answer", "drawing" }, list.Select(i => (string)i["type"]).OrderBy(t => t));
			Assert.Equal(new[] { "sketch", "try \"2\"" }, list.Select(i => (string)i["info"]).OrderBy(t => t));

			Assert.Equal("OK", LocalServer.text("bse-player/storagesys/delitem", null, new Dictionary<string, string> { { "uid", uid } }));
			// Only the drawing remains.
			Assert.Single(JArray.Parse(LocalServer.text("bse-player/storagesys/getlist", null, new Dictionary<string, string> { { "component_id", "quiz" }, { "filter", "" } })));
			// Reading a deleted uid fails with 500.
			Assert.Equal(500, (int)LocalServer.send("bse-player/storagesys/getitem", null, new FormUrlEncodedContent(new Dictionary<string, string> { { "uid", uid } })).StatusCode);
		}

		[Fact]
		public void widgetStorageOfTheOpenBookIsReadFromItsPackage()
		{
			// the book's stored widget data: an inner zip under <book>/str/, as the designer packs it
			string bagID = HelperAndroid.HelperCrypto.hashSHA1("w7" + "level.json");
			// The reversed base password feeds both the entry name and the package path below.
			string reversedBase = HelperGeneral.Reverse(HTTPComponentStorageAPI.RUNTIME_COMPONENT_BASE_PASSWORD);
			MemoryStream inner = new MemoryStream();
			using (ZipOutputStream zip = new ZipOutputStream(inner)) {
				// Keeps the MemoryStream open after the zip is disposed, so inner.ToArray() can
				// still read it.
				zip.IsStreamOwner = false;
				// The inner zip is encrypted with the password derived from the bag ID.
				zip.Password = HTTPComponentStorageAPI.getPasswordForComponentRuntimeResource(bagID);
				// The entry name is the SHA-512 of the bag ID joined to the SHA-1 of the reversed
				// base.
				zip.PutNextEntry(new ZipEntry(HelperAndroid.HelperCrypto.hashSHA512(bagID + HelperAndroid.HelperCrypto.hashSHA1(reversedBase))));
				byte[] data = Encoding.UTF8.GetBytes("{\"level\":3}");
				zip.Write(data, 0, data.Length);
			}
			// The path under str/ hashes the file name before the widget ID, the reverse of the
			// bag ID's order.
			LocalServer.installPackage(app, "wsbook", "Buku Widget", new Dictionary<string, byte[]> { { "str/" + HelperAndroid.HelperCrypto.hashMD5("level.json" + "w7" + reversedBase), inner.ToArray() } });
			LocalServer.openInPlayer("wsbook");

			Assert.Equal("{\"level\":3}", LocalServer.text("bse-player/get-local-storage", null, new Dictionary<string, string> { { "id", "w7" }, { "filename", "level.json" } }));
			// Another file name of the same widget has no entry and fails with 500.
			Assert.Equal(500, (int)LocalServer.send("bse-player/get-local-storage", null, new FormUrlEncodedContent(new Dictionary<string, string> { { "id", "w7" }, { "filename", "other.json" } })).StatusCode);
		}

		[Fact]
		public void pageNotesOfTheOpenBookAreAddedListedChangedAndDeleted()
		{
			LocalServer.openInPlayer("starter001");
			Dictionary<string, string> keys = LocalServer.playerHeaders();
			// Asked with the engine headers instead of the player headers, the notes list fails
			// with 500.
			Assert.Equal(500, (int)LocalServer.send("bse-player/notes/all.php", LocalServer.engineHeaders(app)).StatusCode);

			Assert.Equal("{\"status\":\"ok\"}", LocalServer.text("bse-player/notes/insert.php", keys, new Dictionary<string, string> { { "x", "10" }, { "y", "20" }, { "title", "Catatan" }, { "data", "isi \"satu\"" }, { "type", "text" }, { "page", "1" } }));
			// A note whose type is blank is refused with 500.
			Assert.Equal(500, (int)LocalServer.send("bse-player/notes/insert.php", keys, new FormUrlEncodedContent(new Dictionary<string, string> { { "x", "1" }, { "y", "1" }, { "title", "t" }, { "data", "d" }, { "type", " " }, { "page", "1" } })).StatusCode);

			JObject all = JObject.Parse(LocalServer.text("bse-player/notes/all.php", keys));
			// Notes are grouped per page, and the first group holds page 1.
			JToken note = all["items"][0]["notes"].Single(n => (string)n["title"] == "Catatan");
			string id = (string)note["id"];
			Assert.Equal(1, (int)all["items"][0]["page"]);
			Assert.Equal(10, (int)note["coordinate"]["x"]);
			// The cache-busting _ parameter is ignored.
			Assert.Contains(id, LocalServer.text("bse-player/notes/page.php?page=1&_=9", keys));
			// A page without notes answers an empty list, not an error.
			Assert.Equal("{\"status\":\"ok\",\"page\":2,\"notes\":[]}", LocalServer.text("bse-player/notes/page.php?page=2", keys));
			Assert.Equal("isi \"satu\"", (string)JObject.Parse(LocalServer.text("bse-player/notes/detail.php?id=" + id + "&_=9", keys))["data"]);

			Assert.Equal("{\"status\":\"ok\"}", LocalServer.text("bse-player/notes/update.php", keys, new Dictionary<string, string> { { "id", id }, { "title", "Baru" }, { "data", "dua" }, { "type", "text" } }));
			// The detail read shows the updated title.
			Assert.Equal("Baru", (string)JObject.Parse(LocalServer.text("bse-player/notes/detail.php?id=" + id, keys))["title"]);
			Assert.Equal("{\"status\":\"ok\"}", LocalServer.text("bse-player/notes/delete.php", keys, new Dictionary<string, string> { { "id", id } }));
			// After delete, the ID no longer appears anywhere in the full list.
			Assert.DoesNotContain(id, LocalServer.text("bse-player/notes/all.php", keys));

			// Adds a note on page 2 so that delete-all has something to clear.
			LocalServer.text("bse-player/notes/insert.php", keys, new Dictionary<string, string> { { "x", "1" }, { "y", "2" }, { "title", "t" }, { "data", "d" }, { "type", "text" }, { "page", "2" } });
			Assert.Equal("{\"status\":\"ok\"}", LocalServer.text("bse-player/notes/delete-all.php", keys));
			// Delete-all leaves an empty items array.
			Assert.Equal("{\"status\":\"ok\",\"items\":[]}", LocalServer.text("bse-player/notes/all.php", keys));
		}
	}
}
