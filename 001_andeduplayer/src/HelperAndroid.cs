using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using and_eduplayer.bravomex;
using DSoft.MessageBus;
using HelperZone;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace and_eduplayer
{
	/// <summary>
	/// The app's Android side helpers : activity parameters, folders of the store content, the OBB,
	/// private files and preferences, hashes and the local crypt, the message bus, the header gate
	/// of the local server. One instance (androidAssistant) holds the Bluetooth gateway.
	/// </summary>
	public partial class HelperAndroid
	{
		/* 2015-11-25 : ANDROID SYSTEM */
		public static HelperAndroid 	androidAssistant 					= null;
		public static Context 			appContext 							= null;
		public static Activity 			CurrentRefActivity 					= null;
		/* services may start without the main activity, so the level is read here too */
		public static int 				androidVersion 						= (int)Android.OS.Build.VERSION.SdkInt;
		public static int 				androidMarsmallow 					= 23;

		/* google play product id -> voucher points of that in-app product */
		public static IDictionary<string, long> androidInAppVoucherMap 	= new Dictionary<string, long>();

		/* main activity alive marker (shared preferences) read by the services */
		public static string 	MAIN_ACTIVITY_LIVE_STATUS 					= "main_activity_live_status";
		public static string 	MAIN_ACTIVITY_ALIVE 						= "alive";
		public static string 	MAIN_ACTIVITY_DEAD 							= "dead";

		public static string 	PLAYER_SCALE_STATUS 						= "player_scale_status";
		public static float 	PLAYER_SCALE_DEFAULT 						= 1.0f;

		/* intent extras between main, market and player */
		public static string 	ACTIVITY_PARAM_ORIGIN 						= "activity_param_origin";
		public static string 	ACTIVITY_PARAM_SPECIAL 						= "activity_param_special";
		public static string 	ACTIVITY_PARAM_CONFIG_BASE 					= "activity_param_config_base";
		public static string 	ACTIVITY_PARAM_CONFIG_EDUMARKET 			= "activity_param_config_edumarket";
		public static string 	ACTIVITY_PARAM_CONFIG_DB 					= "activity_param_config_db";
		public static string 	ACTIVITY_PARAM_SPEC_CONTENT_ID 				= "activity_param_spec_content_id";

		public static string 	ACTIVITY_ORIGIN_MAIN 						= "origin_main";
		public static string 	ACTIVITY_ORIGIN_MARKET 						= "origin_market";
		public static string 	ACTIVITY_ORIGIN_PLAYER 						= "origin_player";

		public static string 	ACTIVITY_SPECIAL_CONNECT_FAILED_SHOW_DIALOG = "special_connect_failed_show_dialog";
		public static string 	ACTIVITY_SPECIAL_RELOAD_STATE 				= "special_reload_state";
		public static string 	ACTIVITY_SPECIAL_LOAD_EULA 					= "special_load_eula";
		public static string 	ACTIVITY_SPECIAL_CONNECT_INIT 				= "special_connect_init";
		public static string 	ACTIVITY_SPECIAL_OPEN_PLAYER 				= "special_open_player";

		public static int 		REQUEST_SAVE_IMAGE_TO_STORAGE 				= 5567899;

		/* folders : under FilesDir, under GetExternalFilesDir(null), under ExternalCacheDir */
		public static string 	ACTIVITY_INTERNAL_CACHE_FOLDER 				= "internal_cache";
		public static string 	DEPLOY_ADDITIONAL_CONTENT_PATH 				= "edumarket_content";
		public static string 	DEPLOY_COMPONENT_WIDGET_PATH 				= "edumarket_widgets";
		public static string 	FENDAZA_RUNTIME_COMPONENT_DATA_FILES 		= "runtime_component_data";
		public static string 	ACTIVITY_ACTION_TEMP_FOLDER 				= "action";
		/* legacy google purchases waiting for the store, one JSON file each, under FilesDir */
		public static string 	GOOGLE_PURCHASE_UNCONFIRMED_FOLDER 			= "google_unconfirmed";

		/* expansion file (OBB) */
		public static string 	DEPLOY_OBB_PASSWORD 						= "<DEPLOY_OBB_PASSWORD>";

		/* private preferences : machine ids and registration data per account */
		public static string 	CREDENTIAL_PREFERENCES_NAME 				= "edu_credential";
		public static string 	CREDENTIAL_MID_PREFIX 						= "mid_";
		public static string 	CREDENTIAL_REG_USER_PREFIX 					= "reg_user_";
		public static string 	CREDENTIAL_REG_VOUCHER_PREFIX 				= "reg_voucher_";
		public static string 	CREDENTIAL_REG_ACTIVATION_PREFIX 			= "reg_activation_";

		public HelperAndroid()
		{
		}

		#region log and bus

		public static void logAndroid(string message)
		{
			Android.Util.Log.Debug("eduplayer", message);
		}

		/// <summary>
		/// Posts on the message bus; receivers read ((object[])evnt.Data)[0] as the message id.
		/// </summary>
		public static void sendMessageBus(object sender, string eventId, params object[] data)
		{
			MessageBus.Post(eventId, sender, data);
		}

		/// <summary>
		/// No licence key is set : the XtsStream replacement needs none.
		/// </summary>
		public static void applyRebexLicense()
		{
		}

		#endregion

		#region device

		public static string getDeviceUID(Context ctx)
		{
			string uid = Android.Provider.Settings.Secure.GetString(ctx.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
			return uid == null ? "" : uid;
		}

		/// <summary>
		/// MAC address of the first working network interface that has one, "" when none.
		/// </summary>
		public static string getMacAddrees(Context ctx)
		{
			try
			{
				foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
				{
					if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
						continue;
					if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
						continue;

					byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
					if (mac.Length == 6)
						return string.Join(":", mac.Select(b => b.ToString("x2")));
				}
			}
			catch (System.Exception e)
			{
				HelperGeneral.log("mac address error : " + e.Message);
			}
			return "";
		}

		/// <summary>
		/// Reverse name lookup of an address, "" when it has none.
		/// </summary>
		public static string GetMachineNameFromIPAddress(string ipAddress)
		{
			try
			{
				IPHostEntry entry = Dns.GetHostEntry(ipAddress);
				if (entry != null && entry.HostName != null && entry.HostName != ipAddress)
					return entry.HostName;
			}
			catch (System.Exception)
			{
			}
			return "";
		}

		/// <summary>
		/// Same scheme as ConfigBase.genRandomID : letters from the Murmur hash of a new GUID.
		/// </summary>
		public static string genRandomID()
		{
			return new ConfigBase().genRandomID();
		}

		#endregion

		#region machine id and registration

		private static ISharedPreferences getCredentialPreferences(Context ctx)
		{
			return ctx.GetSharedPreferences(CREDENTIAL_PREFERENCES_NAME, FileCreationMode.Private);
		}

		/* stored MID of the account, "" when none */
		public static string getMIDForAccount(Context ctx, string account)
		{
			return getCredentialPreferences(ctx).GetString(HelperCrypto.hashSHA1(CREDENTIAL_MID_PREFIX + account), "");
		}

		public static void saveMIDToCredential(Context ctx, string account, string mid)
		{
			ISharedPreferencesEditor editor = getCredentialPreferences(ctx).Edit();
			editor.PutString(HelperCrypto.hashSHA1(CREDENTIAL_MID_PREFIX + account), mid);
			editor.Commit();
		}

		/* cached registration of a non Dratalin build, "" when absent */
		public static void getRegistrationDataNonDratalinForAccount(Context ctx, string account, out string user, out string voucher, out string activation)
		{
			ISharedPreferences prefs = getCredentialPreferences(ctx);
			user = prefs.GetString(HelperCrypto.hashSHA1(CREDENTIAL_REG_USER_PREFIX + account), "");
			voucher = prefs.GetString(HelperCrypto.hashSHA1(CREDENTIAL_REG_VOUCHER_PREFIX + account), "");
			activation = prefs.GetString(HelperCrypto.hashSHA1(CREDENTIAL_REG_ACTIVATION_PREFIX + account), "");
		}

		public static void saveRegistrationDataNonDratalinForAccount(Context ctx, string account, string user, string voucher, string activation)
		{
			ISharedPreferencesEditor editor = getCredentialPreferences(ctx).Edit();
			editor.PutString(HelperCrypto.hashSHA1(CREDENTIAL_REG_USER_PREFIX + account), user);
			editor.PutString(HelperCrypto.hashSHA1(CREDENTIAL_REG_VOUCHER_PREFIX + account), voucher);
			editor.PutString(HelperCrypto.hashSHA1(CREDENTIAL_REG_ACTIVATION_PREFIX + account), activation);
			editor.Commit();
		}

		/// <summary>
		/// Offline activation of non Dratalin builds. This build holds no activation key, so no
		/// input is accepted.
		/// </summary>
		public static bool validateRegistrationData(string mid, string user, string voucher, string activation)
		{
			return false;
		}

		#endregion

		#region private files and folders

		/// <summary>
		/// Writes the config bytes encrypted (the reader, prepareBaseConfig, decrypts them) into the
		/// folder the reader opens.
		/// </summary>
		public static void savePrivateConfigFile(Context ctx, byte[] data, string fileName)
		{
			string rootStructure = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
			using (MemoryStream plain = new MemoryStream(data))
			using (MemoryStream encrypted = HelperCrypto.cryptSystemData(true, plain, HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE)))
			using (FileStream output = new FileStream(Path.Combine(rootStructure, fileName), FileMode.Create, FileAccess.Write))
			{
				encrypted.CopyTo(output);
			}
		}

		public static void createDirInAppData(string relPath, Context ctx)
		{
			Java.IO.File dir = new Java.IO.File(ctx.GetExternalFilesDir(null), relPath);
			if (!dir.Exists())
				dir.Mkdirs();
		}

		/// <summary>
		/// Temp folder of the extracted audio and video caches.
		/// </summary>
		public static Java.IO.File getActionDirInTemp(Context ctx)
		{
			Java.IO.File dir = new Java.IO.File(ctx.ExternalCacheDir, ACTIVITY_ACTION_TEMP_FOLDER);
			if (!dir.Exists())
				dir.Mkdirs();
			return dir;
		}

		/// <summary>
		/// Deletes a folder and everything in it; with onlyContent the folder itself stays. True
		/// when everything that was to go is gone.
		/// </summary>
		public static bool deleteFolderRecursive(Java.IO.File dir, bool onlyContent)
		{
			if (!dir.Exists())
				return true;

			bool success = true;
			if (dir.IsDirectory)
			{
				Java.IO.File[] children = dir.ListFiles();
				if (children != null)
				{
					foreach (Java.IO.File child in children)
					{
						if (!deleteFolderRecursive(child, false))
							success = false;
					}
				}
			}

			if (!onlyContent)
			{
				if (!dir.Delete())
					success = false;
			}
			return success;
		}

		/// <summary>
		/// Starts the system "create document" screen; MainActivity writes the bytes it keeps
		/// (setImageDataForSaving) to the place the user picks.
		/// </summary>
		public static void saveImageFileToDocument(Activity activity, byte[] data, string fileName)
		{
			activity.RunOnUiThread(() => {
				Intent intent = new Intent(Intent.ActionCreateDocument);
				intent.AddCategory(Intent.CategoryOpenable);
				intent.SetType(HelperHTTP.MIME_JPEG);
				intent.PutExtra(Intent.ExtraTitle, fileName);
				activity.StartActivityForResult(intent, REQUEST_SAVE_IMAGE_TO_STORAGE);
			});
		}

		#endregion

		#region OBB

		/// <summary>
		/// The main expansion file as the store installs it : ObbDir/main.[versionCode].[package].obb
		/// </summary>
		public static Java.IO.File getObbFileObject(Context ctx)
		{
			int versionCode = ctx.PackageManager.GetPackageInfo(ctx.PackageName, 0).VersionCode;
			return new Java.IO.File(ctx.ObbDir, "main." + versionCode.ToString() + "." + ctx.PackageName + ".obb");
		}

		/// <summary>
		/// Bytes of one entry of the OBB, an empty array when the OBB or the entry is missing.
		/// </summary>
		public static byte[] getFileInOBBPackage(string entryPath, Context ctx)
		{
			Java.IO.File obbFile = getObbFileObject(ctx);
			if (!obbFile.Exists())
				return new byte[0];

			using (ZipFile zip = new ZipFile(obbFile.AbsolutePath))
			{
				zip.Password = DEPLOY_OBB_PASSWORD;
				ZipEntry entry = zip.GetEntry(entryPath);
				if (entry == null)
					return new byte[0];

				using (Stream input = zip.GetInputStream(entry))
				using (MemoryStream output = new MemoryStream())
				{
					input.CopyTo(output);
					return output.ToArray();
				}
			}
		}

		#endregion

		#region store content

		private static Java.IO.File getStoreContentRoot()
		{
			return new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null), DEPLOY_ADDITIONAL_CONTENT_PATH);
		}

		/* installed folder of a content */
		public static Java.IO.File getPackageDirFromStore(string contentID)
		{
			return new Java.IO.File(getStoreContentRoot(), contentID);
		}

		/* installed package zip of a content */
		public static Java.IO.File getPackageFromStore(string contentID)
		{
			return new Java.IO.File(getPackageDirFromStore(contentID), contentID + HelperEduStore.MARKET_EXTENSION_PACKAGE);
		}

		/* package zip of one audio or video resource of a content, as the resource fetcher names it */
		public static Java.IO.File getContentPackageStoreResource(string contentID, string resourceName)
		{
			return new Java.IO.File(getPackageDirFromStore(contentID), contentID + HelperEduStore.EM_PUB_COMBINER_RESOURCE + resourceName);
		}

		/* a download is staged here, then moved onto the installed folder */
		public static Java.IO.File getDirNameNewMarketContentPre(string contentID)
		{
			return new Java.IO.File(getStoreContentRoot(), contentID + HelperEduStore.EM_DOWNLOAD_POSTFIX_NEW_CONTENT);
		}

		public static Java.IO.File getDirNameNewMarketContentPost(string contentID)
		{
			return getPackageDirFromStore(contentID);
		}

		/* the staging folder of a download; the files an earlier try left there resume */
		public static bool preparePathNewPackageFromStore(string contentID)
		{
			Java.IO.File dir = getDirNameNewMarketContentPre(contentID);
			return dir.Exists() || dir.Mkdirs();
		}

		/* installed and staged folders of a content */
		public static void removeMarketContentFileAndFolder(string contentID)
		{
			deleteFolderRecursive(getPackageDirFromStore(contentID), false);
			deleteFolderRecursive(getDirNameNewMarketContentPre(contentID), false);
		}

		/* file name of the store manifest zip of a content, locally and on the server */
		public static string getContentManifestFilename(string baseContentID)
		{
			return baseContentID + HelperEduStore.MARKET_CONTENT_MANIFEST_PACKAGE;
		}

		/* zip password of a content package, from the key parts of HelperEduStore */
		public static string getPasswordForStoreContent(string contentID)
		{
			string prefixHash;
			int counterPart;
			string uniquePiece;
			HelperEduStore.getPasswordComponentForPackage(contentID, out prefixHash, out counterPart, out uniquePiece);
			return HelperCrypto.hashSHA1(HelperCrypto.hashMD5(uniquePiece) + HelperCrypto.hashSHA1(prefixHash)) + (counterPart * counterPart).ToString();
		}

		public static string getPasswordForStoreContentResource(string contentID, string resourceName)
		{
			return getPasswordForStoreContent(contentID + HelperEduStore.EM_PUB_COMBINER_RESOURCE + resourceName);
		}

		public static string getPasswordForComponentLib(string widgetID)
		{
			string prefixHash;
			int counterPart;
			string uniquePiece;
			HelperEduStore.getPasswordComponentForLib(widgetID, out prefixHash, out counterPart, out uniquePiece);
			return HelperCrypto.hashSHA1(HelperCrypto.hashMD5(uniquePiece) + HelperCrypto.hashSHA1(prefixHash)) + (counterPart * counterPart).ToString();
		}

		public static Java.IO.File getComponentWidgetDirFromStore()
		{
			Java.IO.File dir = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null), DEPLOY_COMPONENT_WIDGET_PATH);
			if (!dir.Exists())
				dir.Mkdirs();
			return dir;
		}

		/* installed widget package, named as the resource fetcher names it */
		public static Java.IO.File getWidgetComponentFromStore(string widgetID)
		{
			return new Java.IO.File(getComponentWidgetDirFromStore(), HelperCrypto.hashSHA1(widgetID) + HelperEduStore.COMPONENT_EXTENSION_PACKAGE);
		}

		/// <summary>
		/// Manifest text ([widget id]/manifest.json) of a widget package, "" when it cannot be read.
		/// </summary>
		public static string getMarketWidgetComponentManifestData(Java.IO.File widgetFile, string widgetID)
		{
			if (!widgetFile.Exists())
				return "";
			try
			{
				using (ZipFile zip = new ZipFile(widgetFile.AbsolutePath))
				{
					zip.Password = getPasswordForComponentLib(widgetID);
					ZipEntry entry = zip.GetEntry(widgetID + "/" + HelperContent.WIDGET_MANIFEST_NAME);
					if (entry == null)
						return "";

					using (Stream input = zip.GetInputStream(entry))
					using (MemoryStream output = new MemoryStream())
					{
						input.CopyTo(output);
						return Encoding.UTF8.GetString(output.ToArray());
					}
				}
			}
			catch (System.Exception e)
			{
				HelperGeneral.log("widget manifest read error : " + widgetID + " => " + e.Message);
				return "";
			}
		}

		/* version of a widget package, -1 when it has none */
		public static int getMarketWidgetComponentVersion(Java.IO.File widgetFile, string widgetID)
		{
			return getMarketWidgetComponentVersion(getMarketWidgetComponentManifestData(widgetFile, widgetID));
		}

		/* version in a widget manifest ("version", else "v"), -1 when it has none */
		public static int getMarketWidgetComponentVersion(string manifestData)
		{
			if (manifestData == null || manifestData.Trim() == "")
				return -1;
			try
			{
				EduWidgetComponentManifest manifest = JsonConvert.DeserializeObject<EduWidgetComponentManifest>(manifestData);
				if (manifest == null)
					return -1;
				return manifest.version > 0 ? manifest.version : manifest.v;
			}
			catch (System.Exception e)
			{
				HelperGeneral.log("widget manifest parse error : " + e.Message);
				return -1;
			}
		}

		#endregion

		#region legacy google purchases

		private static Java.IO.File getGooglePurchaseUnconfirmedDir(Context ctx)
		{
			return new Java.IO.File(ctx.FilesDir, GOOGLE_PURCHASE_UNCONFIRMED_FOLDER);
		}

		/// <summary>
		/// JSON array of the legacy pending purchase files of the account (files named
		/// [sha1 of account]_...), "[]" when none.
		/// </summary>
		public static string getGooglePendingPurchaseJSONForCurrentUser(Context ctx, string account)
		{
			JArray result = new JArray();
			Java.IO.File[] files = getGooglePurchaseUnconfirmedDir(ctx).ListFiles();
			if (files != null)
			{
				string prefix = HelperCrypto.hashSHA1(account) + "_";
				foreach (Java.IO.File item in files)
				{
					if (item.IsFile && item.Name.StartsWith(prefix))
						result.Add(JObject.Parse(System.IO.File.ReadAllText(item.AbsolutePath)));
				}
			}
			return result.ToString(Formatting.None);
		}

		public static void removeGooglePurchaseUnconfirmedFile(Context ctx)
		{
			deleteFolderRecursive(getGooglePurchaseUnconfirmedDir(ctx), false);
		}

		#endregion

		/// <summary>
		/// Hex digests (lower case, as PHP md5()/sha1() give them) and the crypt of private files.
		/// </summary>
		public static class HelperCrypto
		{
			private static string toHex(byte[] data)
			{
				StringBuilder sb = new StringBuilder(data.Length * 2);
				foreach (byte b in data)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}

			public static string hashMD5(string data)
			{
				return toHex(MD5.HashData(Encoding.UTF8.GetBytes(data)));
			}

			public static string hashSHA1(string data)
			{
				return toHex(SHA1.HashData(Encoding.UTF8.GetBytes(data)));
			}

			public static string hashSHA512(string data)
			{
				return toHex(SHA512.HashData(Encoding.UTF8.GetBytes(data)));
			}

			/* MurmurHash3 of the text : the number through hash, its text returned */
			public static string hashMurmur(string data, out int hash)
			{
				hash = MurMurHash3.Hash(data);
				return hash.ToString();
			}

			/// <summary>
			/// AES-256-CBC (PKCS7) of the rest of the input, key = SHA-256 of the key text. Encrypted
			/// data is [16 byte IV][cipher text]. The result is at position 0.
			/// </summary>
			public static MemoryStream cryptSystemData(bool encrypt, Stream input, string key)
			{
				byte[] data;
				using (MemoryStream source = new MemoryStream())
				{
					input.CopyTo(source);
					data = source.ToArray();
				}

				using (Aes aes = Aes.Create())
				{
					aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
					byte[] result;
					if (encrypt)
					{
						aes.GenerateIV();
						byte[] cipher = aes.EncryptCbc(data, aes.IV, PaddingMode.PKCS7);
						result = new byte[aes.IV.Length + cipher.Length];
						Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
						Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
					}
					else
					{
						byte[] iv = new byte[16];
						Buffer.BlockCopy(data, 0, iv, 0, 16);
						result = aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv, PaddingMode.PKCS7);
					}
					return new MemoryStream(result);
				}
			}

			/// <summary>
			/// Machine code of the registration system : system code and the hashed MID; the display
			/// form (shown to the user for activation) in upper case.
			/// </summary>
			public static string getMIDForRegistrationSystem(bool forDisplay, string hashedMID, string systemCode)
			{
				string code = systemCode + "-" + hashedMID;
				return forDisplay ? code.ToUpperInvariant() : code;
			}
		}

		/// <summary>
		/// Header gate of the local server. The page sends its private key (console
		/// edu_private_html_engine||key / edu_private_html_player||key), the app answers with an
		/// app key (setprivateapp('key')). Each request the gate checks then carries :
		///   JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA           a fresh text chosen by the page
		///   JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY        sha1(data + app key)
		///   JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY sha1(security + page key)
		/// (hex, lower case). The data routes of the pages (/pages/ajax/) need them.
		/// </summary>
		public static class HTTPSecuritySystem
		{
			public static bool 		JALRATRA_SECURITY_ADD_CUSTOM_HEADER 				= true;

			public static string 	JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA 			= "x-edu-sec-data";
			public static string 	JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY 		= "x-edu-sec-key";
			public static string 	JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY = "x-edu-sec-recheck";

			public static string 	JALRATRA_SECURITY_FLAG_ENGINE 						= "engine";
			public static string 	JALRATRA_SECURITY_FLAG_BSE_PLAYER 					= "bse-player";
			public static string 	JALRATRA_SECURITY_FLAG_DESIGNER 					= "bse-designer";

			public static string 	JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_HTML 			= "";
			public static string 	JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_APPS 			= "";
			public static string 	JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_HTML 		= "";
			public static string 	JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_APPS 		= "";
			public static string 	JALRATRA_SECURITY_DESIGNER_PRIVATE_KEY_HTML 		= "";
			public static string 	JALRATRA_SECURITY_DESIGNER_PRIVATE_KEY_APPS 		= "";

			/* a new app key from the page key and randomness */
			private static string genPrivateKeyApps(string keyHTML)
			{
				return HelperCrypto.hashSHA1(Guid.NewGuid().ToString() + keyHTML);
			}

			public static void genPrivateKeyEngine()
			{
				JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_APPS = genPrivateKeyApps(JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_HTML);
			}

			public static void genPrivateKeyBsePlayer()
			{
				JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_APPS = genPrivateKeyApps(JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_HTML);
			}

			public static void genPrivateKeyBseDesigner()
			{
				JALRATRA_SECURITY_DESIGNER_PRIVATE_KEY_APPS = genPrivateKeyApps(JALRATRA_SECURITY_DESIGNER_PRIVATE_KEY_HTML);
			}

			/* the pages' action routes (.php); files (pages, scripts, images, media) and the JSON lists go without the headers */
			public static bool isHTTPHeaderSecurityNeeded(string uri)
			{
				return uri.IndexOf(".php") >= 0;
			}

			private static string getHeader(Dictionary<string, string> headers, string name)
			{
				foreach (KeyValuePair<string, string> item in headers)
				{
					if (string.Equals(item.Key, name, StringComparison.OrdinalIgnoreCase))
						return item.Value;
				}
				return null;
			}

			public static bool is_passed_jalratra_security_head(Dictionary<string, string> headers, string flag)
			{
				string keyHTML;
				string keyApps;
				if (flag == JALRATRA_SECURITY_FLAG_BSE_PLAYER)
				{
					keyHTML = JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_HTML;
					keyApps = JALRATRA_SECURITY_BSEPLAYER_PRIVATE_KEY_APPS;
				}
				else if (flag == JALRATRA_SECURITY_FLAG_DESIGNER)
				{
					keyHTML = JALRATRA_SECURITY_DESIGNER_PRIVATE_KEY_HTML;
					keyApps = JALRATRA_SECURITY_DESIGNER_PRIVATE_KEY_APPS;
				}
				else
				{
					keyHTML = JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_HTML;
					keyApps = JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_APPS;
				}

				/* no app key handed out : nothing can pass */
				if (string.IsNullOrEmpty(keyApps))
					return false;

				string data = getHeader(headers, JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA);
				string security = getHeader(headers, JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY);
				string recheck = getHeader(headers, JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY);
				if (string.IsNullOrEmpty(data) || security == null || recheck == null)
					return false;

				if (security != HelperCrypto.hashSHA1(data + keyApps))
					return false;
				return recheck == HelperCrypto.hashSHA1(security + keyHTML);
			}
		}

		/// <summary>
		/// Signing and reply crypt of store requests over plain HTTP. Each request carries a fresh
		/// nonce, the time (unix seconds) and sign = sha1(protocol + nonce + time + secret). The
		/// store answers with the header edureply = sha1(secret + nonce + protocol), which only a
		/// holder of the secret can give for this nonce; the body of a POST reply is the RJ256 crypt
		/// (base64) of the text under the key md5(secret + nonce). GET replies (the handshake) come
		/// with the header and carry their own crypt.
		/// </summary>
		public class NonSecureProtocolSystem
		{
			private int protocol;
			private string nonce = "";
			private string time = "";
			private string sign = "";
			private bool _initError = false;

			public NonSecureProtocolSystem(int protocol, bool isPost)
			{
				this.protocol = protocol;
				try
				{
					if (HelperGeneral.DRATALIN_NON_HTTPS_SECRET_KEY == "")
						throw new Exception("no secret");
					nonce = HelperCrypto.hashSHA1(Guid.NewGuid().ToString() + DateTime.UtcNow.Ticks.ToString());
					time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
					sign = HelperCrypto.hashSHA1(protocol.ToString() + nonce + time + HelperGeneral.DRATALIN_NON_HTTPS_SECRET_KEY);
				}
				catch (Exception ex)
				{
					HelperGeneral.log("non secure protocol init error : " + ex.Message);
					_initError = true;
				}
			}

			public bool initError
			{
				get { return _initError; }
			}

			/* form fields added to a POST */
			public IEnumerable<KeyValuePair<string, string>> paramSectionPost
			{
				get
				{
					return new List<KeyValuePair<string, string>>() {
						new KeyValuePair<string, string>(HelperGeneral.DRATALIN_NON_HTTPS_PARAM_NONCE, nonce),
						new KeyValuePair<string, string>(HelperGeneral.DRATALIN_NON_HTTPS_PARAM_TIME, time),
						new KeyValuePair<string, string>(HelperGeneral.DRATALIN_NON_HTTPS_PARAM_SIGN, sign)
					};
				}
			}

			/* query string added to the address of a GET */
			public string paramSectionGetFresh
			{
				get
				{
					return "?" + HelperGeneral.DRATALIN_NON_HTTPS_PARAM_NONCE + "=" + nonce
						+ "&" + HelperGeneral.DRATALIN_NON_HTTPS_PARAM_TIME + "=" + time
						+ "&" + HelperGeneral.DRATALIN_NON_HTTPS_PARAM_SIGN + "=" + sign;
				}
			}

			public bool validateReplyHeaderData(string headerValue)
			{
				if (_initError || string.IsNullOrEmpty(headerValue))
					return false;
				return headerValue == HelperCrypto.hashSHA1(HelperGeneral.DRATALIN_NON_HTTPS_SECRET_KEY + nonce + protocol.ToString());
			}

			public string decryptReplyData(string body)
			{
				CryptoPHP crypt = new CryptoPHP(HelperCrypto.hashMD5(HelperGeneral.DRATALIN_NON_HTTPS_SECRET_KEY + nonce), HelperEduStore.PHP_CRYPT_BASE_IV, true);
				return crypt.DecryptRJ256(body.Trim());
			}
		}

		/// <summary>
		/// PHP compatible Rijndael with 256 bit blocks, as mcrypt's MCRYPT_RIJNDAEL_256 in CBC mode
		/// does it : the text is padded with zero bytes to whole blocks (stripped again after the
		/// decrypt), the result is base64. With mcryptSizes the key is padded with zero bytes to
		/// 16, 24 or 32 bytes (cut at 32) and the IV to the 32 bytes of a block, as mcrypt takes
		/// shorter ones; without it they must already have those sizes.
		/// </summary>
		public class CryptoPHP
		{
			private byte[] keyData;
			private byte[] ivData;

			public CryptoPHP(string key, string iv, bool mcryptSizes)
			{
				keyData = Encoding.UTF8.GetBytes(key);
				ivData = Encoding.UTF8.GetBytes(iv);
				if (mcryptSizes)
				{
					keyData = fitSize(keyData, keyData.Length <= 16 ? 16 : (keyData.Length <= 24 ? 24 : 32));
					ivData = fitSize(ivData, 32);
				}
			}

			private static byte[] fitSize(byte[] data, int size)
			{
				byte[] result = new byte[size];
				Buffer.BlockCopy(data, 0, result, 0, Math.Min(size, data.Length));
				return result;
			}

			private byte[] process(bool encrypt, byte[] data)
			{
				Org.BouncyCastle.Crypto.BufferedBlockCipher cipher = new Org.BouncyCastle.Crypto.BufferedBlockCipher(
					new Org.BouncyCastle.Crypto.Modes.CbcBlockCipher(new Org.BouncyCastle.Crypto.Engines.RijndaelEngine(256)));
				cipher.Init(encrypt, new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(keyData), ivData));
				return cipher.DoFinal(data);
			}

			public string EncryptRJ256(string data)
			{
				byte[] plain = Encoding.UTF8.GetBytes(data);
				int blocks = Math.Max(1, (plain.Length + 31) / 32);
				return Convert.ToBase64String(process(true, fitSize(plain, blocks * 32)));
			}

			public string DecryptRJ256(string data)
			{
				byte[] plain = process(false, Convert.FromBase64String(data));
				int length = plain.Length;
				while (length > 0 && plain[length - 1] == 0)
					length--;
				return Encoding.UTF8.GetString(plain, 0, length);
			}
		}
	}
}
