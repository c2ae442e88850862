/*
 * Unit tests of the HelperZone classes, run directly in the test process without the app fixture.
 * They cover config XML round trips and interop, market login state and the connection lock,
 * marking of store JSON, language packs, HTTP encoding and MIME helpers, and content manifest
 * rewriting. None of these classes joins the app collection, so xUnit may run them alongside it.
 * Each test builds its own ConfigBase or input strings, so no state passes between tests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using HelperZone;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratalin.Tests
{
	public class ConfigBaseTests
	{
		/// <summary>
		/// Builds a config that counts as logged in: a fresh system ID, an account, a token started
		/// now and market attributes. The display name holds &amp;, &lt; and &gt; to test XML
		/// escaping.
		/// </summary>
		static ConfigBase loggedIn()
		{
			ConfigBase cfg = new ConfigBase();
			cfg.genNewSystemID();
			cfg.accountEdu = "reader@example.org";
			cfg.tokenAccount = "tok";
			cfg.tokenStartLive = DateTime.Now.Ticks;
			cfg.edumarketConfig.accountAttrId = "7";
			cfg.edumarketConfig.accountAttrName = "Tom & Jerry <school>";
			cfg.edumarketConfig.dynamicServerID = "srv1";
			cfg.edumarketConfig.deviceAttrname = "tablet";
			cfg.langUsed = HelperLangpack.LANGUAGE_SYSTEM_ENGLISH;
			return cfg;
		}

		[Fact]
		public void configFileIsWrittenAndReadBack()
		{
			ConfigBase cfg = loggedIn();
			ConfigBase read = new ConfigBase();
			/* a new device has not agreed to the store's EULA; the agreement is kept in the file */
			Assert.False(read.eulaMarketAgree);
			// Set after read was created, so read can only get true through the file.
			cfg.eulaMarketAgree = true;

			// The bytes are decoded as UTF-8 and parsed back, as a saved file would be.
			Assert.True(read.validateConfigFile(XElement.Parse(System.Text.Encoding.UTF8.GetString(cfg.getXMLConfigByte()))));
			Assert.Equal(cfg.systemID, read.systemID);
			Assert.True(read.eulaMarketAgree);
			Assert.Equal("reader@example.org", read.accountEdu);
			// The escaped characters come back as written.
			Assert.Equal("Tom & Jerry <school>", read.edumarketConfig.accountAttrName);
			Assert.Equal(cfg.tokenStartLive, read.tokenStartLive);
			Assert.Equal(HelperLangpack.LANGUAGE_SYSTEM_ENGLISH, read.langUsed);
			// The database name is derived from the system ID.
			Assert.Equal("edudb_" + cfg.systemID, read.getDBFilenamebase());
		}

		[Fact]
		public void configFileRefusesWrongRootAndBadValues()
		{
			ConfigBase cfg = new ConfigBase();
			// A wrong root is rejected without touching any field, so the account stays empty.
			Assert.False(cfg.validateConfigFile(XElement.Parse("<other><account>x</account></other>")));
			Assert.Equal("", cfg.accountEdu);
			// Bad values throw instead of returning false: an unknown language code, and a token
			// stamp that is not a number.
			Assert.ThrowsAny<Exception>(() => cfg.validateConfigFile(XElement.Parse("<config><lang>XX</lang></config>")));
			Assert.ThrowsAny<Exception>(() => cfg.validateConfigFile(XElement.Parse("<config><atok_stamp>soon</atok_stamp></config>")));
		}

		[Fact]
		public void deauthorizeKeepsTheDeviceIdentity()
		{
			ConfigBase cfg = loggedIn();
			string system = cfg.systemID;
			// Clears the account, the token and the server ID, but keeps the system ID and the
			// language.
			cfg.deauthorizeData();
			Assert.Equal("", cfg.accountEdu);
			Assert.Equal("", cfg.tokenAccount);
			Assert.Equal("", cfg.edumarketConfig.dynamicServerID);
			Assert.Equal(system, cfg.systemID);
			Assert.Equal(HelperLangpack.LANGUAGE_SYSTEM_ENGLISH, cfg.langUsed);
		}

		[Fact]
		public void devInteropXmlCarriesBothConfigsToAnotherScreen()
		{
			ConfigBase cfg = loggedIn();
			cfg.edumarketConfig.lastEduURL = "http://127.0.0.1/main/c_detail/?a=1&b=2";
			cfg.openedPlayerID = "book1";

			// The second config is built only from the two interop XML strings.
			ConfigBase other = new ConfigBase(cfg.getXMLDevInterop(), cfg.edumarketConfig.getXMLDevInterop());

			Assert.Equal(cfg.systemID, other.systemID);
			Assert.Equal("reader@example.org", other.accountEdu);
			Assert.Equal("book1", other.openedPlayerID);
			Assert.Equal("http://127.0.0.1/main/c_detail/?a=1&b=2", other.edumarketConfig.lastEduURL);
			Assert.Equal("Tom & Jerry <school>", other.edumarketConfig.accountAttrName);
			// The fresh token and the server ID carry over, so the copy counts as inside the
			// market.
			Assert.True(other.edumarketConfig.hasEnterMarket);
		}

		[Fact]
		public void generatedIdsUseTheSecurityAlphabet()
		{
			ConfigBase cfg = new ConfigBase();
			// Two calls in a row must differ.
			string a = cfg.genRandomID(), b = cfg.genRandomID();
			Assert.NotEqual(a, b);
			// Only these ten characters may appear.
			Assert.Matches("^[ACL3XFQ7VJ]+$", a);
			// midEdu begins with the given prefix.
			cfg.midEduFromAccount("reader@example.org", "AND");
			Assert.StartsWith("AND", cfg.midEdu);
		}
	}

	public class EduMarketConfigTests
	{
		/// <summary>
		/// tokenStart is in ticks, and its age is checked against LIMIT_TOKEN_SECONDS.
		/// </summary>
		static ConfigBase loggedIn(long tokenStart)
		{
			ConfigBase cfg = new ConfigBase();
			cfg.accountEdu = "reader@example.org";
			cfg.tokenAccount = "tok";
			cfg.tokenStartLive = tokenStart;
			cfg.edumarketConfig.accountAttrId = "7";
			cfg.edumarketConfig.accountAttrName = "Reader";
			cfg.edumarketConfig.dynamicServerID = "srv1";
			return cfg;
		}

		[Fact]
		public void tokenOlderThanItsLimitLeavesTheMarket()
		{
			Assert.True(loggedIn(DateTime.Now.Ticks).edumarketConfig.hasEnterMarket);
			// Sixty seconds past the limit, well clear of timing edges.
			long tooOld = DateTime.Now.AddSeconds(-(ConfigBase.LIMIT_TOKEN_SECONDS + 60)).Ticks;
			Assert.False(loggedIn(tooOld).edumarketConfig.hasEnterMarket);

			ConfigBase noServer = loggedIn(DateTime.Now.Ticks);
			// A server ID of only whitespace counts as missing.
			noServer.edumarketConfig.dynamicServerID = " ";
			Assert.False(noServer.edumarketConfig.hasEnterMarket);
		}

		[Fact]
		public void connectionLockAdmitsOneHolderAtATime()
		{
			EduMarketConfig market = new ConfigBase().edumarketConfig;
			int inside = 0, most = 0;
			object guard = new object();

			// The test takes the lock first, so all three tasks must block.
			market.getDratalinConnectionLock(true);
			Task[] waiters = new Task[3];
			for (int i = 0; i < waiters.Length; i++) {
				waiters[i] = Task.Run(() => {
					market.getDratalinConnectionLock(true);
					// most records the largest number of holders seen at once, and guard keeps the
					// count consistent.
					lock (guard) { inside++; most = Math.Max(most, inside); }
					Thread.Sleep(30);
					lock (guard) { inside--; }
					market.getDratalinConnectionLock(false);
				});
			}
			// Gives the tasks time to start and block before the release.
			Thread.Sleep(100);
			market.getDratalinConnectionLock(false);
			// Each task releases after 30 ms and lets the next one in, and all must finish within
			// 5 seconds.
			Assert.True(Task.WaitAll(waiters, 5000));
			Assert.Equal(1, most);

			// a release with nobody holding leaves no stored permit behind
			market.getDratalinConnectionLock(false);
			// Takes the lock again after the extra release.
			market.getDratalinConnectionLock(true);
			Task late = Task.Run(() => market.getDratalinConnectionLock(true));
			// late must still wait, which shows that the extra release stored no second permit.
			Assert.False(late.Wait(200));
			market.getDratalinConnectionLock(false);
			// After the real release, late gets the lock.
			Assert.True(late.Wait(2000));
		}
	}

	public class HelperEduStoreTests
	{
		[Fact]
		public void marketHomeIsMarkedWithLocalVersions()
		{
			// Remote versions are a 3, b 2 and c 1.
			string home = "{\"status\":\"ok\",\"data\":[{\"items\":[{\"packageId\":\"a\",\"version\":3},{\"packageId\":\"b\",\"version\":2},{\"packageId\":\"c\",\"version\":1}]}]}";
			// Locally, a is at 2, b is at 2 and c is absent.
			Dictionary<string, int> local = new Dictionary<string, int> { { "a", 2 }, { "b", 2 } };

			JObject res = JObject.Parse(HelperEduStore.modifyMarketHomeJSON(home, local));
			JToken items = res["data"][0]["items"];

			// a is installed and older than the remote version, so it is marked for update.
			Assert.True((bool)items[0]["isInstall"]);
			Assert.True((bool)items[0]["isUpdate"]);
			// b matches the remote version, so it is installed without an update; c is not
			// installed.
			Assert.True((bool)items[1]["isInstall"]);
			Assert.False((bool)items[1]["isUpdate"]);
			Assert.False((bool)items[2]["isInstall"]);
		}

		[Fact]
		public void ownedAndRestoredListsTolerateBadReplies()
		{
			// Keys come from the items array. A reply that is not JSON gives an empty result
			// instead of throwing.
			Assert.Equal(new[] { "a", "b" }, HelperEduStore.getMyContentFromDratalinJSON("{\"items\":[\"a\",\"b\"]}").Keys);
			Assert.Empty(HelperEduStore.getMyContentFromDratalinJSON("not json"));
			// Restoration data is read from book_purchase.
			Assert.Equal(new[] { "x" }, HelperEduStore.getRestorationContentData("{\"book_purchase\":[\"x\"]}").Keys);
			Assert.True(HelperEduStore.validateDratalinJSON("{\"status\":\"ok\"}"));
			// A reply that is not JSON fails validation.
			Assert.False(HelperEduStore.validateDratalinJSON("<html>"));
		}
	}

	public class HelperLangpackTests
	{
		[Fact]
		public void languagePackIsReadWithItsDefaultZones()
		{
			// Four zones, where the general zone has Yes and the player zone has yes.
			string json = "{\"zone_general\":{\"Yes\":\"Ya\"},\"zone_main\":{\"hello\":\"Halo#13#10dunia\"},\"zone_market\":{\"buy\":\"Beli\"},\"zone_player\":{\"yes\":\"Oke\"}}";
			Dictionary<string, string> pack = HelperLangpack.getLangPack(HelperLangpack.GetLanguageDataStructure(json));

			// Lookup ignores key case, and #13#10 is turned into <br>.
			Assert.Equal("Halo<br>dunia", HelperLangpack.getLangPhrase(pack, "HELLO"));
			Assert.Equal("Beli", HelperLangpack.getLangPhrase(pack, "buy"));
			// Both the general and the player zone match yes, and the player's value is returned.
			Assert.Equal("Oke", HelperLangpack.getLangPhrase(pack, "yes"));
			// A missing key gives an empty string.
			Assert.Equal("", HelperLangpack.getLangPhrase(pack, "missing"));
		}

		[Fact]
		public void languageFilesAndStartTextsFollowTheKnownLanguages()
		{
			// The code ENG maps to lang_eng.json, and an unknown code gives an empty name.
			Assert.Equal("lang_eng.json", HelperLangpack.getLangFilename("ENG"));
			Assert.Equal("", HelperLangpack.getLangFilename("fr"));
			// Start texts exist for id but not for an unknown code.
			Assert.NotEqual("", HelperLangpack.getSpecialLang("id", HelperLangpack.LANGSPEC_INIT_APP));
			Assert.Equal("", HelperLangpack.getSpecialLang("fr", HelperLangpack.LANGSPEC_INIT_APP));
		}
	}

	public class HelperHTTPTests
	{
		[Fact]
		public void requestValuesSurviveEncodeAndDecode()
		{
			// Holds + = ' " < > & / \ |, a space and letters.
			string value = "a+b='c\"<d>&e/f\\g|h i";
			string encoded = HelperHTTP.encodeHTTPRequest(value);
			// The encoded form is letters only, and decoding restores the value exactly.
			Assert.Matches("^[A-Za-z]+$", encoded);
			Assert.Equal(value, HelperHTTP.decodeHTTPRequest(encoded));
		}

		[Fact]
		public void mimeCategoryComesFromTheRealExtension()
		{
			// The category ignores the query string and the case of the extension.
			Assert.Equal(HelperHTTP.getMimeCategory("x.png"), HelperHTTP.getMimeCategory("data/pic.PNG?v=2"));
			// A fragment is dropped before the extension is taken.
			Assert.Equal(".mp4", HelperGeneral.getRealFileExtension("video/clip.mp4#t=5"));
			Assert.Equal("", HelperGeneral.getRealFileExtension("noext"));
			// The apostrophe becomes &#39;.
			Assert.Equal("it&#39;s", HelperHTTP.encodeStringForJS("it's"));
		}
	}

	public class HelperContentTests
	{
		[Fact]
		public void manifestGetsPlayerFlagsChaptersAndLocalCover()
		{
			// A relative cover path and two chapters.
			string manifest = "{\"packageid\":\"p1\",\"screenshot\":\"files/data/p1/cover.png\",\"chapter\":{\"1\":\"Intro\",\"2\":\"Cells\"}}";

			// The chapters make nav true and come back as a dictionary keyed by number.
			string res = HelperContent.modifyContentManifest(manifest, true, false, 1.5f, out bool nav, out Dictionary<string, string> chapters);
			JObject json = JObject.Parse(res);

			Assert.True(nav);
			Assert.Equal("Cells", chapters["2"]);
			// With true and false passed, the favourite flag comes back true and the deletable
			// flag false.
			Assert.True((bool)json[HelperContent.JSON_LIST_CONTENT_ISFAVORITE]);
			Assert.False((bool)json[HelperContent.JSON_LIST_CONTENT_DELETABLE]);
			// The leading files segment is replaced by the local HTTP prefix and the player base.
			Assert.Equal(HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX + HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/data/p1/cover.png", (string)json["screenshot"]);
		}

		[Fact]
		public void manifestWithoutChaptersHasNoNavigation()
		{
			// Without a chapter key there is no navigation and the dictionary is empty.
			HelperContent.modifyContentManifest("{\"screenshot\":\"\"}", false, true, 1f, out bool nav, out Dictionary<string, string> chapters);
			Assert.False(nav);
			Assert.Empty(chapters);
			// a manifest with no cover key is returned without one
			Assert.False(JObject.Parse(HelperContent.modifyContentManifest("{\"packageid\":\"p3\"}", false, true, 1f, out nav, out chapters)).ContainsKey("screenshot"));
			// The array form is parsed into manifest objects in order.
			Assert.Equal("p2", HelperContent.getContentManifestFromJSON("[{\"packageid\":\"p2\",\"version\":3}]")[0].packageid);
		}
	}
}
