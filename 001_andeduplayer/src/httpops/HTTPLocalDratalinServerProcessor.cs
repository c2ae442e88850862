/*
 * Finds local-network hosts advertising the _dratalin._tcp DNS-SD service through Android's
 * NsdManager and reports them as JSON. performURIProcessing blocks on
 * performInternalURIProcessing, which starts discovery, waits about six seconds, stops it and then
 * builds {"status":"ok","servers":[...]} from discoveryResult. That dictionary is filled through
 * addDiscoveryItem during the wait, and the NSDDiscoverySystem listener is handed this instance.
 * Any failure becomes a generic exception thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Net.Nsd;
using HelperZone;

namespace and_eduplayer.httpops
{

    public class HTTPLocalDratalinServerProcessor : IDisposable
    {
        public static string ZEROCONF_TYPE = "_dratalin._tcp.local.";
        /// <summary>
        /// Service type as Android's NsdManager expects it, without the ".local." domain.
        /// </summary>
        public static string ZEROCONF_TYPE_NSD_ANDROID = "_dratalin._tcp";
        /// <summary>
        /// Discovery window in milliseconds.
        /// </summary>
        public static int ZEROCONF_SLEEP_TIME = 6000;

        private Activity mainActivity;
        private string originalURI;
        private Dictionary<string, string> postParam;

        private NsdManager mNsdManager;
        private NsdManager.IDiscoveryListener mDiscoveryListener;
        private Dictionary<string, string> discoveryResult;

        /// <summary>
        /// Processor for content restricted URI using the relative local URL
        /// </summary>
        /// <param name="refActivity">Activity as of layer </param>
        /// <param name="URI">URI requested</param>
        /// <param name="param">POST method request param (if any)</param>
        public HTTPLocalDratalinServerProcessor(Activity refActivity, string URI, Dictionary<string, string> param)
        {
            HelperGeneral.log("jalratra local processor for URI : " + URI);
            HelperAndroid.logAndroid("jalratra local processor for URI : " + URI);

            mainActivity = refActivity;
            originalURI = URI;
            postParam = param;

            discoveryResult = new Dictionary<string, string>();
        }

        public void Dispose()
        {
            // After Dispose the dictionary is null, so any later addDiscoveryItem call throws.
            if (discoveryResult != null)
            {
                discoveryResult = null;
            }
        }

        public string performURIProcessing()
        {
            var result = "";

            var fetchProcess = performInternalURIProcessing();
            try
            {
                // Errors inside the search, including an unknown command, are caught here and
                // turned into an empty result.
                fetchProcess.Wait(); // this must be finished
                result = fetchProcess.Result;
            }
            catch (Exception ex)
            {
                HelperGeneral.log("URI error local dratalin adapter : " + ex.Message);
                HelperAndroid.logAndroid("URI error local dratalin adapter : " + ex.Message);
                result = ""; 
            }

            // An empty or whitespace result is the only failure signal; a successful search always
            // returns the JSON envelope.
            if (result.Trim() == "") { throw new Exception("Data processing error !"); }

            return result;
        }

        private async Task<string> performInternalURIProcessing()
        {
            var finalResult = "";

            HelperAndroid.logAndroid("local jalratra serach : " + originalURI);

            // Only the search command is handled; any other URI throws.
            if (originalURI.IndexOf(HelperLocalWebEduPattern.LOCALZMART_SERVER_PATTERN_PERFORM_SEARCH) >=0)
            {
                mNsdManager = (NsdManager)mainActivity.GetSystemService(Android.Content.Context.NsdService);
                mDiscoveryListener = new NSDDiscoverySystem(this);
                // Discovery runs in the background; found services come back through the listener
                // while the loop below waits.
                mNsdManager.DiscoverServices(ZEROCONF_TYPE_NSD_ANDROID, NsdProtocol.DnsSd, mDiscoveryListener);

                // Steps passed from 0 to 6000 inclusive, which is 61 waits of 100 ms, a little
                // over six seconds.
                for (var passed = 0; passed <= ZEROCONF_SLEEP_TIME; passed += 100) { await Task.Delay(100); }

                // Stops discovery before reading the results and releases the manager.
                mNsdManager.StopServiceDiscovery(mDiscoveryListener);
                mNsdManager.Dispose(); mNsdManager = null;

                HelperGeneral.log("Total of service detected : " + discoveryResult.Count.ToString());

                var resultOfSearch = "";

                foreach(var item in discoveryResult.Keys)
                {
                    var computerName = HelperAndroid.GetMachineNameFromIPAddress(item);
                    if (computerName.Trim() == "") { computerName = "PC-" + item; };
                    HelperGeneral.log("bonjour IP: " + item + " / " + computerName + System.Environment.NewLine);
                    HelperAndroid.logAndroid("bonjour IP: " + item + " / " + computerName + System.Environment.NewLine);

                    var builder = "{\"name\":\"" + computerName + "\",\"ip\":\"" + item + "\"}";
                    // Joins the objects with commas, with none before the first.
                    if(resultOfSearch == "")
                    {
                        resultOfSearch = builder;
                    }
                    else
                    {
                        resultOfSearch = resultOfSearch + "," + builder;
                    }
                }

                // No hosts gives "servers":[], which is still a successful non-empty result.
                finalResult = "{\"status\":\"ok\",\"servers\":[" + resultOfSearch + "]}";

            }
            else
            {
                throw new Exception("Unknown local UI command model");
            }

            return finalResult;
        }

        public void addDiscoveryItem(string ipAddress)
        {
            // The address is both key and value, so a host reported more than once is listed once.
            if (!discoveryResult.ContainsKey(ipAddress))
            {
                discoveryResult.Add(ipAddress, ipAddress);
            }
        }
    }
}
