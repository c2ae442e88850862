using System;
using System.Collections.Generic;
using Android.App;

namespace and_eduplayer.httpops
{
    /// <summary>
    /// The page's local library routes (pages/ajax/local/...) : home, recent, favorites,
    /// collections, account, delete a book. Answers JSON, or throws.
    /// </summary>
    public class HTTPDratalinRequest : IDisposable
    {
        private Activity mainActivity;
        private string requestURI;
        private Dictionary<string, string> postParam;

        public HTTPDratalinRequest(Activity activity, string uri, Dictionary<string, string> param)
        {
            mainActivity = activity;
            requestURI = uri;
            postParam = param;
        }

        public string performURIProcessing()
        {
            throw new NotImplementedException("Local library, collections, notes and book content through the local server and page commands");
        }

        public void Dispose()
        {
        }
    }
}
