// Stand-in for the Android host's part (the system that installs and launches the app), and no more:
// lays out the device folder, installs the expansion OBB from 001_andeduplayer/obb/ beside the app as the
// store does, starts the [Activity(MainLauncher = true)] class on the UI loop, and hands each line typed on
// standard input to the WebView on screen as a console message of its page. Its network routes the Midtrans gateway's
// host to DRATALIN_MIDTRANS_URL when set, and Google Play holds the voucher products the store sells (play/vouchers.json).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Webkit;
using and_eduplayer;
using HelperZone;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;

namespace DratalinHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string device = Application.setupDevice(null);
			pointPersonalFolderAt(device, Path.Combine(device, "files"));
			installObb(Path.Combine(AppContext.BaseDirectory, "obb"), HelperAndroid.getObbFileObject(Application.Context).AbsolutePath);
			installPlayProducts(Path.Combine(AppContext.BaseDirectory, "play", "vouchers.json"));
			string midtrans = System.Environment.GetEnvironmentVariable("DRATALIN_MIDTRANS_URL");
			if (!string.IsNullOrEmpty(midtrans))
				pointMidtransAt(midtrans);

			Type launcher = typeof(MainActivity).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			Console.WriteLine("Device folder: " + device);
			Console.WriteLine("Starting " + launcher.FullName + " (type page console lines, e.g. edu_add_favorite||<id>)");

			Thread input = new Thread(readConsoleLines);
			input.IsBackground = true;
			input.Start();

			Application.runHost(launcher, device);
			if (Looper.CRASH != null)
				Console.Error.WriteLine(Looper.CRASH);
			System.Environment.Exit(Looper.CRASH == null ? 0 : 1);
		}

		/// <summary>
		/// As on Xamarin.Android, SpecialFolder.Personal (MyDocuments) is the app's FilesDir. On Linux .NET it is the
		/// XDG documents folder, which the user-dirs file of this process's XDG config folder names.
		/// </summary>
		public static void pointPersonalFolderAt(string device, string filesDir)
		{
			string config = Path.Combine(device, "config");
			Directory.CreateDirectory(config);
			File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + filesDir + "\"\n");
			System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
		}

		/// <summary>
		/// Zips the OBB folder into the expansion file, under the deploy password, as the store delivers it.
		/// </summary>
		public static void installObb(string sourceDir, string obbFile)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(obbFile));
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(obbFile)))
			{
				zip.Password = HelperAndroid.DEPLOY_OBB_PASSWORD;
				foreach (string file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
				{
					zip.PutNextEntry(new ZipEntry(Path.GetRelativePath(sourceDir, file).Replace('\\', '/')));
					byte[] data = File.ReadAllBytes(file);
					zip.Write(data, 0, data.Length);
				}
			}
		}

		/// <summary>
		/// Google Play's side of the voucher products, as its console holds them for the app: the vouchers of the store's
		/// list that name a Google product, with their Play price.
		/// </summary>
		public static void installPlayProducts(string vouchersFile)
		{
			foreach (JToken voucher in JObject.Parse(File.ReadAllText(vouchersFile))["vouchers"])
			{
				if (voucher["google_product"] == null)
					continue;
				long price = (long)voucher["google_price"];
				InAppBillingImplementation.addProduct(ItemType.InAppPurchase, new InAppBillingProduct() {
					ProductId = (string)voucher["google_product"], Name = (string)voucher["name"], Description = (string)voucher["name"],
					LocalizedPrice = (string)voucher["currency"] + " " + price.ToString("N0", CultureInfo.GetCultureInfo("id-ID")),
					MicrosPrice = price * 1000000, CurrencyCode = (string)voucher["currency"] });
			}
		}

		/// <summary>
		/// The device's network routes the Midtrans hosts to the gateway at url (e.g. the store server's Midtrans
		/// stand-in): HelperMidtrans's addresses, and the endpoints it derives from them once, follow it.
		/// </summary>
		public static void pointMidtransAt(string url)
		{
			HelperMidtrans.CURRENT_TARGET_URL_SYSTEM = url.TrimEnd('/') + "/v2";
			HelperMidtrans.CURRENT_SNAP_URL_SYSTEM = url.TrimEnd('/') + "/snap/v1";
			HelperMidtrans.API_MIDTRANS_TOKEN_GET = HelperMidtrans.CURRENT_TARGET_URL_SYSTEM + "/token";
			HelperMidtrans.API_MIDTRANS_CHARGE_POST = HelperMidtrans.CURRENT_TARGET_URL_SYSTEM + "/charge";
			HelperMidtrans.API_MIDTRANS_CAPTURE_POST = HelperMidtrans.CURRENT_TARGET_URL_SYSTEM + "/capture";
			HelperMidtrans.API_MIDTRANS_SNAP_INIT_TOKEN = HelperMidtrans.CURRENT_SNAP_URL_SYSTEM + "/transactions";
			HelperMidtrans.API_MIDTRANS_APPROVE_ORDER_POST = HelperMidtrans.CURRENT_TARGET_URL_SYSTEM + "/{0}/approve";
			HelperMidtrans.API_MIDTRANS_CANCEL_ORDER_POST = HelperMidtrans.CURRENT_TARGET_URL_SYSTEM + "/{0}/cancel";
			HelperMidtrans.API_MIDTRANS_SET_EXPIRE_ORDER_POST = HelperMidtrans.CURRENT_TARGET_URL_SYSTEM + "/{0}/expire";
			HelperMidtrans.API_MIDTRANS_ORDER_STATUS_GET = HelperMidtrans.CURRENT_TARGET_URL_SYSTEM + "/{0}/status";
		}

		private static void readConsoleLines()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string message = line;
				new Handler(Looper.MainLooper).Post(() => {
					WebView view = WebView.currentWebView();
					if (view == null)
						Console.WriteLine("No WebView on screen");
					else
						view.postConsoleMessage(message);
				});
			}
		}
	}
}
