/*
 * Android broadcast receiver that probes a market server over HTTP whenever it receives a
 * broadcast. It raises its connection status event when the probe returns the OK status code. The
 * probe reads only response headers, uses the long socket timeout, and disposes its client whether
 * the request succeeds or throws.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using HelperZone;

namespace and_eduplayer.marketops
{
    [BroadcastReceiver]
    public class EduMarketNotifier:BroadcastReceiver
    {
        /// <summary>
        /// Result of the latest probe; it is reset to false when each probe starts and set to true
        /// only on an OK status.
        /// </summary>
        private bool haveInetDratalinConn;
        public EduMarketNotifier()
        {
            haveInetDratalinConn = false;
        }

        /// <summary>
        /// The check runs without being awaited, so OnReceive returns before it finishes. Callers
        /// learn the result only through DratalinConnectionStatusChanged.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            checkHaveInetDratalinConnection();
        }

        async private void checkHaveInetDratalinConnection()
        {
            EduHTTPClient socket = new EduHTTPClient(HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET_LONG);
            haveInetDratalinConn = false;
            try
            {
                // ResponseHeadersRead completes once headers arrive, so the body is not read. Only
                // a status equal to HTTP_CODE_OK counts as reachable.
                int stat_code = (int)await socket.getAsync(System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
                if (stat_code == HelperHTTP.HTTP_CODE_OK)
                {
                    haveInetDratalinConn = true;
                }
            }
            catch (Exception) { haveInetDratalinConn = false; }
            finally { if (socket != null) { socket.Dispose(); socket = null; } }

            // The event fires only on success; a failed probe leaves the flag false and raises
            // nothing.
            if (haveInetDratalinConn && DratalinConnectionStatusChanged != null)
            {
                DratalinConnectionStatusChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler DratalinConnectionStatusChanged;
    }
}
