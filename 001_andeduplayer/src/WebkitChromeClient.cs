/*
 * Turns JavaScript console output from the hosted page into a command channel. A console message
 * whose text starts with the browser console prefix (compared case-insensitively) is logged. It is
 * then handed to the message processor along with the activity, web view, DB and config captured
 * at construction. All other console messages are ignored.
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
using HelperZone;
using and_eduplayer.msgcomm;
using and_eduplayer.marketops;

namespace and_eduplayer
{
	internal class WebkitChromeClient: WebChromeClient{

		Android.Webkit.WebView refWebView = null;
		Activity mainActivity = null;
		DBManager bossDB = null;
		HelperZone.ConfigBase config = null;

		/// <summary>
		/// Only stores the references and checks none of them, so bossDB may be null here.
		/// </summary>
		public WebkitChromeClient(Android.Webkit.WebView wv, Activity mainActivity
			, HelperZone.ConfigBase config
			, DBManager bossDB
			)
		{
			this.refWebView = wv;
			this.mainActivity = mainActivity;
			this.config = config;
			this.bossDB = bossDB;
		}
		public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
		{
			// Any exception from matching or handling is caught and dropped, so a bad message
			// never escapes this WebView callback.
			try
			{
				if (consoleMessage.Message ().ToLower().StartsWith (HelperZone.HelperCommProtocol.BROWSER_CONSOLE_PREFIX.ToLower ()))
				{
					HelperZone.HelperGeneral.log ("Console EDU message data : " + consoleMessage.Message ());

					// The full message is passed on with the prefix still attached. The main screen makes
					// this client before its DB exists, so its DB is taken from it then.
					MessageProcessor.handleWebMessage (mainActivity, refWebView, bossDB ?? (mainActivity as MainActivity)?.getBossDB (), this.config, consoleMessage.Message ());
				}

			}catch(System.Exception ex){
			} 

			// Returns true for every message, so the WebView treats each one as handled, including
			// unprefixed ones and ones whose handling failed.
			return true;
		}
	}
}
