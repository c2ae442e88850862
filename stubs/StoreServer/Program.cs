// Stand-in for the store server (the "local Dratalin server" of the LAN mode): start on 127.0.0.1 at the port of the first argument,
// and the Midtrans gateway stand-in beside it at the port of the second.
using System;
using System.IO;
using System.Threading;

namespace StoreServer
{
	public class Program
	{
		/* usage : StoreServer [port [midtrans port]] ; 0 or none = a free port. The writable data (accounts, devices, sessions,
		 * comments, sent mails) go to DRATALIN_STORE_STATE_DIR, default store/ in the working directory. */
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			string stateDir = System.Environment.GetEnvironmentVariable("DRATALIN_STORE_STATE_DIR");
			if (string.IsNullOrEmpty(stateDir))
				stateDir = Path.Combine(Directory.GetCurrentDirectory(), "store");
			Store store = Store.start(port, Path.Combine(AppContext.BaseDirectory, "store-data"), stateDir);
			Console.WriteLine("Store server: http://127.0.0.1:" + store.port + "/");
			Console.WriteLine("Store data: " + stateDir);
			MidtransGateway gateway = MidtransGateway.start(args.Length > 1 ? int.Parse(args[1]) : 0);
			Console.WriteLine("Midtrans gateway: http://127.0.0.1:" + gateway.port + " (the host's DRATALIN_MIDTRANS_URL)");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
