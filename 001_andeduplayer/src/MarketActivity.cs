/*
 * Runs an Android screen that shows a market page in a WebView and keeps that page in step with
 * download jobs and the app's other screens. On create, startSystem subscribes to the message bus
 * and rebuilds the configuration from intent extras. It then loads the language pack from assets,
 * opens the DB manager and loads the last market URL. Download-progress messages arriving on the
 * bus become JavaScript calls into the page, run on the UI thread. On resume, origin and special
 * extras left by another screen choose whether to load the EULA, start a market connection or
 * restore the last URL. The goto methods hand state back as XML extras.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using and_eduplayer.managerdb;
using and_eduplayer.marketops;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using DSoft.MessageBus;
using HelperZone;
using and_eduplayer;


namespace and_eduplayer
{
	/// <summary>
	/// Orientation and screen-size changes are declared as handled, so rotating does not recreate
	/// the activity and rerun startSystem.
	/// </summary>
	[Activity (Label = "Dratalin", Icon = "@drawable/fendaza", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize, Exported=false, Theme="@android:style/Theme.Black.NoTitleBar.Fullscreen")]			
	public class MarketActivity : Activity
	{

		/// <summary>
		/// Assigned in startSystem and looked up again in createLoadingDialog; bus callbacks only
		/// touch it through RunOnUiThread.
		/// </summary>
		private WebView refWebview;
		private ProgressDialog initLdg;
		private ConfigBase config_base;
		private DBManager bossDB;

		/// <summary>
		/// Created lazily and cached, so the instance given to MessageBus.Subscribe is the same one
		/// each time; its EventId tags it for messages sent to the market.
		/// </summary>
		public MessageBusEventHandler MsgMessenger {
			get {
				if (coreMsgHandler == null)
				{
					coreMsgHandler = new MessageBusEventHandler()
					{
						EventId = HelperCommProtocol.MESSAGE_BUS_ID_TO_MARKET,
						EventAction = new Action<object, MessageBusEvent>(receiveMessageBus)
					};
				}
				return coreMsgHandler;
			}
		}

		/// <summary>
		/// Expects Data as an object array: [0] command, [1] package name, [3] job status as text,
		/// [4] progress value or error detail. It may run off the UI thread, which is why page
		/// updates are posted with RunOnUiThread.
		/// </summary>
		public void receiveMessageBus(object sender, MessageBusEvent evnt)
		{
			String strBus,tgt_pack,err_msg,jsScript,jsScriptActivate;
			int jobStatus;
			object[] dataBus = (object[])evnt.Data;
			strBus = dataBus[0] as String;
			HelperGeneral.log ("Data bus received on market : "+strBus);
			try
			{
				if (strBus==HelperCommProtocol.MESSAGE_BUS_DATA_POST_DOWNLOAD_PROGRESS)
				{
					tgt_pack = dataBus[1] as String;
					// A status that is not numeric makes int.Parse throw; the empty catch below
					// then drops the whole message.
					jobStatus = int.Parse(dataBus[3] as String);
					err_msg = dataBus[4] as String;
					// activityON is false between OnPause and OnResume, so no scripts are pushed
					// while the page is off screen.
					if (activityON)
					{
						// Only the detail page of the package currently on show is updated;
						// messages for other packages are ignored.
						if (tgt_pack==config_base.edumarketConfig.currentCDetailPackage)
						{
							jsScript = "";
							jsScriptActivate = "javascript:"+HelperCommProtocol.JS_SCRIPT_CDETAIL_ACTIVATE+"()";
							if (jobStatus == EduMarketDownloader.DOWNLOAD_JOB_PROCESS)
							{
								// dataBus[4] is inserted as raw text, so a value "42" produces a
								// call to the progress function with 42.
								jsScript = "javascript:"+HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS+"("+dataBus[4]+")";
							}
							else if (jobStatus == EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE)
							{
								jsScript = "javascript:"+HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS+"(0)";
							}
							else if (jobStatus == EduMarketDownloader.DOWNLOAD_JOB_CANCELED)
							{
								jsScript = "";
							}
							else if (jobStatus == EduMarketDownloader.DOWNLOAD_JOB_FAILED)
							{
								jsScript = "javascript:"+HelperCommProtocol.JS_SCRIPT_CDETAIL_ERROR+"("+dataBus[4]+")";
							}
							else if (jobStatus == EduMarketDownloader.DOWNLOAD_JOB_COMPLETED)
							{
								jsScript = "javascript:"+HelperCommProtocol.JS_SCRIPT_CDETAIL_PROGRESS+"(100)";
							}
							// Cancelled jobs and unknown statuses leave the script empty, so not
							// even the activate call is sent.
							if (jsScript!="")
							{
								// Activate and progress are posted in this order to the UI queue,
								// so the page is activated before it receives the value.
								RunOnUiThread(() =>
									refWebview.LoadUrl(jsScriptActivate)
								);
								RunOnUiThread(() =>
									refWebview.LoadUrl(jsScript)
								);
								// A completed job gets progress(100) first, then the separate
								// completion call.
								if (jobStatus == EduMarketDownloader.DOWNLOAD_JOB_COMPLETED)
								{
									String jsScriptComplete = "javascript:"+HelperCommProtocol.JS_SCRIPT_CCOMPLETE+"()";
									RunOnUiThread(() =>
										refWebview.LoadUrl(jsScriptComplete)
									);
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// URL of the loading dialog now on screen; createLoadingDialog uses it to skip a repeat
		/// request for the same URL.
		/// </summary>
		private String initDialogURL = "";
		private MessageBusEventHandler coreMsgHandler;
		private bool activityON;
		/// <summary>
		/// Phrase table read in startSystem; lookups before OnCreate finishes would see null.
		/// </summary>
		private Dictionary<String,String> langPack;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.MarketLayout);
			
			activityON = true;
			
			startSystem ();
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

			HelperGeneral.log ("market activity resume");
			// Intent may have been replaced in OnNewIntent, so these extras describe the latest
			// launch, not the first one.
			String origActivity = Intent.GetStringExtra (HelperAndroid.ACTIVITY_PARAM_ORIGIN);
			String specialOrder = Intent.GetStringExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL);
			
			if (origActivity!=null)
			{
				HelperGeneral.log ("market activity resume : "+origActivity);
				HelperGeneral.log ("market activity resume special : "+specialOrder);
				HelperGeneral.log ("market activity resume with last URL : "+config_base.edumarketConfig.lastEduURL);
				// The origin extra is removed so a later plain resume does not repeat the action.
				Intent.RemoveExtra (HelperAndroid.ACTIVITY_PARAM_ORIGIN);
				
				if (origActivity == HelperAndroid.ACTIVITY_ORIGIN_MAIN || origActivity == HelperAndroid.ACTIVITY_ORIGIN_PLAYER)
				{
					config_base.edumarketConfig.inMarketView = true;
					
					if (specialOrder!=null)
					{
						Intent.RemoveExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL);
						if (specialOrder==HelperAndroid.ACTIVITY_SPECIAL_LOAD_EULA)
						{
							refWebview.LoadUrl (HelperWebPattern.PATTERN_EDUMARKET_EULA);
						}
						else if (specialOrder==HelperAndroid.ACTIVITY_SPECIAL_CONNECT_INIT)
						{
							// The cancel dialog shares the market config, and connectionCanceled
							// is reset before the connection thread starts.
							EduMarketCancelDialog ccl = new EduMarketCancelDialog ();
							ccl.refConfig = config_base.edumarketConfig;
							this.createLoadingDialog (HelperLangpack.getLangPhrase (langPack, "market.process_connecting_to_market"), "", false, "", null);
							config_base.edumarketConfig.connectionCanceled = false;
							// The connection runs on a new thread so the UI thread stays free
							// while the spinner is shown.
							new Thread (new ThreadStart (delegate {
								EduMarketConnector.performConnect_V1 (config_base, this, ccl, "", "", false);
								HelperGeneral.log ("new thread net started goto market");
							})).Start ();
						}
					}
					else
					{
						// Reloads only when the saved URL differs from the one the WebView first
						// loaded, avoiding a needless reload of the same page.
						if (config_base.edumarketConfig.lastEduURL!=refWebview.OriginalUrl)
						{
							HelperGeneral.log ("market activity resume with NON special to load URL : "+config_base.edumarketConfig.lastEduURL+refWebview.OriginalUrl);
							refWebview.LoadUrl (config_base.edumarketConfig.lastEduURL);
						}
					}
				}
			}
		}
		
		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			// Android calls OnNewIntent before OnResume, so replacing Intent here lets OnResume
			// read the new extras.
			this.Intent=intent;
			HelperGeneral.log ("market activity new intent detected");
		}


		/// <summary>
		/// Order matters: config_base must exist before the language file name, DBManager and the
		/// chrome client, which all read it.
		/// </summary>
		private void startSystem()
		{
			MessageBus.Subscribe (MsgMessenger);
			config_base = new ConfigBase(this.Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE),this.Intent.GetStringExtra(HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET));
				
			String langFile = "";
			// The asset path is built from the configured language, for example "langpack/" plus
			// the file name getLangFilename returns.
			using (Stream input = this.Assets.Open("langpack/"+HelperLangpack.getLangFilename(config_base.langUsed)))
			{
				byte[] allocData = HelperStreamByte.convertStreamToByte(input);
				langFile = System.Text.Encoding.UTF8.GetString(allocData);
			}
			
			langPack = HelperLangpack.getLangPack (HelperLangpack.GetLanguageDataStructure (langFile));
			
			bossDB = new DBManager (this, config_base, this.Intent.GetStringExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_DB));
			
			WebView activeWebView = FindViewById<WebView> (Resource.Id.webview_market);
			
			// JavaScript is needed for the javascript: URLs sent from receiveMessageBus; the file
			// and content settings let local pages load other local resources.
			activeWebView.Settings.JavaScriptEnabled = true;
			activeWebView.Settings.AllowFileAccess = true;
			activeWebView.Settings.AllowFileAccessFromFileURLs = true;
			activeWebView.Settings.AllowUniversalAccessFromFileURLs = true;
			activeWebView.Settings.AllowContentAccess = true;

			activeWebView.SetWebChromeClient (new WebkitChromeClient(activeWebView,this,config_base,bossDB));
			activeWebView.SetWebViewClient (new WebkitViewClient (this));
			refWebview = activeWebView;
			activeWebView.LoadUrl (config_base.edumarketConfig.lastEduURL);
			
		}

		/// <summary>
		/// If a dialog exists and the same non-empty URL is requested again, it is kept and nothing
		/// changes; otherwise the old one is hidden and replaced. An empty URL therefore always
		/// replaces. The WebView stays hidden until showSystemUI makes it visible.
		/// </summary>
		public void createLoadingDialog(String caption, String loadingUrl = "", bool addCancelButton = false, String cancelButtonText = "", IDialogInterfaceOnClickListener refClickListener = null)
		{
			if (initLdg!=null)
			{
				if (loadingUrl!="")
				{
					if (loadingUrl==initDialogURL)
					{
						return;
					}
				}
				initLdg.Hide ();
				initLdg = null;
			}
			initDialogURL = loadingUrl;
			initLdg = new ProgressDialog (this);
			initLdg.Indeterminate = true;
			initLdg.SetProgressStyle(ProgressDialogStyle.Spinner);
			initLdg.SetMessage(caption);
			initLdg.SetCancelable(false);
			initLdg.SetCanceledOnTouchOutside(false);
			if (addCancelButton)
			{
				initLdg.SetButton(cancelButtonText, refClickListener);            
			}
			// Looked up again so this also works if called before startSystem assigned refWebview.
			refWebview = FindViewById<WebView>(Resource.Id.webview_market);
			refWebview.Visibility = ViewStates.Invisible;
			initLdg.Show();
		}

		public ConfigBase getConfigData()
		{
			return config_base;
		}

		public DBManager getDBManager()
		{
			return bossDB;
		}

		/// <summary>
		/// Queued on the thread pool so callers on any thread return at once; showSystemUI posts
		/// every view change to the UI thread.
		/// </summary>
		public void hideInitDialog(bool needShowMessage = false, bool msgIsInfo = true, String msgCaption = "", bool reloadEngine = false)
		{
			ThreadPool.QueueUserWorkItem(o => showSystemUI(needShowMessage, msgIsInfo, msgCaption,reloadEngine));
		}

		private void showSystemUI(bool needShowMessage = false, bool msgIsInfo = true, String msgCaption = "", bool reloadEngine = false)
		{
			HelperGeneral.log ("init dialog hide executed");
			// Checked on the pool thread; a dialog never created or already hidden is skipped, but
			// the WebView is still made visible.
			if ((initLdg!=null)&&(initLdg.IsShowing))
			{
				RunOnUiThread(() => 
				{
					initLdg.Hide();
				});
			}
			RunOnUiThread(() => 
			{
				refWebview.Visibility = ViewStates.Visible;
			});
			if (needShowMessage)
			{
				// The alert is not cancelable, so it closes only through Ok, which reloads the
				// engine access page when reloadEngine is true.
				RunOnUiThread(() =>
				{
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					if (msgIsInfo)
					{
						alert.SetTitle(HelperLangpack.getLangPhrase(langPack,"system.msg_info"));
					}
					else
					{
						alert.SetTitle(HelperLangpack.getLangPhrase(langPack,"system.msg_error"));
					}
					alert.SetMessage(msgCaption);
					if (msgIsInfo)
					{
						alert.SetIcon(Resource.Drawable.ic_action_social_chat);
					}
					else
					{
						alert.SetIcon(Resource.Drawable.ic_action_alerts_and_states_warning_red);
					}
					alert.SetCancelable(false);
					alert.SetPositiveButton ("Ok", (senderAlert, args) => 
                    {
	                    if (reloadEngine)
	                    {
	                    	refWebview.LoadUrl (HelperWebPattern.PATTERN_COMBINED_ENGINE_ACCESS);
	                    }
                    });
                    alert.Create().Show();
				});				
			}
		}

		public void loadSpecificURL(String url)
		{
			refWebview.LoadUrl (url);
		}

		/// <summary>
		/// Serialises the base config, market config and DB state to XML extras so MainActivity can
		/// rebuild them. ReorderToFront brings an existing instance forward instead of stacking a
		/// new one, and the origin marks the market as caller.
		/// </summary>
		public void gotoEngineView(String specialCmd = "")
		{
			Intent newIntent;
			newIntent = new Intent(this,typeof(MainActivity));
			newIntent.SetFlags (ActivityFlags.ReorderToFront);
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE, config_base.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET, config_base.edumarketConfig.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_DB, bossDB.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_ORIGIN, HelperAndroid.ACTIVITY_ORIGIN_MARKET);
			if (specialCmd!="")
			{
				newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL, specialCmd);
			}
			StartActivity(newIntent);
		}

		/// <summary>
		/// Same hand-off as gotoEngineView for PlayerActivity; dataExtra pairs are added last, so a
		/// key matching a protocol extra overrides it.
		/// </summary>
		public void gotoPlayerView(String specialCmd = "", Dictionary<String,String> dataExtra = null)
		{
			Intent newIntent;
			newIntent = new Intent(this,typeof(PlayerActivity));
			newIntent.SetFlags (ActivityFlags.ReorderToFront);
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_BASE, config_base.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_EDUMARKET, config_base.edumarketConfig.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_CONFIG_DB, bossDB.getXMLDevInterop());
			newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_ORIGIN, HelperAndroid.ACTIVITY_ORIGIN_MARKET);
			if (specialCmd!="")
			{
				newIntent.PutExtra (HelperAndroid.ACTIVITY_PARAM_SPECIAL, specialCmd);
			}
			if (dataExtra!=null)
			{
				foreach (KeyValuePair<string, string> pair in dataExtra)
				{
					newIntent.PutExtra(pair.Key,pair.Value);
				}
			}
			StartActivity(newIntent);
		}

	}
}
