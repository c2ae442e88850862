/*
 * Answers one HTTP request that arrives on a raw TcpClient socket. performRequest reads from the
 * socket once and passes the bytes to an HttpParser. The parser calls back into this object:
 * OnRequestUri stores the URI in opsURI, the Range header fills requestRangeStart and
 * requestRangeEnd, and OnMessageEnd starts the reply. onHTTPRequest gets the status, MIME type and
 * content stream from the EventGetReply subscriber. It then writes a full or partial response to
 * the socket with SendFinalData, or an HTML error page with SendError. The range fields and
 * inRange are state kept in each instance, so one instance serves one connection.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

using HttpMachine;

using Android.App;
using HelperZone;
using System.IO;
using static and_eduplayer.HelperAndroid;
using ICSharpCode.SharpZipLib.Zip;
using and_eduplayer.httpops;

namespace and_eduplayer
{
    /// <summary>
    /// Signature for the handler that turns a URL into a status code, MIME type, content stream and
    /// total byte size. rangeStart and rangeEnd default to -1, which means no range.
    /// </summary>
    public delegate void HTTPServiceReplyEvent(string URL,out int status_code, out string mimeType,out Stream data, out long dataSize, int rangeStart = -1, int rangeEnd = -1);
    public class HTTPClient : IHttpRequestParserDelegate
    {

        /// <summary>
        /// A handler must be attached before the message ends. Without one, onHTTPRequest answers
        /// 500.
        /// </summary>
        public event HTTPServiceReplyEvent EventGetReply;
        private TcpClient clientData;
        private string opsURI;
        /// <summary>
        /// -1 means the bound was not given. OnHeaderValue sets these from the Range header.
        /// SendFinalData reads them and rewrites them for a suffix range.
        /// </summary>
        long requestRangeStart = -1;
        long requestRangeEnd = -1;
        private Activity mainActivity;
        
        /// <summary>
        /// Runs from OnMessageEnd. The defaults are assigned first because out parameters must be
        /// set even when no handler is attached. A handler status other than OK, or OK with a null
        /// stream, is answered as 500 instead of forwarding the handler's own code.
        /// </summary>
        public void onHTTPRequest(string URL, out int status_code, out string mimeType, out Stream data, out long dataSize, int rangeStart =-1, int rangeEnd =-1)
        {
            
            status_code = HelperZone.HelperHTTP.HTTP_CODE_OK;
            data = null;
            mimeType = HelperZone.HelperHTTP.MIME_TXT;
            dataSize = 0;
            
            if (EventGetReply != null)
            {
                HelperZone.HelperGeneral.log("On http request for url : " + URL);
                // The handler always gets -1, -1, so it returns the whole resource. SendFinalData
                // cuts out the requested slice using the fields parsed from the headers.
                EventGetReply(URL, out status_code, out mimeType, out data, out dataSize, -1, -1);
  
                if (status_code == HelperZone.HelperHTTP.HTTP_CODE_OK)
                {
                    if (data != null)
                    {
                        SendFinalData(clientData, status_code, mimeType, data, dataSize);
                    }
                    else
                    {
                        SendError(clientData, HelperZone.HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR);

                    }
                }
                else
                {
                    SendError(clientData, HelperZone.HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR);

                }
            }
            else
            {
                SendError(clientData, HelperZone.HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR);
                    
            }
           
        }

        /// <summary>
        /// Writes the status line and headers, then the body, directly to the socket. With no range
        /// it uses Code and the full dataSize as Content-Length. Any range answers 206 with
        /// Accept-Ranges and Content-Range. The stream is closed and disposed in finally, so the
        /// caller must not use it afterwards.
        /// </summary>
        private void SendFinalData(TcpClient Client, int Code, string mimeType, Stream data, long dataSize)
        {
            string strCode = "";
            string strHeaders ="";
            
            // Both bounds unset means a plain full response. Headers are separated by "\n" and
            // ended by a blank line.
            if (requestRangeEnd <0 && requestRangeStart <0)
            {
                strCode = Code.ToString() + " " + ((HttpStatusCode)Code).ToString();
                strHeaders = "HTTP/1.1 " + strCode + "\n"
                            + "Access-Control-Allow-Origin: * \n"
                            +"Access-Control-Allow-Headers: accept,origin," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA +","+ HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY+","+ HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY + " \n"
                            + "Content-type: " + mimeType + "\n"
                            + "Content-Length:" + dataSize.ToString() + "\n\n";

            }
            else
            {
                // The status text is the HttpStatusCode enum name for the partial-content code.
                strCode = HelperZone.HelperHTTP.HTTP_CODE_PARTIAL_CONTENT.ToString() + " " + ((HttpStatusCode)HelperZone.HelperHTTP.HTTP_CODE_PARTIAL_CONTENT).ToString();
                // Open-ended "S-" form. For dataSize 1000 and start 200: Content-Length 800 and
                // Content-Range bytes 200-999/1000.
                if (requestRangeEnd <0 && requestRangeStart >=0)
                {
                    strHeaders = "HTTP/1.1 " + strCode + "\n"
                                + "Access-Control-Allow-Origin: * \n"
                                + "Access-Control-Allow-Headers: accept,origin," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA + "," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY + "," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY + " \n"
                                + "Content-type: " + mimeType + "\n"
                                + "Content-Length:" + (dataSize-requestRangeStart).ToString() + "\n"
                                + "Accept-Ranges: bytes\n"
                                + "Content-Range: bytes " + requestRangeStart.ToString() + "-" + (dataSize - 1 ).ToString()+ "/" + dataSize.ToString() + "\n\n";
                                

                }else if (requestRangeEnd >= 0 && requestRangeStart <0)
                {
                    //suffix range: last N bytes
                    requestRangeStart = Math.Max(0, dataSize - requestRangeEnd);
                    // The suffix "-N" has been turned into absolute offsets. For dataSize 1000 and
                    // N 300: start 700, end 999, Content-Length 300. An N larger than dataSize
                    // clamps start to 0.
                    requestRangeEnd = dataSize - 1;
                    strHeaders = "HTTP/1.1 " + strCode + "\n"
                            + "Access-Control-Allow-Origin: * \n"
                                + "Access-Control-Allow-Headers: accept,origin," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA + "," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY + "," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY + " \n"
                                + "Content-type: " + mimeType + "\n"
                                + "Content-Length:" + (requestRangeEnd - requestRangeStart + 1).ToString() + "\n"
                                + "Accept-Ranges: bytes\n"
                                + "Content-Range: bytes " + requestRangeStart.ToString() + "-" + requestRangeEnd.ToString() + "/" + dataSize.ToString() + "\n\n";
                }
                else
                {
                    // Explicit "S-E" form. The requested end goes into the headers as given and is
                    // not limited to dataSize - 1.
                    strHeaders = "HTTP/1.1 " + strCode + "\n"
                            + "Access-Control-Allow-Origin: * \n"
                                + "Access-Control-Allow-Headers: accept,origin," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_DATA + "," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_SECURITY + "," + HTTPSecuritySystem.JALRATRA_SECURITY_HEADER_CHECK_KEY_RECHECK_SECURITY + " \n"
                                + "Content-type: " + mimeType + "\n"
                                + "Content-Length:" + (requestRangeEnd - requestRangeStart +1).ToString() + "\n"
                                + "Accept-Ranges: bytes\n"
                                + "Content-Range: bytes " + requestRangeStart.ToString() + "-" + requestRangeEnd.ToString() + "/" + dataSize.ToString() + "\n\n";
                }
                

            }
            // Headers are ASCII-encoded, so a non-ASCII character in mimeType would be replaced.
            byte[] response = Encoding.ASCII.GetBytes(strHeaders);

            try
            {
                Client.GetStream().Write(response, 0, response.Length);

                // 128 KB copy buffer. The body is sent in pieces of at most this size.
                byte[] byData = new byte[131072];
                long totalWritedDataSize = 0;
                
                // Moves the stream to the first requested byte. A seekable stream seeks directly.
                // Otherwise HelperStreamByte.moveStreamPositionData advances it, and the position
                // it returns is only logged.
                if (requestRangeStart >= 0)
                {
                    if (data.CanSeek)
                    {
                        data.Seek(requestRangeStart, SeekOrigin.Begin);
                    }
                    else
                    {
                        long pos = HelperStreamByte.moveStreamPositionData(ref data, requestRangeStart);
                        HelperGeneral.log("moving stream to the position : " + requestRangeStart.ToString() + " -->" + pos.ToString());
                    }
                }
                
                
                int bytesRead;
                do

                {

                    // When the range has an end, the read that would pass requestRangeEnd is
                    // shortened. Example with start 100 and end 199: nothing written yet and
                    // 0+100-1+131072 > 199, so lastSize = 199-100-0+1 = 100.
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

                            // Branch for an end bound without a start. Offsets are counted from 0
                            // here.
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
                    HelperGeneral.log("start reading piecesize : " + pieceSize.ToString() + " -- " + totalWritedDataSize.ToString());
                    // Read may return fewer bytes than pieceSize. The loop keeps going until the
                    // end offset is hit or Read returns 0.
                    bytesRead = data.Read(byData, 0, pieceSize);
                    totalWritedDataSize += bytesRead;

                    HelperGeneral.log("write piece data with size : " + bytesRead.ToString() + " -- " + totalWritedDataSize.ToString());
                    if (bytesRead > 0)
                    {
                        Client.GetStream().Write(byData, 0, bytesRead);
                        Client.GetStream().Flush();
                    }
                    if (requestRangeEnd >= 0)
                    {
                        if (requestRangeStart >= 0)
                        {
                            // Stops once the offset of the last written byte equals
                            // requestRangeEnd. Example: start 100 with 100 bytes written gives
                            // 100+100-1 = 199.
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


                response = null;
                HelperGeneral.log("write final data with header response : "+ strHeaders);
            }
            catch (Exception z)
            {
                // Write failures, such as the client closing the socket, are only logged. The
                // socket is not closed here.
                HelperGeneral.log("write final data Error for URI : " + opsURI + " -- " + z.Message + " ::: " + z.StackTrace);
            }finally
            {
                if (data != null)
                {
                    data.Close();
                    data.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends a small HTML page for Code and then closes the client. A failed write is ignored
        /// because the client may already be gone. Content-Length uses the string length, which
        /// equals the byte count for ASCII text.
        /// </summary>
        private void SendError(TcpClient Client, int Code)
        {
            string CodeStr = Code.ToString() + " " + ((HttpStatusCode)Code).ToString();
            string Html = "<html><body><h1>My bro, " + CodeStr + "</h1></body></html>";
            string Str = "HTTP/1.1 " + CodeStr + "\n"
                        + "Content-type: text/html\n"
                        + "Content-Length:" + Html.Length.ToString() + "\n\n"
                        + Html;
            byte[] Buffer = Encoding.ASCII.GetBytes(Str);
            try
            {
                Client.GetStream().Write(Buffer, 0, Buffer.Length);
            }
            catch (Exception)
            {
            }
            Client.Close();
        }

        public HTTPClient(TcpClient Client, ref Activity mainActivity)
        {
            this.clientData = Client;
            this.mainActivity = mainActivity;
        }


        /// <summary>
        /// Makes exactly one Read of up to 65536 bytes. Only what that read returns is given to the
        /// parser. If zero bytes arrive, nothing is parsed and no reply is sent. A read or parse
        /// exception is answered with 500.
        /// </summary>
        public void performRequest()
        {
            byte[] byteBuffer = new byte[65536];

            int recv;
            HttpParser parser;

            parser = new HttpParser(this);

            
            try
            {
                if ((recv = clientData.GetStream().Read(byteBuffer, 0, byteBuffer.Length)) > 0)
                {
                    // The delegate methods below are called as the parser consumes this segment.
                    // The reply is written from OnMessageEnd.
                    parser.Execute(new ArraySegment<byte>(byteBuffer, 0, recv));
                    
                }
            }
            catch (Exception)
            {
                SendError(clientData, HelperZone.HelperHTTP.HTTP_CODE_INTERNAL_SERVER_ERROR);
                return;
            }
            
            HelperGeneral.log("debug:before execute parser");
        }


        /// <summary>
        /// Set when OnHeaderName sees the Range header, so the next OnHeaderValue is treated as the
        /// range value. Cleared after that value whether or not it parsed.
        /// </summary>
        bool inRange = false;

        #region IParser Delegate functions

        public void OnMethod(HttpParser parser, string method)
        {
            return;
        }

        public void OnRequestUri(HttpParser parser, string requestUri)
        {
            HelperGeneral.log("parser request URI : " + requestUri);
            this.opsURI = requestUri;
        }

        public void OnPath(HttpParser parser, string path)
        {
            return;
        }

        public void OnFragment(HttpParser parser, string fragment)
        {
            return;
        }

        public void OnQueryString(HttpParser parser, string queryString)
        {
            return;
        }

        public void OnMessageBegin(HttpParser parser)
        {
            return;
        }

        
        public void OnHeaderName(HttpParser parser, string name)
        {
            // Both sides are lowercased, so the header name matches case-insensitively.
            if (name.ToLower() == HelperZone.HelperHTTP.HTTP_HEADER_RANGE_REQUEST.ToLower())
            {
                HelperGeneral.log("parser headers name RANGE found : " + name);
                inRange = true;
            }
        }

        public void OnHeaderValue(HttpParser parser, string value)
        {
            if (inRange)
            {
                // A value not starting with the range unit leaves both fields at -1, which gives a
                // full response.
                if (value.ToLower().StartsWith(HelperZone.HelperHTTP.HTTP_HEADER_RANGE_UNIT.ToLower()))
                {
                    string valueRange = value.Substring(HelperZone.HelperHTTP.HTTP_HEADER_RANGE_UNIT.Length);
                    string strValue = "";
                    long startByte = 0;
                    long lastByte = 0;
                    if (valueRange.IndexOf("-") >= 0)
                    {
                        // Three forms are handled: "-N" (suffix), "S-" (open-ended) and "S-E"
                        // (explicit). Replace removes every dash, so "-500" becomes 500. A
                        // non-numeric part makes Convert.ToInt64 throw, which leaves
                        // parser.Execute and leads performRequest to answer 500.
                        if (valueRange.StartsWith("-"))
                        {
                            //only last byte defined
                            strValue = valueRange.Replace("-", "");
                            lastByte = Convert.ToInt64(strValue);
                            requestRangeEnd = lastByte;
                        }
                        else if (valueRange.EndsWith("-"))
                        {
                            //only first byte defined  100-
                            strValue = valueRange.Replace("-", "");
                            startByte = Convert.ToInt64(strValue);
                            requestRangeStart = startByte;
                        }
                        else
                        {
                            // Splits at the first dash. For "100-199" the dash is at index 3,
                            // giving start 100 and end 199.
                            int posSepar = valueRange.IndexOf("-");
                            strValue = valueRange.Substring(0, posSepar);
                            string strValue2 = valueRange.Substring(posSepar + 1);

                            startByte = Convert.ToInt64(strValue);
                            lastByte = Convert.ToInt64(strValue2);
                            requestRangeStart = startByte;
                            requestRangeEnd = lastByte;
                            
                        }

                    }


                }
                HelperGeneral.log("parser headers value range : " + requestRangeStart.ToString() + " - " + requestRangeEnd.ToString());
                inRange = false;
            }
            return;
        }

        public void OnHeadersEnd(HttpParser parser)
        {
            HelperGeneral.log("parser headers end");
            return;
        }

        public void OnBody(HttpParser parser, ArraySegment<byte> data)
        {
            HelperGeneral.log("parser body bro : " + data.ToString());
            return;
        }

        /// <summary>
        /// Starts the reply once the whole request is parsed. The locals exist only to satisfy the
        /// out parameters, because onHTTPRequest already writes to the socket.
        /// </summary>
        public void OnMessageEnd(HttpParser parser)
        {
            HelperGeneral.log("parser end bro");
            int statusCode = HelperZone.HelperHTTP.HTTP_CODE_OK;
            Stream data = null;
            string mimeType = "";
            long dataSize = 0;
            // opsURI is the raw request URI as the parser reported it. It stays empty if
            // OnRequestUri never ran.
            onHTTPRequest(opsURI, out statusCode, out mimeType, out data, out dataSize);
                    
        }
    }
    #endregion

}
