using System;
using System.Collections.Generic;
using System.IO;
using and_eduplayer.managerdb;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using DSoft.MessageBus;
using HelperZone;

namespace and_eduplayer
{
	/// <summary>
	/// The book player screen, opened by gotoPlayerView of the main and market screens. The book's
	/// player page is loaded with a random root of its own, which the main screen's local server is told
	/// (with the opened book and its page), so that the page's requests under that root are answered.
	/// The notes pages show in a second view over the book.
	/// </summary>
	[Activity (Label = "Dratalin", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize, Exported=false, Theme="@android:style/Theme.Black.NoTitleBar.Fullscreen")]
	public class PlayerActivity : Activity
	{
		private WebView refWebview;
		private WebView notesWebview;
		private ConfigBase config_base;
		private DBManager bossDB;
		private Dictionary<String,String> langPack;
		private MessageBusEventHandler coreMsgHandler;
		private bool activityON;
		private String randomRoot = "";
		private bool navigationAvailable;
		private Dictionary<String,String> chapterData;

		public int currentPageIndex { get; set; }

		public MessageBusEventHandler MsgMessenger {
			get {
				if (coreMsgHandler == null)
				{
					coreMsgHandler = new MessageBusEventHandler()
					{
						EventId = HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER,
						EventAction = new Action<object, MessageBusEvent>(receiveMessageBus)
					};
				}
				return coreMsgHandler;
			}
		}

		/* messages for the open book : resources fetched, its chapters, notes edited, the book deleted */
		public void receiveMessageBus(object sender, MessageBusEvent evnt)
		{
			object[] dataBus = (object[])evnt.Data;
			String strBus = dataBus[0] as String;
			HelperGeneral.log ("Data bus received on player : "+strBus);
			try
			{
				if (strBus==HelperCommProtocol.MESSAGE_BUS_DATA_RESOURCE_READY)
				{
					callJSOnThisWebView ("javascript:"+HelperCommProtocol.JS_SCRIPT_RESOURCE_READY+"("+MainActivity.toJSStringLiteral(dataBus[1] as String)+","+MainActivity.toJSStringLiteral(dataBus[2] as String)+")");
				}
				else if (strBus==HelperCommProtocol.MESSAGE_BUS_DATA_RESOURCE_PROGRESS)
				{
					callJSOnThisWebView ("javascript:"+HelperCommProtocol.JS_SCRIPT_SET_DOWNLOAD_INFO+"("+MainActivity.toJSStringLiteral(dataBus[1] as String)+","+int.Parse(dataBus[2] as String)+")");
				}
				else if (strBus==HelperCommProtocol.MESSAGE_BUS_DATA_SEND_CONTENT_NAV_PLAYER_AVAILABILITY)
				{
					navigationAvailable = (dataBus[1] as String)=="1";
					chapterData = dataBus[2] as Dictionary<String,String>;
				}
				else if (strBus==HelperCommProtocol.MESSAGE_BUS_DATA_NOTIFY_EDITING_USER_NOTES)
				{
					callJSOnThisWebView ("javascript:"+((dataBus[1] as String)=="true" ? HelperCommProtocol.JS_SCRIPT_NOTES_MODE_ON : HelperCommProtocol.JS_SCRIPT_NOTES_MODE_OFF)+"()");
				}
				else if (strBus==HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_AND_RES_DATA)
				{
					if (config_base!=null && (dataBus[1] as String)==config_base.openedPlayerID)
					{
						RunOnUiThread (() => gotoEngineView (HelperAndroid.ACTIVITY_SPECIAL_RELOAD_STATE, true));
					}
				}
			}
			catch (Exception ex)
			{
				HelperGeneral.log ("player message bus error : "+ex.Message);
			}
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.PlayerLayout);

			refWebview = FindViewById<WebView> (Resource.Id.webview_player);
			notesWebview = FindViewById<WebView> (Resource.Id.webview_notes);
			foreach (WebView wv in new WebView[] { refWebview, notesWebview })
			{
				wv.Settings.JavaScriptEnabled = true;
				wv.Settings.AllowFileAccess = true;
				wv.Settings.AllowFileAccessFromFileURLs = true;
				wv.Settings.AllowUniversalAccessFromFileURLs = true;
				wv.Settings.AllowContentAccess = true;
				wv.Settings.SetSupportZoom(false);
				wv.Settings.UserAgentString = HelperWebPattern.JALRATRA_SECURITY_USER_AGENT;
				wv.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
			}
			currentPageIndex = -1;
			MessageBus.Subscribe (MsgMessenger);
		}

		protected override void OnPause()
		{
			base.OnPause ();
			activityON = false;
		}

		protected override void OnResume()
		{
			base.OnResume ();
			activityON = true;

			String origActivity = Intent.GetStringExtra (HelperAndroid.ACTIVITY_PARAM_ORIGIN);
			String specialOrder = Intent.GetStringExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL);
			HelperGeneral.log ("player activity resume : "+origActivity+" / "+specialOrder);
			if (origActivity!=null)
			{
				Intent.RemoveExtra (HelperAndroid.ACTIVITY_PARAM_ORIGIN);
				if (specialOrder==HelperAndroid.ACTIVITY_SPECIAL_OPEN_PLAYER)
				{
					Intent.RemoveExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL);
					openContent (Intent.GetStringExtra (HelperAndroid.ACTIVITY_PARAM_SPEC_CONTENT_ID));
				}
			}
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			this.Intent=intent;
			HelperGeneral.log ("player activity new intent detected");
		}

		/* the config, DB and language of the opening screen (the intent's extras), the book's root told to
		 * the main screen with the book and its first page, then the player page */
		private void openContent(String contentID)
		{
			config_base = new ConfigBase(this.Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE),this.Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET));
			bossDB = new DBManager (this, config_base, this.Intent.GetStringExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_DB));
			using (Stream input = this.Assets.Open("langpack/"+HelperLangpack.getLangFilename(config_base.langUsed)))
			{
				langPack = HelperLangpack.getLangPack (HelperLangpack.GetLanguageDataStructure (System.Text.Encoding.UTF8.GetString(HelperStreamByte.convertStreamToByte(input))));
			}
			refWebview.SetWebChromeClient (new WebkitChromeClient(refWebview,this,config_base,bossDB));
			refWebview.SetWebViewClient (new WebkitViewClient (this));
			notesWebview.SetWebChromeClient (new WebkitChromeClient(notesWebview,this,config_base,bossDB));
			notesWebview.SetWebViewClient (new WebkitViewClient (this));
			notesWebview.Visibility = ViewStates.Gone;

			config_base.openedPlayerID = contentID;
			navigationAvailable = false;
			chapterData = null;
			randomRoot = Guid.NewGuid().ToString("N");
			HelperAndroid.sendMessageBus (this, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_RANDOM_ROOT_DATA, randomRoot });
			HelperAndroid.sendMessageBus (this, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[] {
				HelperCommProtocol.MESSAGE_BUS_DATA_SEND_OPENED_CONTENT_ID,
				contentID,
				contentID.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX) ? "false" : "true"
			});
			AppContent info = bossDB.getContentInformation (contentID);
			HelperGeneral.log ("player open content : "+contentID+" => "+(info==null ? "not in the library" : info.nama_id+", "+info.pages+" pages"));
			bossDB.injectRecentView (contentID);
			gotoPage (0);
		}

		/* the player page of the open book at a page */
		private String getPlayerURL(int pageIndex)
		{
			return (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL ? HelperWebPattern.PATTERN_COMBINED_PLAYER_ACCESS : HelperWebPattern.PATTERN_COMBINED_PLAYER_ACCESS_LOCAL)
				+ Uri.EscapeDataString(config_base.openedPlayerID) + HelperWebPattern.WEBSERVER_PLAYER_PARAM + randomRoot
				+ "&lang=" + config_base.langUsed + "&page=" + pageIndex;
		}

		private void gotoPage(int pageIndex)
		{
			currentPageIndex = pageIndex;
			HelperAndroid.sendMessageBus (this, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[] { HelperCommProtocol.MESSAGE_BUS_DATA_ADAPT_RESOURCE_THREAD, config_base.openedPlayerID, pageIndex.ToString() });
			HelperAndroid.sendMessageBus (this, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_PAGE_INDEX_OPENED_CONTENT, pageIndex.ToString() });
			refWebview.LoadUrl (getPlayerURL (pageIndex));
		}

		public ConfigBase getConfigData()
		{
			return config_base;
		}

		public String translateLang(String key)
		{
			return HelperLangpack.getLangPhrase (langPack, key);
		}

		/* the page moved to another page : the main screen is told (its notes and storage routes follow it) */
		public void switchPageContent(String pageData)
		{
			HelperAndroid.sendMessageBus (this, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_PAGE_INDEX_OPENED_CONTENT, pageData });
			notesWebview.Visibility = ViewStates.Gone;
		}

		/* back to the main screen (the player stays behind it, as the market does) */
		public void gotoEngineView(String specialCmd, bool reloadState)
		{
			Intent newIntent = new Intent(this,typeof(MainActivity));
			newIntent.SetFlags (ActivityFlags.ReorderToFront);
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE, config_base.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET, config_base.edumarketConfig.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_DB, bossDB.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_ORIGIN, HelperAndroid.ACTIVITY_ORIGIN_PLAYER);
			if (specialCmd!="")
			{
				newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL, specialCmd);
			}
			else if (reloadState)
			{
				newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL, HelperAndroid.ACTIVITY_SPECIAL_RELOAD_STATE);
			}
			config_base.openedPlayerID = "";
			currentPageIndex = -1;
			StartActivity(newIntent);
		}

		public void callJSOnThisWebView(String js, bool onUiThread = true)
		{
			if (onUiThread)
			{
				RunOnUiThread (() => refWebview.LoadUrl (js));
			}
			else
			{
				refWebview.LoadUrl (js);
			}
		}

		/* the page's chapter menu closed; with a chapter picked (its page index), the player goes there */
		public void closeNavigationMenu(bool closeOnly, int chapterIndex)
		{
			HelperGeneral.log ("player chapter menu closed : "+closeOnly+" / "+chapterIndex+" ("+(navigationAvailable ? (chapterData==null ? 0 : chapterData.Count)+" chapters" : "no chapters")+")");
			if (!closeOnly && chapterIndex>=0)
			{
				RunOnUiThread (() => gotoPage (chapterIndex));
			}
		}

		/* while a finger is down on the page (a widget being dragged) the view does not zoom */
		public void triggerTapUpDown(bool isDown)
		{
			RunOnUiThread (() => refWebview.Settings.SetSupportZoom (!isDown));
		}

		/* the notes pages of the engine, over the book, with the page's key root */
		private void showNotesPage(String pattern, String query)
		{
			String url = (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL ? HelperWebPattern.PATTERN_ACCESS_ENGINE_GENERIC : HelperWebPattern.PATTERN_ACCESS_ENGINE_GENERIC_LOCAL)
				+ pattern + "?" + query + "&page=" + currentPageIndex + HelperWebPattern.WEBSERVER_PLAYER_PARAM + randomRoot;
			RunOnUiThread (() => {
				notesWebview.Visibility = ViewStates.Visible;
				notesWebview.LoadUrl (url);
			});
		}

		public void helperAddNewNote(int x, int y)
		{
			showNotesPage (HelperWebPattern.DRATALIN_PATTERN_NOTES_EDIT, "x=" + x + "&y=" + y);
		}

		/* the notes view closes; after a note was saved on a page (index >= 0) the player shows that page */
		public void helperCloseCancelNotesDialog(int notePageIndex)
		{
			RunOnUiThread (() => {
				notesWebview.Visibility = ViewStates.Gone;
				if (notePageIndex>=0 && notePageIndex!=currentPageIndex)
				{
					gotoPage (notePageIndex);
				}
			});
		}

		public void helperOpenNote(String noteID)
		{
			showNotesPage (HelperWebPattern.DRATALIN_PATTERN_NOTES_VIEW, "id=" + Uri.EscapeDataString(noteID));
		}

		public void helperEditNote(String noteID)
		{
			showNotesPage (HelperWebPattern.DRATALIN_PATTERN_NOTES_EDIT, "id=" + Uri.EscapeDataString(noteID));
		}

		/* a note dragged on the page : its new place is stored */
		public void helperUpdateNotePosition(String noteID, int x, int y)
		{
			if (!bossDB.notesUserUpdateCoords (config_base.openedPlayerID, noteID, x, y))
			{
				callJSOnThisWebView ("javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('Perubahan posisi catatan gagal dilakukan !')");
			}
		}
	}
}
