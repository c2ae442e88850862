// Stand-in for the Android host's part (the system that installs and launches the app), and no more:
// lays out the device folder, installs the expansion OBB from 001_andeduplayer/obb/ beside the app as the
// store does, starts the [Activity(MainLauncher = true)] class on the UI loop, and hands each line typed on
// standard input to the WebView on screen as a console message of its page.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Webkit;
using and_eduplayer;
using ICSharpCode.SharpZipLib.Zip;

namespace DratalinHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string device = Application.setupDevice(null);
			pointPersonalFolderAt(device, Path.Combine(device, "files"));
			installObb(Path.Combine(AppContext.BaseDirectory, "obb"), HelperAndroid.getObbFileObject(Application.Context).AbsolutePath);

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
