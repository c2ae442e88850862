/*
 * Watches Wi-Fi and cellular networks through the platform ConnectivityManager and turns each
 * newly available network into a probe of the store server. The caller builds the callback, calls
 * enable with a Context to register it, and calls disable to unregister it. OnAvailable starts an
 * asynchronous probe, keeps its result in a field, and tells subscribers only when the probe
 * succeeds.
 */
using System;
using Android.App;
using System.Net.Http;
using Android.Content;
using Android.Net;
using static and_eduplayer.HelperAndroid;
using HelperZone;
using Android.Runtime;
using System.Timers;

namespace and_eduplayer.marketops
{
    /// <summary>
    /// Registers for Wi-Fi or cellular networks, and raises DratalinConnectionStatusChanged only
    /// after the store server answers a probe with status 200.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class EduMarketNetworkCallback : ConnectivityManager.NetworkCallback
    {
        NetworkRequest networkRequest;
        bool haveInetDratalinConn;
        public event EventHandler DratalinConnectionStatusChanged;

        public EduMarketNetworkCallback()
        {
            // Adding both transport types lets the request match a network that uses either Wi-Fi
            // or cellular. The request is built once and reused by every enable call.
            var builder = new NetworkRequest.Builder().AddTransportType(TransportType.Wifi).AddTransportType(TransportType.Cellular);
            networkRequest = builder.Build();
        }

        public void enable(Context context)
        {            
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            
            // Registering this instance makes the system call its overrides, so disable must pass
            // the same object to unregister it.
            connectivityManager.RegisterNetworkCallback(networkRequest, this);
        }

        public void disable(Context context)
        {
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            connectivityManager.UnregisterNetworkCallback(this);
        }


        public override void OnAvailable(Network network)
        {
            // The probe starts without being awaited, so OnAvailable returns at once and the base
            // call runs before the probe finishes.
            checkHaveInetDratalinConnection();
            base.OnAvailable(network);            
        }      

        private async void checkHaveInetDratalinConnection()
        {            
            EduHTTPClient socket = new EduHTTPClient(HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET_LONG);

            // The field is reset before the request, so a thrown exception or a status other than
            // 200 leaves it false.
            haveInetDratalinConn = false;
            try
            {                
                // Only the status code is used. Any exception thrown by the request counts as no
                // connection.
                var responseCode = await socket.getAsync(HttpCompletionOption.ResponseHeadersRead);
                if ((int)responseCode == HelperHTTP.HTTP_CODE_OK)
                    haveInetDratalinConn = true;                
            }
            catch (Exception)
            {
                haveInetDratalinConn = false;
            }
            finally
            {
                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                }
            }

            // Nothing is raised when the probe fails, so subscribers hear only of a confirmed
            // connection. The null check skips the call when nobody has subscribed.
            if (haveInetDratalinConn && DratalinConnectionStatusChanged != null)
                DratalinConnectionStatusChanged(this, EventArgs.Empty);
        }
    }
}
