/*
 * Serves HTTP with HttpListener on a dedicated listener thread and runs at most threadNumber
 * requests at once. Initialize creates the stop and idle events and the _busy semaphore, then
 * Listen starts the listener and the thread. HandleRequests begins one asynchronous accept at a
 * time and waits for it or for _stop. Process runs as the completion callback: it trims the URI,
 * reads the Range header, asks httpops.HTTPRequestHandler for the content, and writes it with
 * SendFinalData or an HTML error page. Stop signals _stop, joins the listener thread, and waits
 * for in-flight Process calls through _busy and _idle before stopping the listener.
 */
using System;

using System.Net;
using System.Threading;
using System.IO;
using Android.App;

namespace and_eduplayer
{
    internal class HTTPServerB : IDisposable
    {
        HttpListener _listener;
        int _port;
        int _maxThreads;
        Thread _listenerThread;
        /// <summary>
        /// _stop tells the accept loop and new callbacks to quit. _idle is set when the last busy
        /// Process call releases its slot, which is what Stop waits for.
        /// </summary>
        ManualResetEvent _stop, _idle;
        /// <summary>
        /// Counts free processing slots. It starts full at threadNumber, and each Process takes one
        /// slot for its whole run.
        /// </summary>
        Semaphore _busy;

        private Activity mainActivity;

        public int Port
        {
            get { return _port; }
            private set { }
        }

        public HTTPServerB (int threadNumber,int port, Activity mainActivity)
        {
            this.mainActivity = mainActivity;
            Initialize(threadNumber, port);
            
        }

        private void Initialize(int threadNumber, int port)
        { 
            this._port = port;
            _maxThreads = threadNumber;
            _stop = new ManualResetEvent(false);
            _idle = new ManualResetEvent(false);
            _busy = new Semaphore(threadNumber, threadNumber);
            _listener = new HttpListener();
            _listenerThread = new Thread(HandleRequests);
            Listen();
        }


        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Order matters. Signalling _stop and joining the thread ensures no new accept is started.
        /// _idle is then reset so that only a later release can set it. Taking and releasing one
        /// slot reveals whether others are busy: Release returns the count before it. Example with
        /// max 4 and two requests running: WaitOne drops the count 2→1, Release returns 1, and 1+1
        /// ≠ 4, so Stop waits on _idle.
        /// </summary>
        public void Stop()
        {
            _stop.Set();
            _listenerThread.Join();
            _idle.Reset();
           
            _busy.WaitOne();
            if (_maxThreads != _busy.Release() + 1)
            {
                _idle.WaitOne();
            }
            _listener.Stop();
        }

        private void Listen()
        {
            _listener = new HttpListener();
            // The "*" host wildcard accepts requests for any host name on _port.
            _listener.Prefixes.Add("http://*:" + _port.ToString() + "/");
            _listener.Start();
            _listenerThread.Start();
        }

        private void HandleRequests()
        {
            // Each pass begins one BeginGetContext and blocks until that accept completes or _stop
            // is set. Index 0 is _stop, so stop ends the loop. The callback runs Process
            // separately, so the next accept starts without waiting for the previous request to
            // finish.
            while (_listener.IsListening)
            {
                HelperZone.HelperGeneral.log("HTTP request ARRIVE at " + DateTime.Now.ToString("hh:mm:ss tt"));
                var context = _listener.BeginGetContext(Process, null);
                if (WaitHandle.WaitAny(new[] { _stop, context.AsyncWaitHandle }) == 0)
                    return;
            }
        }

        /// <summary>
        /// Completion callback for BeginGetContext. It first waits on _busy, so no more than
        /// _maxThreads run at once. Every return inside the try still reaches finally, which frees
        /// the slot.
        /// </summary>
        private void Process(IAsyncResult ar)
        {
            _busy.WaitOne();
            string URI = "";
            DateTime startHTTPRequest = DateTime.Now;
            try
            {

                HttpListenerContext context;
                long rangeStart = -1;
                long rangeEnd = -1;

                try
                {
                    context = _listener.EndGetContext(ar);
                }
                catch (HttpListenerException)
                {
                    return;     // thrown when listener is stopped while waiting for request
                }

                // Once stop is signalled, an accepted request is returned from without a reply
                // being written.
                if (_stop.WaitOne(0, false))
                    return;

                URI = context.Request.Url.ToString();
                // Keeps the URI from the prefix pattern onward, including that pattern's last
                // character. For a match at position p, the substring starts at p + length - 1. If
                // the pattern is absent, the full URL is used.
                int posURL = URI.IndexOf(HelperZone.HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX);
                if (posURL >= 0)
                {
                    URI = URI.Substring((posURL + (HelperZone.HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX.Length - 1)));
                }
                
                HelperZone.HelperGeneral.log("Process HTTP thread pure ( " + context.Request.Url.ToString() + ") request for " + URI + " at : " + startHTTPRequest.ToString("hh:mm:ss tt"));

                #region request headers

                System.Collections.Specialized.NameValueCollection headers = context.Request.Headers;

                string[] keys = headers.AllKeys;

                foreach (string key in keys)
                {
                    // Every value of a Range header is parsed in turn. When several are present,
                    // the last one sets the range.
                    if (key.ToLower() == HelperZone.HelperHTTP.HTTP_HEADER_RANGE_REQUEST)
                    {
                        string[] vSplit = headers.GetValues(key);
                        if (vSplit.Length > 0)
                        {
                            foreach (string val in vSplit)
                            {
                                parseRangeHeader(val, out rangeStart, out rangeEnd);
                                HelperZone.HelperGeneral.log("data range detcted=" + rangeStart.ToString() + " - " + rangeEnd.ToString());
                            }
                        }
                    }
                }

                #endregion

                int status_code;
                String mimeType;
                Stream data;
                Int64 dataSize;
                ICSharpCode.SharpZipLib.Zip.ZipFile zipSource = null;
                Stream zipStream = null;
                string cacheFileName = "";

                // The handler turns URI into a status, MIME type, content stream and size. It also
                // returns zip objects that are closed only after the body has been written.
                httpops.HTTPRequestHandler ops = new httpops.HTTPRequestHandler(URI, ref mainActivity);
                ops.performOperation(out status_code, out mimeType, out data, out dataSize, out zipSource, out zipStream, out cacheFileName, null, null);


              
                // Only 400 gets the HTML error page. Every other status, including other errors,
                // goes through SendFinalData with the handler's stream.
                if (status_code != HelperZone.HelperHTTP.HTTP_CODE_BAD_REQUEST)
                {
                    SendFinalData(URI, context, status_code, mimeType, data, dataSize, rangeStart,rangeEnd);
                }
                else
                {
                    String strCode = status_code.ToString() + " " + ((HttpStatusCode)status_code).ToString();
                    String strHtml = "<html><body><h1>My bro, " + strCode + "</h1></body></html>";
                    byte[] arrB = System.Text.Encoding.UTF8.GetBytes(strHtml);


                    context.Response.ContentType = HelperZone.HelperHTTP.MIME_HTML;
                    // Uses the character count, which equals the UTF-8 byte count while the text
                    // is ASCII.
                    context.Response.ContentLength64 = strHtml.Length;
                    context.Response.StatusCode = status_code;
                    context.Response.OutputStream.Write(arrB, 0, arrB.Length);
                    context.Response.OutputStream.Flush();

                }

                try
                {
                    System.DateTime finishedHTTPRequest = DateTime.Now;
                    TimeSpan effectiveTime = TimeSpan.FromTicks(finishedHTTPRequest.Ticks - startHTTPRequest.Ticks);
                        
                    HelperZone.HelperGeneral.log("thread COMPLETED for " + URI+
                                     " FOR : " + effectiveTime.TotalSeconds.ToString());
                }catch
                {

                }
                    // The zip stream and zip file are closed after SendFinalData returns. Closing
                    // the output stream then completes the response.
                    if (zipStream != null) zipStream.Close();
                    if (zipSource != null) zipSource.Close();
                    context.Response.OutputStream.Close();
            }
            catch (Exception x)
            {
                // Any failure in this request is only logged here. The slot is still released in
                // finally.
                HelperZone.HelperGeneral.log("thread ERROR for " + URI +  " -PROBLEM : " + x.Message + " -- " + x.StackTrace);
                
            }
            finally
            {
                // Release returns the count before releasing, so previous + 1 == max means this
                // was the last busy request. Example with max 4 and one request running: the count
                // is 3 before release, 3+1 = 4, so _idle is set and a waiting Stop can finish.
                if (_maxThreads == _busy.Release() + 1)
                    _idle.Set();
            }
        }

        /// <summary>
        /// Both outputs stay -1 unless the value starts with the range unit. "-N" sets only
        /// rangeEnd to N, "S-" sets only rangeStart, and "S-E" sets both. A non-numeric part makes
        /// Convert.ToInt64 throw; Process's outer catch logs it.
        /// </summary>
        void parseRangeHeader(string value, out long rangeStart, out long rangeEnd)
        {
            rangeStart = -1;
            rangeEnd = -1;
            if (value.ToLower().StartsWith(HelperZone.HelperHTTP.HTTP_HEADER_RANGE_UNIT.ToLower()))
            {
                string valueRange = value.Substring(HelperZone.HelperHTTP.HTTP_HEADER_RANGE_UNIT.Length);
                string strValue = "";
                long startByte = 0;
                long lastByte = 0;  
                if (valueRange.IndexOf("-") >= 0)
                {
                    if (valueRange.StartsWith("-"))
                    {
                        //only last byte defined
                        strValue = valueRange.Replace("-","");
                        lastByte = Convert.ToInt64(strValue);
                        rangeEnd = lastByte;
                        return;
                    }
                    else if (valueRange.EndsWith("-"))
                    {
                        //only first byte defined  100-
                        strValue = valueRange.Replace("-", "");
                        startByte = Convert.ToInt64(strValue);
                        rangeStart = startByte;
                        return;
                    }
                    else
                    {
                        int posSepar = valueRange.IndexOf("-");
                        strValue = valueRange.Substring(0, posSepar);
                        string strValue2 = valueRange.Substring(posSepar + 1);

                        startByte = Convert.ToInt64(strValue);
                        lastByte = Convert.ToInt64(strValue2);
                        rangeStart = startByte;
                        rangeEnd = lastByte;
                        return;
                    }

                }
                
            }
        }



        /// <summary>
        /// Sets headers on the listener response, then writes the body. The CORS headers are added
        /// to every reply. With no range, Code and the full dataSize are used. Any range answers
        /// 206 with Accept-Ranges, Content-Range and the slice length. The stream is closed and
        /// disposed in finally.
        /// </summary>
        private void SendFinalData(string URI, HttpListenerContext context, int Code, string mimeType,Stream data, long dataSize, long requestRangeStart, long requestRangeEnd)
        {
            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.AddHeader("Access-Control-Allow-Headers", "accept,origin,"+ HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA+"," + HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY+"," + HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY);
            if (requestRangeEnd <0 && requestRangeStart <0)
            {
                context.Response.ContentType = mimeType;
                context.Response.ContentLength64 = dataSize;
                context.Response.StatusCode = Code;
            }
            else
            {
                context.Response.ContentType = mimeType;
                context.Response.StatusCode = HelperZone.HelperHTTP.HTTP_CODE_PARTIAL_CONTENT;
                if (requestRangeEnd < 0 && requestRangeStart >= 0)
                {

                    context.Response.AddHeader("Accept-Ranges", "bytes");

                    context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart.ToString() + "-" + (dataSize - 1).ToString() + "/" + dataSize.ToString());
                    // Open-ended range. For dataSize 1000 and start 200: Content-Range bytes
                    // 200-999/1000 and length 800.
                    context.Response.ContentLength64 = dataSize - requestRangeStart;

                }
                else if (requestRangeEnd >= 0 && requestRangeStart <0)
                {
                    // The suffix "-N" becomes absolute offsets. For dataSize 1000 and N 300: start
                    // 700, end 999, length 300. An N larger than dataSize clamps start to 0.
                    requestRangeStart = Math.Max(0, dataSize - requestRangeEnd);
                    requestRangeEnd = dataSize - 1;

                    context.Response.AddHeader("Accept-Ranges", "bytes");

                    
                    context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart.ToString() + "-" + requestRangeEnd.ToString() + "/" + dataSize.ToString());
                    context.Response.ContentLength64 = requestRangeEnd - requestRangeStart + 1;

                }
                else
                {                     
                    context.Response.AddHeader("Accept-Ranges", "bytes");
                    context.Response.AddHeader("Content-Range", "bytes " + requestRangeStart.ToString() + "-" + requestRangeEnd.ToString() + "/" + dataSize.ToString());
                    // Explicit range: the length is end - start + 1, so 100-199 gives 100. The end
                    // is used as requested.
                    context.Response.ContentLength64 = requestRangeEnd - requestRangeStart + 1;

                }

            }
            HelperZone.HelperGeneral.log("response stream for uri : " + URI + " has length : " + context.Response.ContentLength64.ToString() + " with range : " + requestRangeStart.ToString() + "-"+requestRangeEnd.ToString() + " --- mime type : "+ context.Response.ContentType);
           


            bool convert = false;
            BinaryReader convertReader = null;
            try
            {
                byte[] byData = new byte[HelperZone.HelperStreamByte.BUFFER_SIZE_OPERATION];
                long totalWritedDataSize = 0;

                // Only a positive start seeks or advances the stream. A start of 0 or unset reads
                // from the beginning through a BinaryReader wrapper instead, marked by convert.
                if (requestRangeStart > 0)
                {
                    if (data.CanSeek)
                    {
                        data.Seek(requestRangeStart, SeekOrigin.Begin);
                    }
                    else
                    {
                        long pos = HelperZone.HelperStreamByte.moveStreamPositionData(ref data, requestRangeStart);
                        HelperZone.HelperGeneral.log("moving stream to the position : " + requestRangeStart.ToString() + " -->" + pos.ToString());
                    }
                }
                else
                {
                    convert = true;
                    convertReader = new BinaryReader(data);
                }
                context.Response.KeepAlive = true;
                int bytesRead;
                // With no range, the whole stream is copied with CopyTo and ContentLength64
                // already equals dataSize. Any range goes through the piece loop below.
                if ((requestRangeStart < 0) && (requestRangeEnd < 0))
                {
                    
                    //write stream directyly without intermeadiate
                    HelperZone.HelperGeneral.log("Using COPYTO method");
                    data.CopyTo(context.Response.OutputStream);

                }
                else
                {

                    
                    do

                    {

                        // The read that would go past requestRangeEnd is shortened. Example with
                        // start 0 and end 99: if nothing is written yet and the buffer is larger
                        // than 100 bytes, lastSize = 99-0-0+1 = 100.
                        int pieceSize = byData.Length;
                        if (requestRangeEnd >= 0)
                        {
                            if (requestRangeStart >= 0)
                            {
                                if ((totalWritedDataSize + requestRangeStart - 1 + byData.Length) > requestRangeEnd)
                                {
                                    int lastSize = Convert.ToInt32(requestRangeEnd - requestRangeStart - totalWritedDataSize + 1);
                                    if (lastSize < byData.Length)
                                    {
                                        pieceSize = lastSize;
                                    }
                                }
                            }
                            else
                            {

                                if ((totalWritedDataSize - 1 + byData.Length) > requestRangeEnd)
                                {
                                    int lastSize = Convert.ToInt32(requestRangeEnd - totalWritedDataSize + 1);
                                    if (lastSize < byData.Length)
                                    {
                                        pieceSize = lastSize;
                                    }
                                }

                            }
                        }
                        HelperZone.HelperGeneral.log("start reading piecesize : " + pieceSize.ToString() + " -- " + totalWritedDataSize.ToString());
                        
                    // convert is true when start is 0 or unset. Reads then go through the
                    // BinaryReader, otherwise through the stream directly.
                    if (convert)
                    {
                        bytesRead = convertReader.Read(byData, 0, pieceSize);

                    }
                    else
                    {
                        bytesRead = data.Read(byData, 0, pieceSize);
                    }
                        totalWritedDataSize += bytesRead;
                    
                        HelperZone.HelperGeneral.log("write piece data with size : " + bytesRead.ToString() + " -- " + totalWritedDataSize.ToString());
                        if (bytesRead > 0)
                        {
                            context.Response.OutputStream.Write(byData, 0, bytesRead);
                            context.Response.OutputStream.Flush();
                        }
                        if (requestRangeEnd >= 0)
                        {
                            if (requestRangeStart >= 0)
                            {
                                // Stops when the last written byte's offset reaches
                                // requestRangeEnd. An open-ended range instead ends when Read
                                // returns 0.
                                if ((totalWritedDataSize + requestRangeStart - 1) == requestRangeEnd)
                                {
                                    break;
                                }
                            }
                            else
                            {

                                if ((totalWritedDataSize - 1) == requestRangeEnd)
                                {
                                    break;
                                }

                            }
                        }



                    } while (bytesRead > 0);
                }//direct stream write
                    context.Response.OutputStream.Flush();
                    HelperZone.HelperGeneral.log("write final data with header response done");
            }
            catch (Exception z)
            {
                // Write errors, such as a client that disconnected, are only logged. Process
                // closes the output stream afterwards.
                HelperZone.HelperGeneral.log("write final data Error for URI : " + URI + " -- " + z.Message + " ::: " + z.StackTrace);
            }finally
            {
                // The reader is closed only if it was created, that is, when convert was set. The
                // stream itself is then closed and disposed.
                if (convert && convertReader!=null) convertReader.Close();
                if (data != null)
                {
                    data.Close();
                    data.Dispose();
                }
            }
        }
    }

}
