/*
 * Checks the app's start and its local server. The start must reach the engine page with no dialog
 * shown before it, and the seeded library must be served. The server must refuse another user
 * agent and any action route without key headers. A note added through the page's console must
 * show up in the notes list.
 */
using System.IO;
using System.Linq;
using HelperZone;
using Xunit;

namespace Dratalin.Tests
{
	[Collection("app")]
	public class StartTests
	{
		private readonly AppFixture app;

		public StartTests(AppFixture app) { this.app = app; }

		[Fact]
		public void startPassesEveryStageAndServesTheSeededLibrary()
		{
			Assert.Contains(app.printed(), l => l.StartsWith("WebView: file:///android_asset/edulocal/index.html?") && l.Contains("curut=" + HelperWebPattern.PATTERN_COMBINED_ENGINE_SECURITY));
			// Only lines before the first asset page load count here, so dialogs shown later do
			// not fail this check.
			Assert.DoesNotContain(app.printed().TakeWhile(l => !l.StartsWith("WebView: file:///android_asset/")), l => l.StartsWith("Dialog:"));
			Assert.True(Directory.GetFiles(Path.Combine(app.DEVICE, "files")).Length >= 2);

			var (status, body) = app.get("pages/ajax/category.json");
			Assert.Equal(200, status);
			Assert.Contains("\"id\":\"1001\"", body);
		}

		[Fact]
		public void localServerRefusesAnotherUserAgentAndActionsWithoutTheKeyHeaders()
		{
			using (var other = new System.Net.Http.HttpClient()) {
				other.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0");
				var response = other.GetAsync("http://localhost:" + HelperHTTP.HTTP_SERVER_PORT + "/" + HelperWebPattern.PATTERN_COMBINED_ENGINE_SECURITY + "/pages/ajax/category.json").Result;
				Assert.Equal(500, (int)response.StatusCode);
			}
			// With no key headers given, the action route home.php answers 500.
			Assert.Equal(500, app.get("pages/ajax/local/home.php").status);
		}

		[Fact]
		public void noteAddedFromThePageIsListed()
		{
			string reply = app.console("edu_add_note|starter001|hello", "fendaza.set('ADD_NOTE'");
			// Splitting on single quotes makes piece 3 the second quoted value after fendaza.set(,
			// which is the note's id.
			string noteID = reply.Split('\'')[3];

			var (status, body) = app.get("pages/ajax/load_notes.json?id=starter001");
			Assert.Equal(200, status);
			Assert.Contains("{\"id\":\"" + noteID + "\",\"text\":\"hello\"}", body);
		}
	}
}
