using System;
using System.Collections.Generic;
using System.Net;
using HelperZone;

namespace and_eduplayer.httpops
{
    /// <summary>
    /// Query parameters of the page addresses the local server gets.
    /// </summary>
    public static class EduUriExtensions
    {
        /* absolute base that a relative page address is resolved against */
        public static Uri BasicHelperURI = new Uri("http://localhost:" + HelperHTTP.HTTP_SERVER_PORT.ToString() + "/");

        /// <summary>
        /// Name -> URL-decoded value of every query parameter; a repeated name keeps its last value.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ParseQueryString(Uri uri)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string query = uri.Query;
            if (query.StartsWith("?"))
                query = query.Substring(1);

            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = pair.IndexOf('=');
                string name = pos < 0 ? pair : pair.Substring(0, pos);
                string value = pos < 0 ? "" : pair.Substring(pos + 1);
                result[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
            }
            return result;
        }
    }
}
