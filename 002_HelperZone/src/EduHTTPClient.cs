/*
 * Wraps one HttpClient bound to a single fixed URL, with headers added to the client's defaults so
 * they apply to every later request. getAsync and postAsync store the last response in a shared
 * field. The size, read and header methods read that field, so they only give results after a
 * request has completed. The synchronous region blocks on the async methods and turns any failure
 * into a fallback value instead of throwing. Dispose releases both the client and the stored
 * response.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace HelperZone
{
    public class EduHTTPClient:IDisposable
    {
        /// <summary>
        /// Fixed URL used by every get and post; sendAsync ignores it and uses the request's own
        /// URI.
        /// </summary>
        Uri target;
        HttpClient socket;
        /// <summary>
        /// Last response from getAsync or postAsync, replaced on each call and read by the size,
        /// read and header methods; sendAsync never stores into it.
        /// </summary>
        HttpResponseMessage response;
        public EduHTTPClient(string baseURL, int timeoutms)
        {
            this.target = new Uri(baseURL);
            this.socket = new HttpClient();
            // timeoutms is in milliseconds, so 5000 gives each request a five-second limit.
            this.socket.Timeout = new TimeSpan(0, 0, 0, 0, timeoutms);
            socket.DefaultRequestHeaders.UserAgent.ParseAdd(HelperHTTP.FENDAZA_SERVER_USER_AGENT);
        }

        public void addAcceptHeader(string headerValue)
        {
            this.socket.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(headerValue));
        }

        public void addHeaderKey(string headerKey, string headerValue)
        {
            this.socket.DefaultRequestHeaders.Add(headerKey, headerValue);
        }

        /// <summary>
        /// Replaces any earlier Range header with a single range, e.g. unit "bytes", from 0, to
        /// null gives "bytes=0-"; RangeItemHeaderValue rejects from and to both null.
        /// </summary>
        public void addRangeHeader(string acceptUnit, long? from, long? to = null)
        {
            this.socket.DefaultRequestHeaders.Range = new RangeHeaderValue();
            this.socket.DefaultRequestHeaders.Range.Unit = acceptUnit;
            this.socket.DefaultRequestHeaders.Range.Ranges.Add(new RangeItemHeaderValue(from, to));
        }

        public async Task<HttpResponseMessage> sendAsync(HttpRequestMessage request)
        {
            return await this.socket.SendAsync(request);
        }

        /// <summary>
        /// default(HttpCompletionOption) is ResponseContentRead, so by default the whole body is
        /// buffered before the status is returned.
        /// </summary>
        public async Task<HttpStatusCode> getAsync(HttpCompletionOption completionOption = new HttpCompletionOption())
        {
            HelperGeneral.log("fetch socket : " + this.target.AbsoluteUri);
            this.response = await this.socket.GetAsync(this.target, completionOption);
            return this.response.StatusCode;
        }

        public async Task<HttpStatusCode> postAsync(HttpContent postData)
        {
            this.response = await this.socket.PostAsync(this.target, postData);
            return this.response.StatusCode;
        }

        /// <summary>
        /// Returns null when the server sent no Content-Length header.
        /// </summary>
        public long? getResponseSize()
        {
            if (this.response == null)
            {
                throw new Exception("HTTP Response not ready");
            }
            return this.response.Content.Headers.ContentLength;
            
        }

        public async Task<string> ReadAsStringAsync()
        {
            if (this.response == null)
            {
                throw new Exception("HTTP Response not ready");
            }
            return await this.response.Content.ReadAsStringAsync();
        }


        public async Task<byte[]> ReadAsByteArrayAsync()
        {
            if (this.response == null)
            {
                throw new Exception("HTTP Response not ready");
            }
            return await this.response.Content.ReadAsByteArrayAsync();
        }

        public async Task<Stream> ReadAsStreamAsync()
        {
            if (this.response == null)
            {
                throw new Exception("HTTP Response not ready");
            }
            return await this.response.Content.ReadAsStreamAsync();
        }

        

        /// <summary>
        /// Both fields are checked for null, since response stays null until the first get or post.
        /// </summary>
        public void Dispose()
        {
            if (this.socket != null)
            {
                this.socket.Dispose();
            }
            if (this.response != null)
            {
                this.response.Dispose();
            }
        }

        /// <summary>
        /// Returns three slots when the day flag is on and two otherwise, all null if no response
        /// exists yet. GetValues throws when a header is absent. A missing account or version
        /// header therefore resets the whole array to nulls. A missing day header only sets slot 2
        /// to an empty string.
        /// </summary>
        public String[] getEduHeader()
        {
            String[] headerStrings;
            if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM)
            {
                headerStrings = new String[3];
            }
            else
            {
                headerStrings = new String[2];
            }
            
            if (this.response != null)
            {
                try
                {
                    headerStrings[0] = this.response.Headers.GetValues(HelperWebEduPattern.HTTP_HEADER_EDU_ACCOUT_NAME).FirstOrDefault();
                    headerStrings[1] = this.response.Headers.GetValues(HelperWebEduPattern.HTTP_HEADER_EDU_VERSION_CONTROL).FirstOrDefault();
                    if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM)
                    {
                        String date = "";
                        try
                        {
                            date = this.response.Headers.GetValues(HelperWebEduPattern.HTTP_HEADER_EDU_RENTAL_LIMIT_DAY).FirstOrDefault().Trim();
                        }
                        catch (Exception)
                        {
                            date = "";
                        }
                        headerStrings[2] = date;
                    }
                }
                catch (Exception)
                {
                    if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM)
                    {
                        headerStrings = new String[3];
                    }
                    else
                    {
                        headerStrings = new String[2];
                    }
                }
            }
            return headerStrings;
        }

        /// <summary>
        /// Gives an empty string when no response exists or the header is absent, because GetValues
        /// throws on a missing key.
        /// </summary>
        public String getSpecificHeaderFieldValue(String headerKey)
        {
            String headerValue = "";

            if (this.response != null)
            {
                try
                {
                    headerValue = this.response.Headers.GetValues(headerKey).FirstOrDefault();
                }
                catch (Exception)
                {
                    headerValue = "";
                }
            }
            return headerValue;
        }



        #region Sync Functionality
        /// <summary>
        /// Blocks the caller until the request ends; any failure, including a timeout or
        /// cancellation, returns null instead of throwing.
        /// </summary>
        public HttpResponseMessage send(HttpRequestMessage request)
        {
            HttpResponseMessage result = null;
            Task<HttpResponseMessage> taskSend = this.sendAsync(request);
            try
            {
                taskSend.Wait();
                result = taskSend.Result;
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Any failure, such as a timeout or network error, is reported as NotFound, so it cannot
        /// be told apart from a real 404 response.
        /// </summary>
        public HttpStatusCode get(HttpCompletionOption completionOption = new HttpCompletionOption())
        {
            HttpStatusCode status = HttpStatusCode.NotFound;
            Task<HttpStatusCode> taskGet = this.getAsync(completionOption);
            try
            {
                taskGet.Wait();
                status = taskGet.Result;
            }
            catch (Exception)
            {
                status = HttpStatusCode.NotFound;
            }
            return status;
        }

        /// <summary>
        /// Same blocking pattern as get: any failure is reported as NotFound.
        /// </summary>
        public HttpStatusCode post(HttpContent postData)
        {
            HttpStatusCode status = HttpStatusCode.NotFound;
            Task<HttpStatusCode> taskPost = this.postAsync(postData);
            try
            {
                taskPost.Wait();
                status = taskPost.Result;
            }
            catch (Exception)
            {
                status = HttpStatusCode.NotFound;
            }
            return status;
        }

        /// <summary>
        /// Returns an empty string on failure, including a call made before any request has stored
        /// a response.
        /// </summary>
        public string ReadAsString()
        {
            string content = "";
            Task<string> taskReadString = this.ReadAsStringAsync();
            try
            {
                taskReadString.Wait();
                content = taskReadString.Result;
            }
            catch (Exception)
            {
                content = "";
            }
            return content;
        }

        /// <summary>
        /// Returns null on failure, including a call made before any response exists.
        /// </summary>
        public byte[] ReadAsByteArray()
        {
            byte[] buffer = null;
            Task<byte[]> taskReadByte = this.ReadAsByteArrayAsync();
            try
            {
                taskReadByte.Wait();
                buffer = taskReadByte.Result;
            }
            catch (Exception)
            {
                buffer = null;
            }
            return buffer;
        }

        /// <summary>
        /// Returns null on failure; on success the caller owns the returned stream.
        /// </summary>
        public Stream ReadAsStream()
        {
            Stream stream = null;
            Task<Stream> taskReadStream = this.ReadAsStreamAsync();
            try
            {
                taskReadStream.Wait();
                stream = taskReadStream.Result;

            }
            catch (Exception)
            {
                stream = null;
            }
            return stream;
        }
        #endregion
    }
}
