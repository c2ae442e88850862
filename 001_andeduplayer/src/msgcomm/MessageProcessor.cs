/*
 * Dispatches text messages sent from a web page's console to native actions, running the first
 * branch whose command name appears in the lower-cased message and ignoring messages that match
 * none. Each branch checks which activity type received the message, splits the message into
 * tokens, checks the token count, and then does one of three things: calls the activity, calls the
 * database manager or downloader, or posts a message-bus message to the main activity. Replies
 * loaded straight into the WebView are built as javascript: URLs and loaded inside RunOnUiThread,
 * since WebView calls must run on the UI thread. Market branches read and change the shared config
 * object, and several persist it with savePrivateConfigFile afterwards.
 */
using System;
using Android.App;
using Android.Webkit;
using and_eduplayer.managerdb;
using HelperZone;
using System.Collections.Generic;
using System.Threading;
using Java.IO;
using Android.Content;
using and_eduplayer.marketops;

namespace and_eduplayer.msgcomm
{
	/// <summary>
	/// Holds only the static dispatcher and keeps no state of its own. All state lives in the
	/// passed-in activity, config and database manager.
	/// </summary>
	public class MessageProcessor
	{
		/// <summary>
		/// Matching is a case-insensitive substring test down an else-if chain, so only the first
		/// branch whose command name appears anywhere in data runs. Where one command name contains
		/// another, the longer one must be tested first, or the shorter branch takes its messages.
		/// Reordering branches can therefore reroute commands. A branch whose activity type or
		/// token count doesn't fit does nothing and sends no reply. data must be non-null, since
		/// ToLower is called on it first.
		/// </summary>
		public static void handleWebMessage (Activity mainActivity, WebView refWebView, DBManager bossDB, ConfigBase config, String data) 
		{
			// Unlike the other branches, the exit command must start the message (index 0), not
			// merely appear in it.
			if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EXIT_COMMAND.ToLower()) == 0) {
				if (mainActivity is MainActivity) {
					// Only MainActivity handles exit, and the kill request is posted to the UI
					// thread rather than run on the calling thread.
					mainActivity.RunOnUiThread (() => {
						(mainActivity as MainActivity).killMeDeliberately ();
					});
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_ADD_FAVORITE.ToLower()) >= 0) {
				if (mainActivity is PlayerActivity) {
					HelperGeneral.log ("Add favorite Console:" + data);
					// RemoveEmptyEntries drops empty fields, so adjacent separators create no
					// empty token. A message with an empty content ID leaves one token and fails
					// the count check below.
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					HelperGeneral.log ("Add favorite Console has data :: " + command.Length);
					// The substring match above also accepts messages where the name sits
					// elsewhere. This exact match on the first token confirms the form name,
					// separator, content ID.
					if (command.Length == 2 && command [0].ToLower () == HelperCommProtocol.BROWSER_CONSOLE_ADD_FAVORITE.ToLower ()) {
						HelperGeneral.log ("Add favorite console has key data");

						String jsScript = "";

						try {
							// true adds the favorite; the removal branch below passes false to the
							// same call. On success the page gets its set-data callback with the
							// content ID escaped for a JS string literal; on failure it gets a
							// plain alert.
							if (bossDB.favoriteContent (true, command [1])) {
								jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_DATA + "('" + HelperCommProtocol.CB_BROWSER_CONSOLE_ADD_FAVORITE + "','" + HelperHTTP.encodeStringForJS (command [1]) + "')";
							} else {
								jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('Penambahan data favorit gagal dilakukan !')";
							}

							HelperGeneral.log ("Add favorite replyJS : " + jsScript);
							// The reply is queued to a pool thread, which then posts it to the UI
							// thread, so it runs after this method returns. Loading a javascript:
							// URL runs the script inside the page.
							ThreadPool.QueueUserWorkItem ((o) => {
								mainActivity.RunOnUiThread (() => {
									refWebView.LoadUrl (jsScript);
								});
							});
						} catch (Exception xi) {
							// Exceptions from the database call or the encoding are only logged,
							// and in that case no reply reaches the page.
							HelperGeneral.log ("Add favorite error : " + xi.Message);
						}
					}
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_REMOVE_FAVORITE.ToLower()) >= 0) {
				// Same shape as adding a favorite but without the try/catch, so a database
				// exception here propagates to the caller.
				if (mainActivity is PlayerActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2 && command [0].ToLower () == HelperCommProtocol.BROWSER_CONSOLE_REMOVE_FAVORITE.ToLower ()) {
						String jsScript = "";
						if (bossDB.favoriteContent (false, command [1])) {
							jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_DATA + "('" + HelperCommProtocol.CB_BROWSER_CONSOLE_REMOVE_FAVORITE + "','" + HelperHTTP.encodeStringForJS (command [1]) + "')";
						} else {
							jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('Penghapusan data favorit gagal dilakukan !')";
						}
						HelperGeneral.log ("Remove facorite replyJS : " + jsScript);
						ThreadPool.QueueUserWorkItem ((o) => {
							mainActivity.RunOnUiThread (() => {
								refWebView.LoadUrl (jsScript);
							});
						});
						return;
					}
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_DEL_CONTENT.ToLower()) >= 0) {
				// Content deletion is handled only in MarketActivity. It splits on
				// BROWSER_CONSOLE_MESSAGE_CHAR, a different separator from the favorite branches.
				if (mainActivity is MarketActivity) {
					String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_CHAR,System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2 && command [0].ToLower () == HelperCommProtocol.BROWSER_CONSOLE_DEL_CONTENT.ToLower ()) {
						String jsScript = "";

						List<String> runtimeFiles;
						String sourceContent;

						// removeContent fills runtimeFiles with the names of files belonging to
						// the content. The database record is removed first; the files on disk are
						// deleted only if that succeeds.
						if(bossDB.removeContent(command[1],out runtimeFiles,out sourceContent)){
							jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_DATA + "('" + HelperCommProtocol.CB_BROWSER_CONSOLE_DEL_CONTENT + "','" + HelperHTTP.encodeStringForJS (command [1]) + "')";

							// Each runtime file sits in the runtime-data folder inside the app's
							// external files directory. Files already gone are skipped rather than
							// treated as errors.
							foreach (String fileName in runtimeFiles) {
								File refContentFile = new File (mainActivity.GetExternalFilesDir (null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + fileName);
								if (refContentFile.Exists ()) {
									refContentFile.Delete ();
								}

							}
							// After the runtime files, the content's own folder is removed, and
							// the deleted content ID is sent to the main activity over the message
							// bus.
							HelperAndroid.removeMarketContentFileAndFolder(command [1]);
							HelperAndroid.sendMessageBus (mainActivity, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[] {
								HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_DATA,
								command[1]
							});
						} else {
							jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('Penghapusan data materi gagal dilakukan !')";
						}
						HelperGeneral.log ("del content replyJS : " + jsScript);
						ThreadPool.QueueUserWorkItem ((o) => {
							mainActivity.RunOnUiThread (() => {
								refWebView.LoadUrl (jsScript);
							});
						});

						// The reload-state message goes to the main activity whether or not the
						// delete succeeded.
						HelperAndroid.sendMessageBus (mainActivity, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[] {
							HelperCommProtocol.MESSAGE_BUS_DATA_RELOAD_STATE
						});

						return;
					}
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_NOTE_ADD.ToLower()) >= 0) {
				// Note commands run for any activity type and use the same single-character
				// separator as content deletion. A note add has three tokens: name, first argument
				// and note text.
				String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_CHAR,System.StringSplitOptions.RemoveEmptyEntries);
				if (command.Length == 3 && command [0].ToLower () == HelperCommProtocol.BROWSER_CONSOLE_NOTE_ADD.ToLower ()) {
					String jsScript = "";

					// addNote returns the new note's ID, with an empty string meaning failure. The
					// ID goes back to the page as is, while the note text is escaped for JS.
					String noteID = bossDB.addNote(command[1],command[2]);
					if (noteID != "") {
						jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_DATA + "('" + HelperCommProtocol.CB_BROWSER_CONSOLE_NOTE_ADD + "','" + noteID + "','"+HelperHTTP.encodeStringForJS(command[2])+"')";
					} else {
						jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('Penambahan data catatan materi gagal dilakukan !')";
					}
					HelperGeneral.log ("Add notes replyJS : " + jsScript);
					ThreadPool.QueueUserWorkItem ((o) => {
						mainActivity.RunOnUiThread (() => {
							refWebView.LoadUrl (jsScript);
						});
					});
					return;
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_NOTE_EDIT.ToLower()) >= 0) {
				String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_CHAR,System.StringSplitOptions.RemoveEmptyEntries);
				// Edit needs four tokens. command[1] goes to editNote, but only tokens 2 and 3 are
				// echoed back to the page.
				if (command.Length == 4 && command [0].ToLower () == HelperCommProtocol.BROWSER_CONSOLE_NOTE_EDIT.ToLower ()) {
					String jsScript = "";

					if(bossDB.editNote(command[1],command[2],command[3])){
						jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_DATA + "('" + HelperCommProtocol.CB_BROWSER_CONSOLE_NOTE_EDIT + "','" + HelperHTTP.encodeStringForJS(command [2]) + "','"+HelperHTTP.encodeStringForJS(command[3])+"')";
					} else {
						jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('Perubahan data catatan materi gagal dilakukan !')";
					}
					HelperGeneral.log ("Edit notes replyJS : " + jsScript);
					ThreadPool.QueueUserWorkItem ((o) => {
						mainActivity.RunOnUiThread (() => {
							refWebView.LoadUrl (jsScript);
						});
					});
					return;
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_NOTE_DELETE.ToLower()) >= 0) {
				String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_CHAR,System.StringSplitOptions.RemoveEmptyEntries);
				if (command.Length == 3 && command [0].ToLower () == HelperCommProtocol.BROWSER_CONSOLE_NOTE_DELETE.ToLower ()) {
					String jsScript = "";

					// removeNote takes two arguments, and only the second is echoed back in the
					// set-data callback.
					if(bossDB.removeNote(command[1],command[2])){
						jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_SET_DATA + "('" + HelperCommProtocol.CB_BROWSER_CONSOLE_NOTE_DELETE + "','" + HelperHTTP.encodeStringForJS(command [2]) + "')";
					} else {
						jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('Penghapusan data catatan materi gagal dilakukan !')";
					}
					HelperGeneral.log ("Remove notes replyJS : " + jsScript);
					ThreadPool.QueueUserWorkItem ((o) => {
						mainActivity.RunOnUiThread (() => {
							refWebView.LoadUrl (jsScript);
						});
					});
					return;
				}

			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_PLAYER_CHANGE_LANGUAGE.ToLower()) >= 0) {
				if (mainActivity is MainActivity) {
					String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_CHAR,System.StringSplitOptions.RemoveEmptyEntries);
					// Only the token count is checked here, not the first token, and the second
					// token is passed straight to changeLanguage.
					if (command.Length == 2) {
						(mainActivity as MainActivity).changeLanguage (command [1]);
					}
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_PLAYER_DOWNLOAD_INFO.ToLower()) >= 0) {
				if (mainActivity is PlayerActivity) {
					// The alert text comes from the player's translation table rather than a
					// literal. This reply is posted straight to RunOnUiThread without the
					// pool-thread hop.
					String jsScript = "javascript:" + HelperCommProtocol.JS_SCRIPT_ALERT_MESSAGE + "('" + (mainActivity as PlayerActivity).translateLang("player.info.download_widget_media") + "')";
					HelperGeneral.log ("download info : " + jsScript);
					mainActivity.RunOnUiThread (() => {
						refWebView.LoadUrl (jsScript);
					});
				}
			} else if (data.ToLower().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_GOTO_MARKET.ToLower()) >= 0) {
				// Once the market has been entered, inMarketView stops the market view from
				// opening twice. It is set before the thread starts, so a second message arriving
				// in between is ignored.
				if (config.edumarketConfig.hasEnterMarket) {
					if (!config.edumarketConfig.inMarketView) {
						config.edumarketConfig.inMarketView = true;
						new Thread(new ThreadStart(delegate {
							mainActivity.RunOnUiThread (() => {
								(mainActivity as MainActivity).gotoMarketView ("");
							});
						})).Start();

					}
				} else {
					// Before the first entry, an agreed EULA leads to the connect-init screen;
					// otherwise the EULA screen is loaded first.
					if (config.eulaMarketAgree) {
						mainActivity.RunOnUiThread (() => {
							(mainActivity as MainActivity).gotoMarketView (HelperAndroid.ACTIVITY_SPECIAL_CONNECT_INIT);
						});
					} else {
						ThreadPool.QueueUserWorkItem ((o) => {
							mainActivity.RunOnUiThread (() => {
								(mainActivity as MainActivity).gotoMarketView (HelperAndroid.ACTIVITY_SPECIAL_LOAD_EULA);
							});
						});
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_EM_BACKTO_PLAYER.ToLower())>=0){
				(mainActivity as MarketActivity).getConfigData ().edumarketConfig.inMarketView = false;

				//======>> now get the id
				int separatorIndex = data.IndexOf ("|");
				// The account ID is everything after the first '|'; for example "cmd|abc42" gives
				// "abc42". Without a '|' the stored account is left unchanged.
				if (separatorIndex >= 0) {
					String accountID = data.Substring (separatorIndex + 1);
					// The config is written to disk only when the ID is non-empty and differs from
					// the stored one, so repeated returns with the same account cause no write.
					if (accountID != "" && accountID != config.accountEdu) {
						config.accountEdu = accountID;
						HelperAndroid.savePrivateConfigFile (mainActivity, config.getXMLConfigByte (), config.configFile);
					}
				}

				// The engine view is opened even when no account ID came with the message.
				ThreadPool.QueueUserWorkItem ((o) => {
					mainActivity.RunOnUiThread (() => {
						(mainActivity as MarketActivity).gotoEngineView ("");
					});
				});

			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_EM_ACCEPT_EULA.ToLower())>=0){
				// The agreement is set in memory before the main activity is notified and the
				// config is saved, so the saved config already holds it.
				config.eulaMarketAgree = true;
				if(mainActivity is MarketActivity){
					HelperAndroid.sendMessageBus (mainActivity,HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN,new Object[]{
						HelperCommProtocol.MESSAGE_BUS_DATA_EULA_AGREED
					});
				}
				HelperAndroid.savePrivateConfigFile (mainActivity, config.getXMLConfigByte (), config.configFile);

				// The cancel helper is given the same market config object that the connector
				// below works with.
				EduMarketCancelDialog ccl = new EduMarketCancelDialog ();
				ccl.refConfig = config.edumarketConfig;
				HelperGeneral.log ("new progress loading berfore");
				// The loading dialog is only posted to the UI thread here. The log lines around it
				// bracket the posting, not the dialog's display.
				mainActivity.RunOnUiThread (() => {
					(mainActivity as MarketActivity).createLoadingDialog ("Melakukan koneksi ke Pasar FendaZa . . .", "", false, "", null);
				});
				HelperGeneral.log ("new progress loading after");

				// connectionCanceled is cleared before the connect starts, so a cancel left over
				// from an earlier attempt doesn't stop this one. The connect itself runs on a pool
				// thread, off the calling thread.
				config.edumarketConfig.connectionCanceled = false;
				ThreadPool.QueueUserWorkItem ((o) => {
					EduMarketConnector.performConnect_V1 (config, mainActivity, ccl, "", "", false);
				});

			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_EM_PRELOADER_SHOWN.ToLower())>=0){
				(mainActivity as MarketActivity).hideInitDialog (false, true, "", false);
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_EM_DEAUTHORIZE_DEVICE.ToLower())>=0){
				(mainActivity as MarketActivity).getConfigData ().edumarketConfig.reset (true);
				(mainActivity as MarketActivity).getConfigData ().deauthorizeData ();
				(mainActivity as MarketActivity).getDBManager ().performRecentViewClear ();
				// The market reset, deauthorization and recent-view clear above all happen before
				// this save, so the saved config reflects the deauthorized state.
				HelperAndroid.savePrivateConfigFile (mainActivity, (mainActivity as MarketActivity).getConfigData ().getXMLConfigByte (), (mainActivity as MarketActivity).getConfigData ().configFile);


				// The reconnect that follows repeats the EULA-acceptance sequence: cancel helper,
				// loading dialog, cleared cancel flag, then connect on a pool thread.
				EduMarketCancelDialog ccl = new EduMarketCancelDialog ();
				ccl.refConfig = config.edumarketConfig;
				mainActivity.RunOnUiThread (() => {
					(mainActivity as MarketActivity).createLoadingDialog ("Melakukan koneksi ke Pasar FendaZa . . .", "", false, "", null);
				});
				HelperGeneral.log ("new progress loading after");
				config.edumarketConfig.connectionCanceled = false;
				ThreadPool.QueueUserWorkItem ((o) => {
					EduMarketConnector.performConnect_V1 (config, mainActivity, ccl, "", "", false);
				});
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_PLAYER_INIT_OPEN.ToLower())>=0){
				HelperGeneral.log ("call init player open book: "+data);
				// Opening a book works from either the main or the market activity. Both take the
				// content ID from token 1 and start the player at page 0.
				if (mainActivity is MainActivity) {
					String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY,System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {

						// With the day-owned mechanism on, an expired rental ends the method here,
						// so the player never opens and nothing is sent back.
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
							if (!(mainActivity as MainActivity).getBossDB ().isRentalDayForIDStillValid(command [1])) {
								return;
							}
						}

						(mainActivity as MainActivity).getResourceFetcherThread ().changeSystemParameter (command [1], 0);

						// The content ID reaches the player activity through this parameter
						// dictionary, keyed by ACTIVITY_PARAM_SPEC_CONTENT_ID.
						Dictionary<String,String> param = new Dictionary<String,String>();
						param.Add (HelperAndroid.ACTIVITY_PARAM_SPEC_CONTENT_ID, command [1]);

						mainActivity.RunOnUiThread (() => {
							(mainActivity as MainActivity).gotoPlayerView (HelperAndroid.ACTIVITY_SPECIAL_OPEN_PLAYER, param);
						});
					}
				} else if (mainActivity is MarketActivity) {
					String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY,System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {
						// The market activity doesn't call the resource fetcher itself. It asks
						// the main activity over the message bus, sending the page as the string
						// "0" to match the 0 passed in the branch above.
						HelperAndroid.sendMessageBus (mainActivity,HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN,new Object[]{
							HelperCommProtocol.MESSAGE_BUS_DATA_ADAPT_RESOURCE_THREAD,
							command[1],
							"0"
						});

						Dictionary<String,String> param = new Dictionary<String,String>();
						param.Add (HelperAndroid.ACTIVITY_PARAM_SPEC_CONTENT_ID, command [1]);

						mainActivity.RunOnUiThread (() => {
							(mainActivity as MarketActivity).gotoPlayerView (HelperAndroid.ACTIVITY_SPECIAL_OPEN_PLAYER, param);
						});
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_PLAYER_SWITCH_PAGE.ToLower())>=0){
				HelperGeneral.log ("call switch page player switch page : "+data);
				if (mainActivity is PlayerActivity) {
					// Page switching splits on SPECIAL_CONSOLE_MESSAGE_SEPARATOR. int.Parse throws
					// on a non-numeric page before any state changes.
					String[] command = data.Split(HelperCommProtocol.SPECIAL_CONSOLE_MESSAGE_SEPARATOR,System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {
						(mainActivity as PlayerActivity).currentPageIndex = int.Parse (command [1]);

						// The main activity gets the opened content ID and the page exactly as
						// sent, still as a string.
						HelperAndroid.sendMessageBus (mainActivity,HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN,new Object[]{
							HelperCommProtocol.MESSAGE_BUS_DATA_ADAPT_RESOURCE_THREAD,
							(mainActivity as PlayerActivity).getConfigData().openedPlayerID,
							command[1]
						});

						mainActivity.RunOnUiThread (() => {
							(mainActivity as PlayerActivity).switchPageContent (command [1]);
						});
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_PLAYER_BACK_TO_ENGINE.ToLower())>=0){
				if (mainActivity is PlayerActivity) {
					(mainActivity as PlayerActivity).currentPageIndex = -1;
					// Leaving the player sets the page index to -1 and sends the same value to the
					// main activity as the string "-1".
					HelperAndroid.sendMessageBus (mainActivity,HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN,new Object[]{
						HelperCommProtocol.MESSAGE_BUS_DATA_ADAPT_RESOURCE_THREAD,
						(mainActivity as PlayerActivity).getConfigData().openedPlayerID,
						"-1"
					});
					mainActivity.RunOnUiThread (() => {
						(mainActivity as PlayerActivity).gotoEngineView ("",false);
					});
				} 
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_CONTENT_SAMPLE.ToLower ()) >= 0) {
				//!! special request for downloading sample content
				if (mainActivity is MainActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					// A sample download has four tokens: name, content ID, URL, and URL-encoded
					// title. The ID gets the sample postfix, and the decoded, trimmed title gets
					// the sample prefix.
					if (command.Length == 4) {
						String cid = command [1] + HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX;
						String ctitle = HelperEduStore.DEPLOY_SAMPLE_PAGE_TITLE_PREFIX + HelperHTTP.decodeHTTPRequest (command [3]).Trim ();
						String curl = command [2];

						(mainActivity as MainActivity).getDownloaderThread ().postNewJob (cid, ctitle, curl);
					}
				}
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_CONTENT.ToLower ()) >= 0) {
				if (mainActivity is MainActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 4) {
						String cid = command [1];
						// Same token layout as the sample branch, with the ID used as sent and the
						// title decoded and trimmed.
						String ctitle = HelperHTTP.decodeHTTPRequest (command [3]).Trim ();
						String curl = command [2];

						(mainActivity as MainActivity).getDownloaderThread ().postNewJob (cid, ctitle, curl);
					}
				} 
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_CANCEL_ALL.ToLower ()) >= 0) {
				if (mainActivity is MainActivity) {
					(mainActivity as MainActivity).getDownloaderThread ().cancelAllDownload(false);
				}
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_REMOVE_FROM_LIST.ToLower ()) >= 0) {
				if (mainActivity is MainActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {
						String cid = command [1];
						(mainActivity as MainActivity).getDownloaderThread ().removeDownloadFromList (cid);
					}
				}
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_CANCEL.ToLower ()) >= 0) {
				if (mainActivity is MainActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {
						String cid = command [1];
						(mainActivity as MainActivity).getDownloaderThread ().cancelDownload (cid);
					}
				}
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_RETRY_ALL.ToLower ()) >= 0) {
				if (mainActivity is MainActivity) {
					(mainActivity as MainActivity).getDownloaderThread ().retryAllDownload ();
				}
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_RETRY.ToLower ()) >= 0) {
				if (mainActivity is MainActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					// Retry needs three tokens: name, content ID and URL. The title is passed as
					// empty.
					if (command.Length == 3) {
						String cid = command [1];
						String curl = command [2];
						(mainActivity as MainActivity).getDownloaderThread ().retryDownload (cid, "", curl);
					}
				}
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_DL_RETRY_MARKET.ToLower ()) >= 0) {
				if (mainActivity is MarketActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					// The market retry puts the title before the URL, unlike the download
					// branches. It forwards all three values to the main activity, which holds the
					// downloader.
					if (command.Length == 4) {
						String cid = command [1];
						String ctitle = command [2];
						String curl = command [3];

						HelperAndroid.sendMessageBus (mainActivity,HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new Object[]{
							HelperCommProtocol.MESSAGE_BUS_DATA_RETRY_DOWNLOAD_FROM_MARKET,
							cid,
							ctitle,
							curl
						});

					}
				}
			} else if (data.ToLower ().IndexOf (HelperCommProtocol.BROWSER_CONSOLE_EM_ON_CDETAIL_COMPLETE.ToLower ()) >= 0) {
				if (mainActivity is MarketActivity) {
					String[] command = data.Split (HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY, System.StringSplitOptions.RemoveEmptyEntries);
					// The URL is kept as the current content-detail package in the in-memory
					// market config; it isn't saved to disk here.
					if (command.Length == 2) {
						String curl = command [1];
						(mainActivity as MarketActivity).getConfigData ().edumarketConfig.currentCDetailPackage = curl;
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_SEND_SECURE_PRIVATE_KEY_HTML_ENGINE.ToLower ())>=0){ 
				if (mainActivity is MainActivity) {
					HelperGeneral.log("console sec priv engine received");
					// Key messages split on PRIVATE_KEY_SEPARATOR_CHAR into the name and the
					// page's key.
					String[] temp = data.Split (HelperCommProtocol.PRIVATE_KEY_SEPARATOR_CHAR, System.StringSplitOptions.RemoveEmptyEntries);
					if (temp.Length == 2) {
						HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_HTML = temp [1];
						// genPrivateKeyEngine must run after the page's key is stored and before
						// the app key is read for the reply; this order has to stay.
						HelperAndroid.HTTPSecuritySystem.genPrivateKeyEngine ();

						String js = "javascript:"+HelperCommProtocol.JS_SCRIPT_SECURE_PRIVATE_KEY_APPS+"('"+HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_APPS+"')";
						// With the WebSocket server active, the reply goes as "function=>key" text
						// over the socket instead of as a javascript: call.
						if (HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER) {
							(mainActivity as MainActivity).sendWebSocketMessage (HelperCommProtocol.JS_SCRIPT_SECURE_PRIVATE_KEY_APPS+"=>"+HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_APPS);
						} else {
							(mainActivity as MainActivity).callJSOnThisWebView (js, 0);
						}

					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_SEND_SECURE_PRIVATE_KEY_HTML_PLAYER.ToLower ())>=0){
				if (mainActivity is PlayerActivity) {
					HelperGeneral.log("console sec priv player received");
					String[] temp = data.Split (HelperCommProtocol.PRIVATE_KEY_SEPARATOR_CHAR, System.StringSplitOptions.RemoveEmptyEntries);
					if (temp.Length == 2) {
						HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_HTML = temp [1];
						// Same exchange for the player, using the player's key fields. The reply
						// always goes through callJSOnThisWebView.
						HelperAndroid.HTTPSecuritySystem.genPrivateKeyBsePlayer ();

						String js = "javascript:"+HelperCommProtocol.JS_SCRIPT_SECURE_PRIVATE_KEY_APPS+"('"+HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_APPS+"')";
						HelperGeneral.log("console sec priv player send");
						(mainActivity as PlayerActivity).callJSOnThisWebView (js);

					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_CHAPTER_NAVIGATE.ToLower())>=0){
				if (mainActivity is PlayerActivity) {
					String[] command = data.Split(HelperCommProtocol.SPECIAL_CONSOLE_MESSAGE_SEPARATOR,System.StringSplitOptions.RemoveEmptyEntries);
					// The page sends a 1-based chapter number, and closeNavigationMenu gets it
					// 0-based: "3" becomes 2. A non-numeric value makes int.Parse throw.
					if (command.Length == 2) {
						(mainActivity as PlayerActivity).closeNavigationMenu (false, int.Parse (command [1])-1);
					}
				} 
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_CHAPTER_CLOSE.ToLower())>=0){
				// Closing without navigating passes true and -999 as the chapter index.
				if (mainActivity is PlayerActivity) {
					(mainActivity as PlayerActivity).closeNavigationMenu (true, -999);
				} 
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_TOPUP_VOUCHER_DEVICE_SPECIFIC.ToLower ())>=0){
				if (mainActivity is MainActivity) {
					HelperGeneral.log("console purchase voucher : "+data);
					String[] temp = data.Split (HelperCommProtocol.PRIVATE_KEY_SEPARATOR_CHAR, System.StringSplitOptions.RemoveEmptyEntries);
					if (temp.Length == 2) {
						// The purchase runs on a pool thread, with token 1 as the voucher
						// argument, so billing work stays off the calling thread.
						ThreadPool.QueueUserWorkItem ((o) => {
							EduMarketAndroidBillingHandlerV2.helperBuyVoucher(mainActivity,(mainActivity as MainActivity).getGoogleInAppManager(),temp[1]);
						});
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_TAP_DOWN.ToLower	())>=0){
				// Tap down passes true and tap up passes false to the same method.
				if (mainActivity is PlayerActivity) {
					(mainActivity as PlayerActivity).triggerTapUpDown (true);
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_TAP_UP.ToLower() )>=0){
				if (mainActivity is PlayerActivity) {
					(mainActivity as PlayerActivity).triggerTapUpDown (false);
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_LOCAL_SERVER_SELECT.ToLower())>=0){
				String[] command = data.Split(HelperCommProtocol.BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY,System.StringSplitOptions.RemoveEmptyEntries);
				// The address comes from token 1 and is applied only when the server doesn't use
				// the secure protocol. There is no count check, so the message must carry that
				// token.
				if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL && mainActivity is MainActivity) {
					(mainActivity as MainActivity).setLocalServerTargetIP (command[1]);
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_MIDTRANS_NOTIFICATION_SUCCESS.ToLower())>=0){
				// The three notification branches differ only in the status word. Each reloads the
				// engine on a pool thread and hands the page the status both as a javascript: URL
				// and in "function=>status" form.
				if (mainActivity is MainActivity) {
					String js = "javascript:" + HelperCommProtocol.JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION + "('success')";
					ThreadPool.QueueUserWorkItem ((o) => {
						(mainActivity as MainActivity).reloadEngineSystem();
					});
					(mainActivity as MainActivity).setJSMidtransExternal (js, HelperCommProtocol.JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION + "=>success");
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_MIDTRANS_NOTIFICATION_PENDING.ToLower())>=0){
				if (mainActivity is MainActivity) {
					String js = "javascript:" + HelperCommProtocol.JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION + "('pending')";
					ThreadPool.QueueUserWorkItem ((o) => {
						(mainActivity as MainActivity).reloadEngineSystem();
					});
					(mainActivity as MainActivity).setJSMidtransExternal (js, HelperCommProtocol.JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION + "=>pending");
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_MIDTRANS_NOTIFICATION_ERROR.ToLower())>=0){
				if (mainActivity is MainActivity) {
					String js = "javascript:" + HelperCommProtocol.JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION + "('error')";
					ThreadPool.QueueUserWorkItem ((o) => {
						(mainActivity as MainActivity).reloadEngineSystem();
					});
					(mainActivity as MainActivity).setJSMidtransExternal (js, HelperCommProtocol.JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION + "=>error");
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_NOTES_ADD.ToLower())>=0){
				if (mainActivity is PlayerActivity) {
					String[] command = data.Split(HelperCommProtocol.SPECIAL_CONSOLE_MESSAGE_SEPARATOR,System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {
						char[] delim = new char[]{','};
						// The tap position arrives as "x,y" in token 1; for example "120,45" gives
						// x 120 and y 45. Convert.ToInt32 throws on non-numeric parts.
						String[] coords = command [1].Split (delim, StringSplitOptions.RemoveEmptyEntries);
						if (coords.Length == 2) {
							int x = System.Convert.ToInt32 (coords [0]);
							int y = System.Convert.ToInt32 (coords [1]);

							HelperGeneral.log ("notes add in coordinate : " + coords [0] + "/" + coords [1]);
							(mainActivity as PlayerActivity).helperAddNewNote (x, y);
						}
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_NOTES_VIEW_PLAYER.ToLower())>=0){
				HelperGeneral.log ("close the window due to successful ops");
				if (mainActivity is PlayerActivity) {
					String[] command = data.Split(HelperCommProtocol.SPECIAL_CONSOLE_MESSAGE_SEPARATOR,System.StringSplitOptions.RemoveEmptyEntries);
					// Token 1 is the page number passed when the notes dialog closes after a
					// successful operation.
					if (command.Length == 2) {
						HelperGeneral.log ("close the window due to successful ops to page : " + command [1]);
						(mainActivity as PlayerActivity).helperCloseCancelNotesDialog (System.Convert.ToInt32 (command[1]));
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_NOTES_CLOSE_CANCEL.ToLower())>=0
				|| data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_NOTES_CLOSE.ToLower())>=0){
				// Either close command shuts the notes dialog with -1, where the branch above
				// passes a page number.
				HelperGeneral.log ("command notes dialog for closing");
				if (mainActivity is PlayerActivity) {
					HelperGeneral.log ("notes dialog closed");
					(mainActivity as PlayerActivity).helperCloseCancelNotesDialog (-1);
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_NOTES_DETAIL.ToLower())>=0){
				if (mainActivity is PlayerActivity) {
					String[] command = data.Split(HelperCommProtocol.SPECIAL_CONSOLE_MESSAGE_SEPARATOR,System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {
						// Token 1 is the note ID whose detail is opened.
						HelperGeneral.log ("request open notes detail : " + command [1]);
						(mainActivity as PlayerActivity).helperOpenNote (command[1]);
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_NOTES_EDIT.ToLower())>=0){
				if (mainActivity is PlayerActivity) {
					String[] command = data.Split(HelperCommProtocol.SPECIAL_CONSOLE_MESSAGE_SEPARATOR,System.StringSplitOptions.RemoveEmptyEntries);
					if (command.Length == 2) {
						HelperGeneral.log ("request edit notes data : " + command [1]);
						(mainActivity as PlayerActivity).helperEditNote (command[1]);
					}
				}
			} else if(data.ToLower().IndexOf(HelperCommProtocol.BROWSER_CONSOLE_NOTES_UPDATE_POSITION.ToLower())>=0){
				if(mainActivity is PlayerActivity){
					String[] command = data.Split(HelperCommProtocol.SPECIAL_CONSOLE_MESSAGE_SEPARATOR,System.StringSplitOptions.RemoveEmptyEntries);
					// Moving a note needs three tokens: name, note ID, and the new position as
					// "x,y", parsed the same way as in the note-add branch.
					if (command.Length == 3) {
						HelperGeneral.log ("request move notes data : " + command [1]);
						char[] delim = new char[]{','};
						String[] coords = command[2].Split (delim, StringSplitOptions.RemoveEmptyEntries);
						if (coords.Length == 2) {
							
							(mainActivity as PlayerActivity).helperUpdateNotePosition (command[1], System.Convert.ToInt32 (coords [0]), System.Convert.ToInt32 (coords [1]));
						}
					}
				}
			}
		} 
	}
}
