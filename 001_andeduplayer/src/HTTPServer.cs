/*
 * Accepts raw TCP connections on a port and serves each one with an HTTPClient on a thread-pool
 * thread. The constructor starts listening at once. Run queues a loop that blocks in
 * AcceptTcpClient and queues one work item per connection until stop clears _started and stops the
 * listener. Each client's EventGetReply is wired to the static onHTTPRequest. That method passes
 * the URL to httpops.HTTPRequestHandler with the static mainActivity, so that field must be set
 * before requests arrive.
 */
using System;

using System.Threading;
using System.Net;
using System.Net.Sockets;
using Android.App;

namespace and_eduplayer
{
    public class HTTPServer
    {

        public static Activity mainActivity;
        public event HTTPServiceReplyEvent EventGetReply;
        private TcpListener Listener;   // Socket listening for requests
        private bool _started;
        public HTTPServer(int Port)
        {
            Listener = new TcpListener(IPAddress.Any, Port);
            Listener.Start();
            _started = true;
        }
        public void Run()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                while (true)
                {
                    if (!_started)
                        break;
                    try
                    {
                        // Exceptions from AcceptTcpClient are swallowed. This includes the one
                        // raised when stop() stops the listener, after which the loop sees
                        // _started false and exits.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ClientThread), Listener.AcceptTcpClient());
                    }
                    catch { }
                }
            });
        }

        static void ClientThread(Object StateInfo)
        {

            HTTPClient client = new HTTPClient((TcpClient)(StateInfo), ref mainActivity);
            client.EventGetReply += onHTTPRequest;
            client.performRequest();
            
        }
        public void stop() 
        {
            _started = false;
            HelperZone.HelperGeneral.log("stop listener called");
            Listener.Stop();
            
        }

        /// <summary>
        /// Returns only the status, MIME type, stream and size. The zip and cache outputs of
        /// performOperation are dropped, and rangeStart and rangeEnd are not used.
        /// </summary>
        public static void onHTTPRequest(string URL, out int status_code, out string mimeType, out  System.IO.Stream data, out long dataSize, int rangeStart=-1, int rangeEnd=-1)
        {

            status_code = HelperZone.HelperHTTP.HTTP_CODE_OK;
            data = null;
            mimeType = HelperZone.HelperHTTP.MIME_TXT;
            dataSize = 0;
            ICSharpCode.SharpZipLib.Zip.ZipFile zipSource= null;
            System.IO.Stream zipStream = null;
            string cacheFileName = "";
            
            HelperZone.HelperGeneral.log("On http request system static server thread : " + URL);

            httpops.HTTPRequestHandler ops = new httpops.HTTPRequestHandler(URL, ref mainActivity);
            ops.performOperation(out status_code, out mimeType, out data,out dataSize, out zipSource, out zipStream, out cacheFileName,null , null);


		}
    }
}
