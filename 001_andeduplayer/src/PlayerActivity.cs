using System;
using Android.App;
using Android.OS;
using HelperZone;

namespace and_eduplayer
{
	/// <summary>
	/// The book player screen, opened by gotoPlayerView of the main and market screens.
	/// </summary>
	[Activity (Label = "Dratalin", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize, Exported=false, Theme="@android:style/Theme.Black.NoTitleBar.Fullscreen")]
	public class PlayerActivity : Activity
	{
		private const String ISSUE_PLAYER = "Download a book, fetch its resources, and open it in the player";

		public int currentPageIndex {
			get { throw new NotImplementedException(ISSUE_PLAYER); }
			set { throw new NotImplementedException(ISSUE_PLAYER); }
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			throw new NotImplementedException(ISSUE_PLAYER);
		}

		public ConfigBase getConfigData() { throw new NotImplementedException(ISSUE_PLAYER); }
		public String translateLang(String key) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void switchPageContent(String pageData) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void gotoEngineView(String specialCmd, bool reloadState) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void callJSOnThisWebView(String js, bool onUiThread = true) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void closeNavigationMenu(bool closeOnly, int chapterIndex) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void triggerTapUpDown(bool isDown) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void helperAddNewNote(int x, int y) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void helperCloseCancelNotesDialog(int noteAction) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void helperOpenNote(String noteID) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void helperEditNote(String noteID) { throw new NotImplementedException(ISSUE_PLAYER); }
		public void helperUpdateNotePosition(String noteID, int x, int y) { throw new NotImplementedException(ISSUE_PLAYER); }
	}
}
