/*
 * Watches page loads in a WebView and logs each page start and finish. When the owning activity is
 * the market screen, each page start is first checked by the market URL analyzer. Two reports then
 * go to the main screen over the message bus: whether the market has been entered, and the last
 * edu URL. Finally, an allowed URL gets a loading dialog, and a disallowed one is replaced by the
 * analyzer's redirect URL if it gave one.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using HttpMachine;
using Android.Graphics;
using System.IO;
using Java.Lang.Reflect;
using Java.Lang;
using Java.Util.Regex;
using Android.Graphics.Drawables;
using Android.Hardware.Display;
using Android.Views.InputMethods;
using Newtonsoft.Json;
using Android.Preferences;
using Android.Content.PM;
using Android.Provider;
using Android.Media;
using Environment = Android.OS.Environment;
using Path = System.IO.Path;
using Console = System.Console;
using Plugin.InAppBilling;
using and_eduplayer.managerdb;
using and_eduplayer.msgcomm;
using HelperZone;
using and_eduplayer.marketops;

namespace and_eduplayer
{
	internal class WebkitViewClient: WebViewClient{

		private Activity mainActivity = null;

		public WebkitViewClient(Activity mainActivity){
			this.mainActivity = mainActivity;
		}
		public override void OnLoadResource (Android.Webkit.WebView view, string url)
		{
			base.OnLoadResource (view, url);
		}
		public override void OnPageFinished (Android.Webkit.WebView view, string url)
		{
			base.OnPageFinished (view, url);
			HelperZone.HelperGeneral.log("Page ended : " + url);

		}
		public override void OnPageStarted (Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
		{
			HelperZone.HelperGeneral.log("Page started : " + url);

			if (this.mainActivity is MarketActivity) {
				string newURL = "";
				// analyzeURL returns whether the URL may load and can fill newURL with a redirect
				// target. Because newURL starts empty, an empty value afterwards means no
				// redirect.
				bool checkURL = EduMarketAnalyzer.analyzeURL ((mainActivity as MarketActivity), url, out newURL);

				if ((mainActivity as MarketActivity).getConfigData ().edumarketConfig.hasEnterMarket) {
					HelperAndroid.sendMessageBus (mainActivity, HelperZone.HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, HelperZone.HelperCommProtocol.MESSAGE_BUS_DATA_HAS_VISITED_MARKET);
				}

				// Sent on every market page start, whether or not the URL was allowed.
				HelperAndroid.sendMessageBus (mainActivity, HelperZone.HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, 
					HelperZone.HelperCommProtocol.MESSAGE_BUS_DATA_SEND_LAST_EDU_URL,
				   (mainActivity as MarketActivity).getConfigData ().edumarketConfig.lastEduURL
				);

				if (checkURL) {
					HelperZone.HelperGeneral.log ("Page started allowed : " + url);

					// The dialog and the redirect are posted through RunOnUiThread rather than run
					// inline in the callback.
					this.mainActivity.RunOnUiThread (() => {
						(mainActivity as MarketActivity).createLoadingDialog ("Mengambil data dari Pasar FendaZa . . .", url, false, "", null);
					});
				} else {
					// A disallowed URL with no replacement gets no further action here.
					if (newURL != "") {
						HelperZone.HelperGeneral.log ("Page started not allowed and redirect to : " + newURL);

						this.mainActivity.RunOnUiThread (() => {
							(mainActivity as MarketActivity).loadSpecificURL (newURL);
						});
					}

				}

			}

		}

		public override void OnScaleChanged (Android.Webkit.WebView view, float oldScale, float newScale)
		{
			base.OnScaleChanged (view, oldScale, newScale);
		}

	}
}
