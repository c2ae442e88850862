/*
 * Binder given to components that bind to the fetcher service. Through GetResourceFetcherService
 * it returns the service instance passed in at construction.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Debug = System.Diagnostics.Debug;

namespace and_eduplayer.marketops
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class EduMarketResourceFetcherBinder : Binder
    {
        EduMarketResourceFetcher service;
        public EduMarketResourceFetcherBinder(EduMarketResourceFetcher service)
        {
            this.service = service;
        }
        public EduMarketResourceFetcher GetResourceFetcherService()
        {
            return service;
        }
    }
}
