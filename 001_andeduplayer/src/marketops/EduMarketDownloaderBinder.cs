/*
 * Binder returned to clients that bind to EduMarketDownloader. It keeps the service instance
 * passed at construction, and GetDownloaderService returns that same object so the client can call
 * the service directly.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Java.Security;
using Java.Math;
using Java.IO;

using System.Runtime.CompilerServices;

namespace and_eduplayer.marketops
{
    public class EduMarketDownloaderBinder : Binder
    {
        readonly EduMarketDownloader service;

        public EduMarketDownloaderBinder(EduMarketDownloader service)
        {
            this.service = service;
        }

        public EduMarketDownloader GetDownloaderService()
        {
            return service;
        }
    }
}
