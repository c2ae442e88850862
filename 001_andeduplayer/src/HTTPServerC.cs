/*
 * Runs a small multi-threaded HTTP server on a given port for an Android activity: one thread
 * accepts connections through HttpListener, and a callback pushes each context onto a shared queue
 * that a fixed set of worker threads drains. Each worker reads the Range header and form-style
 * POST fields, and hands the trimmed path to an HTTPRequestHandler. The handler returns a status,
 * MIME type, body stream and resources to release, and the worker then writes the response. Bodies
 * of type AVEduFileStream begin with a length field and an encrypted header, which is decrypted
 * before sending, and ranges are mapped onto the decrypted size. Two manual-reset events
 * coordinate the threads: _idle wakes workers when work is queued and _stop ends both loops, which
 * Stop must signal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using HelperZone;
using static and_eduplayer.HelperAndroid;

using Android.App;
using and_eduplayer.httpops;
using ICSharpCode.SharpZipLib.Zip;
using and_eduplayer.stream;

namespace and_eduplayer
{
    /// <summary>
    /// Holds the listener, its accept thread, the worker array and the queue between them; all are
    /// created once, in the constructor, and the threads start there too.
    /// </summary>
    public class HTTPServerC : IDisposable
    {

        private HttpListener _listener;

        private int _port;

        public int Port {

            get { return this._port; }

            private set { }
        }

        private int _maxThreads;

        private Thread _listenerThread;
        /// <summary>
        /// Manual-reset, so once Stop sets it, every thread that waits on it sees it signaled from
        /// then on; nothing shown resets it.
        /// </summary>
        private ManualResetEvent _stop;
        /// <summary>
        /// Signaled by Process each time a context is queued and reset by a worker that finds the
        /// queue empty; being manual-reset, one Set can wake several workers, and those that find
        /// nothing just reset it and wait again.
        /// </summary>
        private ManualResetEvent _idle;
        private Thread[] _workers;
        /// <summary>
        /// Shared between the accept callback and all workers; every access is made under
        /// lock(_queue).
        /// </summary>
        private Queue<HttpListenerContext> _queue;

        /// <summary>
        /// Passed by reference to every HTTPRequestHandler built in WorkerProcess.
        /// </summary>
        private Android.App.Activity mainActivity;

        /// <summary>
        /// The server is listening before the constructor returns; an exception from
        /// HttpListener.Start, such as for a port already in use, propagates out of the
        /// constructor.
        /// </summary>
        public HTTPServerC(int threadNumber, int port, Android.App.Activity mainActivity) {
            this.mainActivity = mainActivity;
            Initialize(threadNumber, port);
        }

         /// <summary>
         /// The events, worker array and queue are created before Listen because the threads
         /// started there use them at once; threadNumber sets how many workers run.
         /// </summary>
         private void Initialize(int threadNumber, int port)
         {
            _port = port;
            _maxThreads = threadNumber;
            _stop = new ManualResetEvent(false);
            _idle = new ManualResetEvent(false);
            _workers = new Thread[threadNumber];
            _queue = new Queue<HttpListenerContext>();
            _listener = new HttpListener();
            // Created here but started only in Listen.
            _listenerThread = new Thread(HandleRequests);
          
            Listen();
        }

        private void Listen()
        {
            _listener = new HttpListener();
            // The '*' host wildcard makes the listener accept any host name on this port.
            _listener.Prefixes.Add("http://*:" + _port + "/");
            // Started before the accept thread because HandleRequests loops only while IsListening
            // is true; against a listener not yet started it would return at once.
            _listener.Start();
            _listenerThread.Start();
       
            // Each worker runs WorkerExec and blocks on _idle or _stop until the first request is
            // queued.
            for (int i = 0; i < _workers.Length; i++)
            {
                _workers[i] = new Thread(WorkerExec);
                _workers[i].Start();
                _workers[i].Name = "eduthread_" + i;
            }
        }


        /// <summary>
        /// Has an empty body; threads and the listener are shut down only through Stop.
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// Shuts down in a fixed order: signal _stop, wait for the accept thread, clear _idle, wait
        /// for each worker, then stop the listener. Any exception ends the sequence silently, so
        /// Stop never throws.
        /// </summary>
        public void Stop()
        {
            try
            {
                _stop.Set();
                _listenerThread.Join();
                // WaitAny reports the lowest signaled index, and _idle is index 0 in each worker's
                // array; while _idle stays set a worker keeps looping even with _stop set, so
                // clearing it lets the workers see _stop and exit.
                _idle.Reset();
                foreach (Thread worker in _workers)
                {
                    try
                    {
                        // Each join is guarded on its own, so one failing join does not keep the
                        // rest from being joined.
                        worker.Join();
                    }
                    catch (Exception) { }
                }
                // Reached only after every worker has returned.
                _listener.Stop();
            }
            catch (Exception) { }

        }


        /// <summary>
        /// Each pass waits for work or the stop signal, takes one context under the lock and
        /// processes it outside the lock, so other workers can dequeue in parallel.
        /// </summary>
        private void WorkerExec()
        {
            // Order matters: index 0 is _idle, so WaitAny returns 0 when work is signaled and 1
            // only when _stop is the sole signaled handle.
            WaitHandle[] wait = new[] { _idle, _stop };

            // The loop ends only when WaitAny returns 1.
            while (WaitHandle.WaitAny(wait) == 0)
            {
                HttpListenerContext context;
                lock (_queue)
                {
                    if (_queue.Count > 0)
                    {
                        context = _queue.Dequeue();
                    }
                    else
                    {
                        // With the queue empty, clearing _idle makes this and the other workers
                        // block in WaitAny instead of spinning, and continue returns to that wait.
                        // Process enqueues and sets under the same lock, so a context queued
                        // meanwhile is not missed.
                        _idle.Reset();
                        continue;
                    }
                }

                HelperGeneral.log("Worker id : \"" + Thread.CurrentThread.Name + "\" ACTION");
                // Runs outside the lock; a long response ties up only this worker.
                WorkerProcess(context);

            }

        }

        /// <summary>
        /// Parses a form-style body into a dictionary. It returns an empty one when there is no
        /// body or the content type starts with multipart/form-data, leaving that InputStream
        /// unread for the handler.
        /// </summary>
        private Dictionary<string ,string> getPOSTData(HttpListenerRequest request) {

            Dictionary<string, string> postData = new Dictionary<string, string>(); 

            // a multipart body (binary storage save) is left to the storage API, which parses it
            if (request.HasEntityBody && !(request.ContentType ?? "").StartsWith("multipart/form-data"))
            {
                using (System.IO.Stream body = request.InputStream) // here we have data
                {
                    System.Text.Encoding encoding = request.ContentEncoding;
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding))
                    {
                        // The whole body is read into memory and split on '&'; a=1&b=x%20y gives
                        // the pieces a=1 and b=x%20y.
                        string[] dataRAW = reader.ReadToEnd().Split('&');

                        foreach (string singleRAW in dataRAW) {

                            // Only the text between the first and second '=' becomes the value, so
                            // c=1=2 stores 1 under c, and a piece without '=' stores an empty
                            // value.
                            string[] singleParse = singleRAW.Split('=');
                            string keyData = singleParse[0];
                            // Values are URL-decoded (x%20y becomes x y) and then passed through
                            // HelperHTTP.decodeHTTPRequest; keys are used as they arrive, without
                            // decoding.
                            string valueData = WebUtility.UrlDecode(singleParse.Length > 1 ? singleParse[1] : "");
                            valueData = HelperHTTP.decodeHTTPRequest(valueData);
                            // Indexer assignment means a repeated key keeps its last value rather
                            // than throwing.
                            postData[keyData] = valueData;

                        }

                        body.Close();
                        reader.Close();
                    }
                }
            }


            return postData;
        }


        /// <summary>
        /// Handles one queued request end to end: trims the URL, reads Range and POST data and asks
        /// HTTPRequestHandler for the response parts. It then either streams them through
        /// SendFinalData or writes a small HTML page for a 400 status. The output stream is closed
        /// in finally on every path, which ends the response.
        /// </summary>
        private void WorkerProcess(System.Net.HttpListenerContext context)
        {

            string uriS = "";

            // Start time for the duration logged at the end.
            DateTime dateNow = DateTime.Now;

            try
            {

                // -1 marks a bound that was not given; parseRangeHeader overwrites both.
                long rangeStart = -1;
                long rangeEnd = -1;

                

                uriS = context.Request.Url.ToString();
                // Everything before the combined prefix is dropped, and the Substring start
                // subtracts 1 so the prefix's last character becomes the first character of uriS.
                // When the prefix is absent, the full URL string is kept.
                int pos = uriS.IndexOf(HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX);

                if (pos >= 0) {
                    uriS = uriS.Substring(pos + HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX.Length -1);
                }

                HelperGeneral.log("Process HTTP thread pure ( " + context.Request.Url.ToString() + ") request for " + uriS + " at : " + dateNow.ToString("hh:mm:ss tt"));

                System.Collections.Specialized.NameValueCollection headersS = context.Request.Headers;
                foreach (string key in headersS.AllKeys)
                {
                    // Header names are compared lower-cased; every value of a Range header is
                    // parsed in turn, so the last one decides rangeStart and rangeEnd.
                    if (key.ToLower() == HelperHTTP.HTTP_HEADER_RANGE_REQUEST)
                    {
                        string[] values = headersS.GetValues(key);

                        if (values.Length > 0)
                        {
                            foreach (string value in values)
                            {
                                // A malformed number throws from Convert.ToInt64, which skips to
                                // the outer catch: it is logged and the response is closed in
                                // finally with nothing written.
                                parseRangeHeader(value, out rangeStart, out rangeEnd);
                                HelperGeneral.log("data range detcted=" + rangeStart + " - " + rangeEnd);
                            }

                        }

                    }
                }



                // Defaults that the handler's out parameters replace; the catch below sets them
                // again on failure.
                int status_final = 0;
                string mime_final = "";
                System.IO.Stream data_final = null;
                long dataSize_final = 0;
                ZipFile refZip = null;
                System.IO.Stream refDisposalStream = null;

                string cacheFileName = "";

                // Each request gets its own handler instance.
                HTTPRequestHandler handler = new HTTPRequestHandler(uriS, ref mainActivity);


                // The body is consumed here, before the handler runs, except for multipart bodies.
                Dictionary<string, string> postData = getPOSTData(context.Request);


                try
                {
                    // refZip and refDisposalStream are resources tied to data_final, and
                    // cacheFileName feeds the key that decrypts an AVEduFileStream header;
                    // SendFinalData releases these and decrypts with that key.
                    handler.performOperation(
                        out status_final, 
                        out mime_final, 
                        out data_final, 
                        out dataSize_final, 
                        out refZip, 
                        out refDisposalStream, 
                        out cacheFileName,
                        context.Request,
                        postData);
                    // The handler's status and MIME type are kept; only the body is replaced by
                    // the five bytes ERROR.
                    if (data_final == null)
                    {
                        data_final = new MemoryStream(Encoding.UTF8.GetBytes("ERROR"));
                        dataSize_final = data_final.Length;
                    }
                }
                catch (Exception ex)
                {
                    // Any handler exception becomes a 500 plain-text response carrying the
                    // exception message, with no extra resources to release.
                    status_final = HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR;
                    mime_final = HelperHTTP.MIME_TXT;
                    data_final = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(ex.Message));
                    dataSize_final = data_final.Length;
                    refZip = null;
                    refDisposalStream = null;
                    cacheFileName = "";
                }

                // Every status except 400 goes through SendFinalData, including the 500 from the
                // catch above.
                if (status_final != HelperHTTP.HTTP_CODE_BAD_REQUEST)
                {
                    SendFinalData(uriS, context, status_final, mime_final, data_final, dataSize_final, rangeStart, rangeEnd, refZip, refDisposalStream, cacheFileName);
                }
                else {
                    // The reason text comes from the HttpStatusCode enum name, so 400 gives 400
                    // BadRequest.
                    string reasonStr = status_final + " " + ((HttpStatusCode)status_final).ToString();
                    string body = @"<html><body><h1>My bro, "+ reasonStr + @"</h1></body></html>";
                    byte[] buffer = Encoding.UTF8.GetBytes(body);

                    context.Response.ContentType = HelperHTTP.MIME_HTML;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.StatusCode = status_final;
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    context.Response.OutputStream.Flush();

                }




               
                try
                {
                    // Elapsed wall-clock time since dateNow, logged in seconds.
                    TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dateNow.Ticks);
                    HelperGeneral.log("MASTER thread COMPLETED for " + uriS + " FOR : " + ts.TotalSeconds);
                }
                catch
                {

                }

                return;

            }
            catch (Exception ex)
            {
                // Reached for exceptions outside the handler call, such as a malformed Range
                // number or an unparsable AV length field; they are only logged.
                HelperGeneral.log("MASTER thread ERROR for " + uriS+ " -PROBLEM : " + ex.Message + " -- " + ex.StackTrace);
            }
            finally
            {
                // Closing the output stream completes the response for the client; it runs after
                // every branch, including the return above.
                if (context.Response.OutputStream != null)
                {
                    context.Response.OutputStream.Close();
                }
            }
        }

        /// <summary>
        /// Starts one asynchronous accept per pass and waits until that accept completes or _stop
        /// is signaled. The log line is written when waiting begins, not when a request is
        /// received.
        /// </summary>
        private void HandleRequests()
        {
            while (_listener.IsListening)
            {
                HelperGeneral.log("HTTP request ARRIVE at " + System.DateTime.Now.ToString("hh:mm:ss tt"));
                // Process runs as the completion callback on another thread and queues the
                // context.
                var context = _listener.BeginGetContext(Process, null);
                

                // Index 0 is _stop, so a stop request ends the thread even while an accept is
                // still pending; otherwise the loop starts the next accept.
                if (WaitHandle.WaitAny(new[] { _stop, context.AsyncWaitHandle }) == 0)
                    return;
            }
        }

        /// <summary>
        /// Finishes an accept and hands the context to the workers.
        /// </summary>
        private void Process(IAsyncResult ar)
        {
            try
            {

                if (_listener != null)
                {
                    lock (_queue)
                    {
                        // Enqueue and Set happen under the queue lock, matching the worker's
                        // check-and-reset, so no worker can clear _idle between them. If the
                        // listener has been stopped, EndGetContext throws and the error is only
                        // logged.
                        _queue.Enqueue(_listener.EndGetContext(ar));
                        _idle.Set();
                    }
                }

            }
            catch (Exception ex)
            {
                HelperGeneral.log("thread process error for " + ex.Message + " -- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads one Range value into inclusive byte offsets, leaving -1 for a missing bound. A
        /// value that does not start with the unit (compared case-insensitively) or has no '-'
        /// leaves both at -1, which callers treat as a full response.
        /// </summary>
        private void parseRangeHeader(string value, out long rangeStart, out long rangeEnd) {

            rangeStart = -1;
            rangeEnd = -1;
            if (value.ToLower().StartsWith(HelperHTTP.HTTP_HEADER_RANGE_UNIT.ToLower())) {

                // The unit is removed by its length, leaving text such as 500-999, 500- or -500.
                string dataRequest = value.Substring(HelperHTTP.HTTP_HEADER_RANGE_UNIT.Length);
                if (dataRequest.IndexOf("-") >= 0) {


                    if (dataRequest.StartsWith("-"))
                    {
                        // Suffix form -N: N goes into rangeEnd while rangeStart stays -1;
                        // SendFinalData later turns this into the last N bytes.
                        string rangeSTR = dataRequest.Replace("-", "");
                        long rangeVALUE = System.Convert.ToInt64(rangeSTR);
                        rangeEnd = rangeVALUE;
                        return;

                    }
                    else if (dataRequest.EndsWith("-"))
                    {
                        // Open form N-: from offset N to the end of the data.
                        string rangeSTR = dataRequest.Replace("-", "");
                        long rangeVALUE = System.Convert.ToInt64(rangeSTR);
                        rangeStart = rangeVALUE;
                        return;

                    }
                    else
                    {
                        // Split at the first '-', so 500-999 gives 500 and 999. A list such as
                        // 0-1,5-6 leaves 1,5-6 as the end text, and Convert.ToInt64 throws on it.
                        int pos = dataRequest.IndexOf("-");
                        string rangeFinalS = dataRequest.Substring(0, pos);
                        string rangeFinalE = dataRequest.Substring(pos+1);

                        long rangeFinalSV = System.Convert.ToInt64(rangeFinalS);
                        long rangeFinalEV = System.Convert.ToInt64(rangeFinalE);

                        rangeStart = rangeFinalSV;
                        rangeEnd = rangeFinalEV;

                        return;

                    }
                    
                }

            } 
        
        }

        /// <summary>
        /// Writes headers and body for a handler result, honoring the parsed range, and releases
        /// data, the zip file and the extra stream in finally. An AVEduFileStream body takes its
        /// own branch, which decrypts a leading header and returns; any other stream uses the plain
        /// branch below.
        /// </summary>
        private void SendFinalData(
            string URI, 
            HttpListenerContext context, 
            int Code, 
            string mimeType, 
            System.IO.Stream data, 
            long dataSize,  
            long requestRangeStart,
            long requestRangeEnd,
            ZipFile refZip,
            System.IO.Stream refDisposalStream, 
            string cacheFileName)
        {

            
            
            // CORS headers go on every response sent here: any origin, plus accept, origin and
            // three request header names taken from HelperAndroid.HTTPSecuritySystem.
            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.AddHeader("Access-Control-Allow-Headers", "accept,origin," + HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA + ", " + HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY + "," + HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY);

            // Layout read here: AV_DIGITS_INFO bytes of UTF-8 digits giving the encrypted header
            // length, then that many encrypted bytes, then the rest of the file as stored. The
            // client receives the decrypted header followed by that rest.
            if (data is AVEduFileStream)
            {


                Int64 realDataSize = 0;

                int dataSizeEncrypted = 0;
                byte[] infoDataSizeEncrypted = new byte[HelperZone.HelperStreamByte.AV_DIGITS_INFO];
                data.Read(infoDataSizeEncrypted, 0, HelperZone.HelperStreamByte.AV_DIGITS_INFO);

                // Int32.Parse throws on non-digit content; this code is outside the try below, so
                // the exception goes to WorkerProcess's catch.
                dataSizeEncrypted = Int32.Parse(System.Text.Encoding.UTF8.GetString(infoDataSizeEncrypted));

                byte[] encryptedAll = new byte[dataSizeEncrypted];

                // When this read fills the array, data sits right after the encrypted header,
                // which is where both the full and the ranged copies continue once the header
                // bytes are sent.
                int readHeader = data.Read(encryptedAll, 0, encryptedAll.Length);

                byte[] decryptedHeader;
                using (MemoryStream cryptedSource = new MemoryStream(encryptedAll))
                {

                    // The key is HelperCrypto.hashSHA1 of AV_DATA_ENCRYPTED_SALT followed by
                    // cacheFileName, so the handler must supply the cache file name that matches
                    // this stream.
                    using (System.IO.MemoryStream decryptedHeaderStream = HelperCrypto.cryptSystemData(false, cryptedSource, HelperCrypto.hashSHA1(HelperZone.HelperStreamByte.AV_DATA_ENCRYPTED_SALT + cacheFileName)))
                    {
                        decryptedHeader = new byte[decryptedHeaderStream.Length];
                        decryptedHeaderStream.Read(decryptedHeader, 0, decryptedHeader.Length);
                    }
                }

                int dataHeaderSize = decryptedHeader.Length;
                // Size the client sees: stored size minus the length digits and the encrypted
                // bytes, plus the decrypted header. For dataSize 5000, D digit bytes and 512
                // encrypted bytes that decrypt to 500, this is 5000 - D - 512 + 500.
                realDataSize = dataSize - HelperZone.HelperStreamByte.AV_DIGITS_INFO - dataSizeEncrypted + decryptedHeader.Length;


                HelperZone.HelperGeneral.log("request AV encryptedByteSize:" + dataSizeEncrypted);
                HelperZone.HelperGeneral.log("request AV decryptedDataSize:" + dataHeaderSize);

                // With no range, the handler's status code and the decrypted size are used.
                if (requestRangeEnd < 0 && requestRangeStart < 0)
                {
                    context.Response.ContentType = mimeType;
                    context.Response.ContentLength64 = realDataSize;
                    context.Response.StatusCode = Code;
                }
                else {
                    context.Response.ContentType = mimeType;
                    // Any range answers 206, whatever status the handler returned.
                    context.Response.StatusCode = HelperHTTP.HTTP_CODE_PARTIAL_CONTENT;

                    if (requestRangeEnd < 0 && requestRangeStart >= 0)
                    {
                        context.Response.AddHeader("Accept-Ranges", "bytes");
                        // Open range against the decrypted size: with realDataSize 4000 and start
                        // 1000 the header reads bytes 1000-3999/4000 and the length is 3000.
                        context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart + "-" + (realDataSize - 1) + "/" + realDataSize);
                        context.Response.ContentLength64 = (realDataSize - requestRangeStart);
                    }
                    else if (requestRangeEnd >= 0 && requestRangeStart < 0)
                    {
                        // bytes=-N asks for the last N bytes
                        requestRangeStart = Math.Max(0, realDataSize - requestRangeEnd);
                        // With -300 and realDataSize 4000 this gives 3700-3999 and length 300,
                        // while an N larger than the size starts at 0; requestRangeStart is no
                        // longer negative after this.
                        requestRangeEnd = realDataSize - 1;
                        context.Response.AddHeader("Accept-Ranges", "bytes");
                        context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart + "-" + requestRangeEnd + "/" + realDataSize);
                        context.Response.ContentLength64 = (requestRangeEnd - requestRangeStart + 1);
                    }
                    else {

                        // Both bounds are taken as given, with length end - start + 1, so 0-499
                        // gives 500.
                        context.Response.AddHeader("Accept-Ranges", "bytes");
                        context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart + "-" + requestRangeEnd + "/" + realDataSize);
                        context.Response.ContentLength64 = (requestRangeEnd - requestRangeStart + 1);
                    }
                }

                HelperZone.HelperGeneral.log("AV response stream for uri : " + URI + " has length : " + context.Response.ContentLength64 + " with range : " + requestRangeStart + "-" + requestRangeEnd + " --- mime type : " + context.Response.ContentType+ " ==> riil size : "+ realDataSize);

                // data read cached
                System.IO.Stream dataHeader = new System.IO.MemoryStream(decryptedHeader);
               
                    
                try
                {

                    // The size comes from HelperStreamByte.BUFFER_SIZE_OPERATION; the ranged loop
                    // may replace this array with a smaller one.
                    byte[] buffer = new byte[HelperStreamByte.BUFFER_SIZE_OPERATION];
                    long lastRead = 0;
                    int realNumberBytes;

                    // A start of 0 needs no positioning: dataHeader begins at 0 and data already
                    // sits after the encrypted header.
                    if (requestRangeStart > 0)
                    {
                        // il faut faire attention à l'entete crypté et aux autres
                        if (requestRangeStart < dataHeaderSize)
                        {
                            // Start inside the decrypted header: only the header copy is
                            // positioned, and data stays right after the encrypted header so the
                            // copy continues there once the header runs out.
                            if (dataHeader.CanSeek)
                            {
                                HelperZone.HelperGeneral.log("AV seek stream header to the position : " + requestRangeStart + " /// " + dataHeaderSize);
                                dataHeader.Seek(requestRangeStart, SeekOrigin.Begin);
                            }
                            else {
                                long moved = HelperZone.HelperStreamByte.moveStreamPositionData(ref dataHeader, requestRangeStart);
                                HelperZone.HelperGeneral.log("AV moving stream header to the position : " + requestRangeStart + " -->" + moved);
                            }
                        }
                        else if (requestRangeStart >= dataHeaderSize)
                        {
                            if (data.CanSeek)
                            {
                                HelperZone.HelperGeneral.log("AV seek stream data to the position : " + requestRangeStart + " /// " + (dataSizeEncrypted + HelperZone.HelperStreamByte.AV_DIGITS_INFO+ dataHeaderSize - decryptedHeader.Length + (requestRangeStart - dataHeaderSize)));
                                // Start past the header: the file offset is digits + encrypted
                                // length + (start - header size), since dataHeaderSize equals
                                // decryptedHeader.Length and those two terms cancel. With D
                                // digits, 512 encrypted bytes, a 500-byte header and start 700,
                                // the seek goes to D + 512 + 200.
                                data.Seek(dataSizeEncrypted + HelperZone.HelperStreamByte.AV_DIGITS_INFO+ dataHeaderSize - decryptedHeader.Length+ (requestRangeStart - dataHeaderSize), SeekOrigin.Begin);
                            }
                            else
                            {
                                long moved = HelperZone.HelperStreamByte.moveStreamPositionData(ref data, dataSizeEncrypted + HelperZone.HelperStreamByte.AV_DIGITS_INFO + dataHeaderSize - decryptedHeader.Length + (requestRangeStart - dataHeaderSize));
                                HelperZone.HelperGeneral.log("AV moving stream data to the position : " + requestRangeStart + " -->" + moved);
                            }
                        }

                    }

                    context.Response.KeepAlive = true;

                    // Full response: all of the decrypted header, then data from its current
                    // position to the end.
                    if (requestRangeStart < 0 && requestRangeEnd < 0)
                    {
                        // copy la partie header
                        HelperZone.HelperGeneral.log("Using COPYTO replacement method start core header");
                        do
                        {
                            realNumberBytes = dataHeader.Read(buffer, 0, buffer.Length);

                            if (realNumberBytes > 0)
                            {
                                context.Response.OutputStream.Write(buffer, 0, realNumberBytes);

                            }

                        } while (realNumberBytes > 0);

                        HelperZone.HelperGeneral.log("Using COPYTO replacement method start core file : " + data.Position);
                        do
                        {
                            realNumberBytes = data.Read(buffer, 0, buffer.Length);

                            if (realNumberBytes > 0)
                            {
                                context.Response.OutputStream.Write(buffer, 0, realNumberBytes);

                            }

                        } while (realNumberBytes > 0);
                    }
                    else
                    {

                        // lastRead counts the bytes sent, so lastRead + requestRangeStart is the
                        // next decrypted offset; while it is below dataHeaderSize the bytes come
                        // from dataHeader, otherwise from data.
                        do
                        {
                            bool readFromHeader = false;

                            int chunckSizeForThisRead = buffer.Length;


                            HelperZone.HelperGeneral.log("AV chuncked already read : " + lastRead + " /// " + dataHeaderSize);
                            if (lastRead+requestRangeStart< dataHeaderSize) {
                                readFromHeader = true;

                                HelperZone.HelperGeneral.log("AV chuncked read from encrypted header");
                                if (requestRangeEnd >= 0)
                                {
                                    // Inside the header, the limit is its last index, or the range
                                    // end when that comes earlier.
                                    int dataHeaderLength = dataHeaderSize - 1;
                                    if (requestRangeEnd < dataHeaderLength) {
                                        dataHeaderLength = System.Convert.ToInt32(requestRangeEnd);
                                        chunckSizeForThisRead = dataHeaderLength;
                                    }
                                    
                                    

                                    HelperZone.HelperGeneral.log("AV chuncked read from encrypted header with range end non null : limit end ="+ dataHeaderLength);
                                    int safeLength;
                                    if (requestRangeStart >= 0)
                                    {
                                        // If a full buffer would pass the limit, the read is cut
                                        // to limit - start - lastRead + 1 bytes; the cut applies
                                        // only when that number is between 1 and the buffer
                                        // length.
                                        if (lastRead + requestRangeStart-1 + buffer.Length> dataHeaderLength)
                                        {
                                            //min size
                                            safeLength = System.Convert.ToInt32(dataHeaderLength - requestRangeStart - lastRead+1);
                                            HelperZone.HelperGeneral.log("AV chuncked read from encrypted header with range end non null - range start used A : " + safeLength);
                                            if (safeLength < buffer.Length && safeLength > 0)
                                            {
                                                chunckSizeForThisRead = safeLength;

                                            }
                                        }

                                        HelperZone.HelperGeneral.log("AV chuncked read from encrypted header range end non null - range start : " + requestRangeStart+" ==> "+chunckSizeForThisRead);

                                    }
                                    else
                                    {
                                        if (lastRead-1 + buffer.Length > dataHeaderLength)
                                        {
                                            //min size
                                            safeLength = System.Convert.ToInt32(dataHeaderLength  - lastRead+1);
                                            HelperZone.HelperGeneral.log("AV chuncked read from encrypted header with range end non null - NO range start used : " + safeLength);
                                            if (safeLength < buffer.Length && safeLength > 0)
                                            {
                                                chunckSizeForThisRead = safeLength;

                                            }
                                        }
                                        HelperZone.HelperGeneral.log("AV chuncked read from encrypted header range end non null - NO range start  ==> " + chunckSizeForThisRead);
                                    }
                                }

                            }
                            else
                            {

                                HelperZone.HelperGeneral.log("AV chuncked read from base file");
                                // Outside the header, an end bound caps the read the same way;
                                // without one, full buffers are read until data is exhausted.
                                if (requestRangeEnd >= 0 )
                                {

                                    HelperZone.HelperGeneral.log("AV chuncked read from base file with range end detected : " + requestRangeEnd  );

                                    if (requestRangeStart >= 0)
                                    {
                                        HelperZone.HelperGeneral.log("AV chuncked read from base file with range end detected - use range start : " + (requestRangeStart));

                                        // For range 100-199 with a 64-byte buffer, the first pass
                                        // gives 0 + 100 - 1 + 64 = 163, which is not past 199, so
                                        // 64 bytes are read. The second gives 64 + 99 + 64 = 227,
                                        // so 199 - 100 - 64 + 1 = 36 bytes are read and lastRead
                                        // reaches 100.
                                        if (lastRead + requestRangeStart - 1 + buffer.Length > requestRangeEnd)
                                        {
                                            //min size
                                            int safeLength = System.Convert.ToInt32(requestRangeEnd - requestRangeStart - lastRead + 1);
                                            HelperZone.HelperGeneral.log("AV chuncked read from base file with range end detected - use range start spec : " + safeLength);
                                            if (safeLength < buffer.Length && safeLength > 0)
                                            {
                                                chunckSizeForThisRead = safeLength;

                                            }
                                        }
                                    }
                                    else {
                                        HelperZone.HelperGeneral.log("AV chuncked read from base file with range end detected - NO range start " );
                                        if (lastRead - 1 + buffer.Length > requestRangeEnd)
                                        {
                                            //min size
                                            int safeLength = System.Convert.ToInt32(requestRangeEnd - lastRead + 1);
                                            HelperZone.HelperGeneral.log("AV chuncked read from base file with range end detected - NO range start : " + safeLength);
                                            if (safeLength < buffer.Length && safeLength > 0)
                                            {
                                                chunckSizeForThisRead = safeLength;

                                            }
                                        }

                                    }

                                    

                                }
                            }

                            // A shorter read gets a new, smaller array; it is kept for later
                            // passes, so chunks never grow back.
                            if (chunckSizeForThisRead< buffer.Length) {
                                buffer = new byte[chunckSizeForThisRead];
                            }

                            // dataHeader is a MemoryStream, so a read near its end returns only
                            // the bytes left, and the next pass switches to data.
                            if (readFromHeader)
                            {
                                HelperZone.HelperGeneral.log("AV start reading HEADER piecesize : " + chunckSizeForThisRead + " -- " + lastRead);
                                realNumberBytes = dataHeader.Read(buffer, 0, chunckSizeForThisRead);
                            }
                            else {
                                HelperZone.HelperGeneral.log("AV start reading data piecesize : " + chunckSizeForThisRead + " -- " + lastRead);
                                realNumberBytes = data.Read(buffer, 0, chunckSizeForThisRead);
                            }

                            // lastRead advances by what was actually read, so a short read shifts
                            // the next offsets correctly.
                            lastRead += realNumberBytes;
                            HelperZone.HelperGeneral.log("AV write piece data with size : " + realNumberBytes + " -- " + lastRead);

                            if (realNumberBytes > 0)
                            {
                                context.Response.OutputStream.Write(buffer, 0, realNumberBytes);
                                context.Response.OutputStream.Flush();

                            }
                            // With an end bound the loop stops once lastRead + start - 1 equals
                            // the end (100 + 100 - 1 = 199 in the example above). continue jumps
                            // to the while test, so the loop also stops when a read returns 0.
                            if (requestRangeEnd >= 0)
                            {

                                if (requestRangeStart >= 0)
                                {
                                    if (lastRead + requestRangeStart - 1 != requestRangeEnd)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (lastRead - 1 == requestRangeEnd)
                                    {
                                        break;
                                    }
                                }

                            }

                        } while (realNumberBytes > 0);


                    }


                    context.Response.OutputStream.Flush();
                    HelperZone.HelperGeneral.log("AV write final data with header response done");

                    // The finally below still runs, and the method returns without reaching the
                    // plain branch.
                    return;

                }
                catch (Exception ex)
                {
                    HelperZone.HelperGeneral.log("AV position for data root : " + data.Position);
                    HelperZone.HelperGeneral.log("AV write final data Error for URI : " + URI + " -- " + ex.Message + " ::: " + ex.StackTrace);
                }
                finally
                {
                    // Releases data, the zip file, the header copy and the extra stream whether or
                    // not the copy succeeded.
                    if (data != null)
                    {
                        data.Close();
                        data.Dispose();

                    }

                    if (refZip != null)
                    {
                        refZip.Close();
                        refZip = null;

                    }

                    if (dataHeader != null)
                    {
                        dataHeader.Dispose();
                    }

                    if (refDisposalStream != null)
                    {
                        refDisposalStream.Dispose();

                    }


                }

            }

            

            // Plain stream: the same header rules as the AV branch, but applied to the stored
            // dataSize.
            if (requestRangeEnd < 0 && requestRangeStart < 0)
            {
                context.Response.ContentType = mimeType;
                context.Response.ContentLength64 = dataSize;
                context.Response.StatusCode = Code;
            }
            else
            {
                context.Response.ContentType = mimeType;
                context.Response.StatusCode = HelperHTTP.HTTP_CODE_PARTIAL_CONTENT;

                if (requestRangeEnd < 0 && requestRangeStart >= 0)
                {
                    context.Response.AddHeader("Accept-Ranges", "bytes");
                    context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart + "-" + (dataSize - 1) + "/" + dataSize);
                    // dataSize 1000 and bytes 200- give Content-Range bytes 200-999/1000 and
                    // length 800.
                    context.Response.ContentLength64 = (dataSize - requestRangeStart);
                }
                else if (requestRangeEnd >= 0 && requestRangeStart < 0)
                {
                    // bytes=-N asks for the last N bytes
                    requestRangeStart = Math.Max(0, dataSize - requestRangeEnd);
                    // For -300 on 1000 bytes the start becomes 700, and the seek below moves data
                    // there.
                    requestRangeEnd = dataSize - 1;
                    context.Response.AddHeader("Accept-Ranges", "bytes");
                    context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart + "-" + requestRangeEnd + "/" + dataSize);
                    context.Response.ContentLength64 = (requestRangeEnd - requestRangeStart + 1);
                }
                else
                {

                    context.Response.AddHeader("Accept-Ranges", "bytes");
                    context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart + "-" + requestRangeEnd + "/" + dataSize);
                    // Both bounds are taken as given: 0-99 gives length 100.
                    context.Response.ContentLength64 = (requestRangeEnd - requestRangeStart + 1);
                }
            }


            HelperZone.HelperGeneral.log("response stream for uri : " + URI + " has length : " + context.Response.ContentLength64 + " with range : " + requestRangeStart + "-" + requestRangeEnd + " --- mime type : " + context.Response.ContentType);

            bool usingReader = false;
            System.IO.BinaryReader br = null;

            try
            {

                byte[] buffer = new byte[HelperStreamByte.BUFFER_SIZE_OPERATION];
                long lastRead = 0;
                int realNumberBytes;

                // A start above 0 moves data to that offset, by Seek when the stream supports it
                // and by HelperStreamByte.moveStreamPositionData otherwise.
                if (requestRangeStart > 0)
                {
                    if (data.CanSeek)
                    {
                        data.Seek(requestRangeStart, SeekOrigin.Begin);
                    }
                    else
                    {
                        long moved = HelperZone.HelperStreamByte.moveStreamPositionData(ref data, requestRangeStart);
                        HelperZone.HelperGeneral.log("moving stream to the position : " + requestRangeStart + " -->" + moved);

                    }

                }
                else {
                    HelperZone.HelperGeneral.log("Using READER standard method A");

                    // With no positive start, ranged reads go through a BinaryReader over data; it
                    // reads the same underlying stream, and closing it in finally also closes
                    // data.
                    usingReader = true;
                    br = new System.IO.BinaryReader(data);

                    HelperZone.HelperGeneral.log("Using READER standard method B");
                }

                
                context.Response.KeepAlive = true;

                if (requestRangeStart<0 && requestRangeEnd < 0)
                {
                    HelperZone.HelperGeneral.log("Using COPYTO method");
                    // A full response copies everything from the current position; the
                    // BinaryReader created above is not used on this path.
                    data.CopyTo(context.Response.OutputStream);

                }
                else {
                    // Same chunk-capping and stopping rules as the AV loop, but every byte comes
                    // from data, and only the count passed to Read shrinks, never the buffer
                    // itself.
                    do
                    {
                        int chunckSizeForThisRead = buffer.Length;
                        if (requestRangeEnd >= 0)
                        {
                            if (requestRangeStart >= 0)
                            {
                                if (lastRead + requestRangeStart - 1 + buffer.Length > requestRangeEnd)
                                {
                                    //min size

                                    int safeLength = System.Convert.ToInt32(requestRangeEnd - requestRangeStart - lastRead + 1);
                                    if (safeLength < buffer.Length && safeLength > 0)
                                    {
                                        chunckSizeForThisRead = safeLength;

                                    }
                                }
                            }
                            else {
                                if (lastRead - 1 + buffer.Length > requestRangeEnd)
                                {
                                    //min size

                                    int safeLength = System.Convert.ToInt32(requestRangeEnd - lastRead + 1);
                                    if (safeLength < buffer.Length && safeLength > 0)
                                    {
                                        chunckSizeForThisRead = safeLength;

                                    }
                                }
                            
                            }
                            
                        }

                        HelperZone.HelperGeneral.log("start reading piecesize : " + chunckSizeForThisRead+" -- "+ lastRead);

                        // Both calls read the same stream; the reader exists only when no positive
                        // start was given.
                        if (usingReader)
                        {
                            realNumberBytes = br.Read(buffer, 0, chunckSizeForThisRead);
                        }
                        else
                        {
                            realNumberBytes = data.Read(buffer, 0, chunckSizeForThisRead);
                        }

                        lastRead += realNumberBytes;
                        HelperZone.HelperGeneral.log("write piece data with size : " + realNumberBytes + " -- " + lastRead);

                        if (realNumberBytes > 0)
                        {
                            context.Response.OutputStream.Write(buffer, 0, realNumberBytes);
                            context.Response.OutputStream.Flush();

                        }
                        if (requestRangeEnd >= 0) {

                            if (requestRangeStart >= 0)
                            {
                                if (lastRead + requestRangeStart - 1 != requestRangeEnd)
                                {
                                    continue;
                                }
                                else {
                                    break;
                                }
                            }
                            else {
                                if (lastRead  - 1 == requestRangeEnd)
                                {
                                    break;
                                }
                            }

                        }

                    } while (realNumberBytes > 0);
                }
                    

                context.Response.OutputStream.Flush();
                HelperZone.HelperGeneral.log("write final data with header response done");

                return;

            }
            catch (Exception ex)
            {
                HelperZone.HelperGeneral.log("write final data Error for URI : " + URI + " -- " + ex.Message + " ::: " + ex.StackTrace);
            }
            finally
            {
                // Closes the reader (and with it data), then data, the zip file and the extra
                // stream, whether the copy finished or failed.
                if (usingReader && br != null) {
                    br.Close();
                }
                if (data != null)
                {
                    data.Close();
                    data.Dispose();

                }

                if (refZip != null) {
                    refZip.Close();
                    refZip = null;

                }
                if (refDisposalStream != null) {
                    refDisposalStream.Dispose();

                }
             
                
            }

        }




    }
}
