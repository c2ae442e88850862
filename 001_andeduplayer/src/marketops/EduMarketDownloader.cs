/*
 * Runs an Android service that downloads store content in the background, one job at a time, and
 * tells the app how each job is going. A single worker loop takes jobs from an async queue. For
 * each job it fetches a zipped manifest, validates it, downloads the files the manifest lists into
 * a staging folder, registers the package in the database and moves the folder into place. Callers
 * and the worker share per-content status, title and DB-id maps, all guarded by jobLock;
 * currentJob is the job being processed. Configuration, database data and notification texts are
 * saved to protected cache files when they are set and reloaded by start(), along with the saved
 * job list, so queued work survives a restart. Progress goes out as broadcasts while the main
 * activity is alive, and as notifications when it is not in front.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using System.Collections.Generic;
using Android.Net.Wifi;
using Android.Net;
using System.Net;
using System.Threading;
using HelperZone;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using Android.Content.Pm;
using Nito.AsyncEx;
using Android.App.Blob;
using and_eduplayer.managerdb;
using static Android.Icu.Text.ListFormatter;
using Javax.Security.Auth;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Xml.Linq;
using static Android.Database.Sqlite.SQLiteDatabase;
using Android.Service.Voice;
using Android.Util;
using Java.IO;
using System.Runtime;
using ICSharpCode.SharpZipLib.Zip;
using static Java.Interop.JniEnvironment;

namespace and_eduplayer.marketops
{
    [Service (Name = "co.dratalin.MarketDownloader", Label = "Dratalin Downloader ", IsolatedProcess = false, Exported = false)]
    [IntentFilter(new [] { "dratalin.co.contentdownloader"})]
    public sealed class EduMarketDownloader : Service, IDisposable
    {
        // communicator 
        public static string DOWNLOAD_SERVICE_SEND_DATA = "downloader_send_data";
        public static int COMMAND_DOWNLOAD_CHECK_IN_DOWNLOAD_QUEUE = 1;
        public static int COMMAND_DOWNLOAD_POST_NEW_JOB = 2;
        public static int COMMAND_DOWNLOAD_CANCEL_DOWNLOAD = 3;
        public static int COMMAND_DOWNLOAD_REMOVE_DOWNLOAD_FROM_LIST = 4;
        public static int COMMAND_DOWNLOAD_CANCEL_ALL_DOWNLOAD = 5;
        public static int COMMAND_DOWNLOAD_RETRY_DOWNLOAD = 6;
        public static int COMMAND_DOWNLOAD_RETRY_ALL_DOWNLOAD = 7;
        // Broadcast payloads are built in this order: contentID, dbID, title, status, info, joined
        // with this separator. Readers split the payload with the array form below.
        public static string DOWNLOAD_MSG_BROADCAST_SEPARATOR = "^";
        public static string[] DOWNLOAD_MSG_BROADCAST_SEPARATOR_ARRAY = new string[] { DOWNLOAD_MSG_BROADCAST_SEPARATOR };
        public static string DOWNLOAD_MSG_BROADCAST_TYPE = "type";
        public static string DOWNLOAD_MSG_BROADCAST_DATA = "data";
        public static string DOWNLOAD_MSG_BROADCAST_TYPE_SEND_PROGRESS = "send_download_progress";
        // component
        private EduMarketNotifier    netJalratraNotifier = null;
        private EduMarketNetworkCallback netJalratraCallback = null;
        // Written only by processSingleDownload. It becomes true once any HTTP reply arrives and
        // false when a request throws before a reply. pushSingleJobFromServiceMode re-queues a
        // failed job only while it is true.
        private bool flagHasDratalinInet = false;
        private IBinder binder;
        // Created in the constructor and started at most once from start(). coreThreadStarted is
        // set inside PerformRun itself, not in start().
        private Thread _coreThread = null;
        private bool coreThreadStarted = false;
        // Queue the worker awaits. Entries can be stale: cancel and remove only change jobMap.
        // PerformRun therefore checks the status in jobMap at dequeue time and drops any entry
        // that is not IN_QUEUE.
        private AsyncProducerConsumerQueue<EduDownloadJob> jobData = null;
        // A second, separate job object for every queued content ID. getAllDownloadList and
        // saveCurrentJobCondition can list pending work from it without draining the queue. The
        // worker removes an entry when it dequeues that job, so the running job is not in here.
        private Dictionary<string, EduDownloadJob> jobDataDuplicate = null;
        // Status of every known content ID, using the DOWNLOAD_JOB_* values. A job moves from
        // IN_QUEUE to PROCESS. On success its entry is removed. A cancel leaves CANCELED and a
        // failure leaves FAILED, so that retry can find it.
        private Dictionary<string, int> jobMap = null;
        // Title and DB id are kept per content ID so jobs can be rebuilt for retry, automatic
        // re-queue and cancel broadcasts after the original job object is gone.
        private Dictionary<string, string> jobTitleMap = null;
        private Dictionary<string, string> jobDBIDMap = null;
        // Guards jobMap, jobTitleMap, jobDBIDMap and jobDataDuplicate. The worker, binder callers
        // and thread-pool callbacks touch them concurrently.
        private object jobLock = null;
        // Set by PerformRun when it starts a job and set back to null after each job. The string
        // overload of sendProgressInfo reads its title, dbID and canceled flag.
        private EduDownloadJob currentJob = null;
        public static int DOWNLOAD_BUTTON_ACTIVE_CANCEL = 1;
        public static int DOWNLOAD_BUTTON_ACTIVE_RETRY = 2;
        public static int DOWNLOAD_BUTTON_ACTIVE_COMPLETE = 3;
        public static int DOWNLOAD_JOB_IN_QUEUE = 1;
        public static int DOWNLOAD_JOB_PROCESS = 2;
        public static int DOWNLOAD_JOB_FAILED = 3;
        public static int DOWNLOAD_JOB_CANCELED = 4;
        public static int DOWNLOAD_JOB_COMPLETED = 5;
        // This value appears only in broadcasts and notifications. PerformRun stores a plain
        // FAILED in jobMap for these jobs, so retry treats them as ordinary failures.
        public static int DOWNLOAD_JOB_FAILED_APPS_NEED_UPDATE = 99;
        // Both are replaced for every file request in processSingleDownload. nsec is created only
        // when the server is not on the secure protocol.
        private HelperZone.EduHTTPClient socket = null;
        private  HelperAndroid.NonSecureProtocolSystem nsec = null;
        // Filled from the response headers of the latest file request and reset at the start of
        // each job. processDBOperation passes them to the database, so it depends on the file
        // stage having run first.
        private int current_job_rental_day = 0;
        private string current_job_author_name = "";
        private string current_job_version = "";
        private HelperZone.ConfigBase config = null;
        private and_eduplayer.managerdb.DBManager bossDB = null;
        // Holds the writer of the file currently being written, so OnUnbind can close it while the
        // worker is still inside a download.
        private FileOutputStream refWriter = null;
        // Alive gates every broadcast. Active decides whether notifications are shown and whether
        // a failed job may be re-queued automatically. Only the notify* methods set them, and
        // OnUnbind clears both.
        private bool mainActivityAlive = false;
        private bool mainActivityIsActive = false;
        public void Dispose()
        {
            // Because PerformRun is async void, the thread body returns at its first await that
            // does not complete at once. Join therefore waits only for that first stretch, not for
            // the endless loop.
            this._coreThread.Join();
        }
        public override IBinder OnBind(Intent intent)
        {
            // Creates both channels before anything can post. Notifications built in
            // sendProgressInfo name these channel ids, so the channels must exist first. Creating
            // a channel that already exists with the same id does not add a second one.
            NotificationManager notificationManager = NotificationManager.FromContext(this);
            NotificationChannel notificationChannelDownload = new NotificationChannel(HelperGeneral.NOTIFICATION_DOWNLOAD_CHANNEL_ID, HelperGeneral.NOTIFICATION_DOWNLOAD_CHANNEL_NAME, NotificationImportance.Default);
            NotificationChannel notificationChannelUpdate = new NotificationChannel(HelperGeneral.NOTIFICATION_UPDATE_CHANNEL_ID, HelperGeneral.NOTIFICATION_UPDATE_CHANNEL_NAME, NotificationImportance.High);
            notificationManager.CreateNotificationChannel(notificationChannelDownload);
            notificationManager.CreateNotificationChannel(notificationChannelUpdate);
            if (HelperAndroid.androidVersion >= 28)
            {
                // From API 28 the network callback replaces the connectivity receiver. It is
                // enabled on bind and disabled on unbind, unlike the receiver, which start()
                // registers.
                netJalratraCallback = new EduMarketNetworkCallback();
                netJalratraCallback.DratalinConnectionStatusChanged += notifyInetDratalinIsAlive;
                netJalratraCallback.enable(this);
            }
            // The binder wraps this instance, so bound clients call the public job methods
            // directly on the service object.
            binder = new EduMarketDownloaderBinder(this);
            return binder;
        }
        public override bool OnUnbind(Intent intent)
        {
            HelperAndroid.logAndroid("downloader service thread unbind");
            // Clearing both flags first stops broadcasts from here on. It also lets any status
            // change during teardown fall back to notifications.
            mainActivityAlive = false;
            mainActivityIsActive = false;
            if (HelperAndroid.androidVersion >= 28 && netJalratraCallback != null)
            {
                netJalratraCallback.disable(this);
                netJalratraCallback = null;
            }
            string affectedJob = "";
            if (currentJob != null)
            {
                affectedJob = currentJob.contentID;
                // cancelDownload only marks the job CANCELED and raises its canceled flag. The
                // worker stops at its next check between read chunks. Closing refWriter also makes
                // a pending write fail.
                cancelDownload(currentJob.contentID);
                if (refWriter != null)
                {
                    refWriter.Close();
                }
            }
            // Runs after the cancel so the running job's status is CANCELED. Its id is passed in,
            // so the save turns it back into IN_QUEUE and it resumes next time. With no running
            // job the id is empty, and every canceled job is dropped from the save.
            saveCurrentJobCondition(affectedJob);
            HelperAndroid.logAndroid("downloader service thread destroyed");
            // a service bound but never started has no worker to wait for
            if (this._coreThread != null && this.coreThreadStarted)
            {
                // Guarded so a service that was bound but never started does not join a thread
                // that was never run.
                this._coreThread.Join();
            }
            if (HelperAndroid.androidVersion < 28 && netJalratraNotifier != null)
            {
                UnregisterReceiver(netJalratraNotifier);
            }
            return base.OnUnbind(intent);
        }

        private string downloadCompleteSuccessTitle = "";
        private string downloadCompleteSuccessInfo = "";
        private string downloadCompleteSuccessDescription = "";
        private string downloadCompleteErrorTitle = "";
        private string downloadCompleteErrorInfo = "";
        private string downloadCompleteErrorDescription = "";
        private string downloadCompleteErrorDescriptionNeedUpdate = "";

        // The seven texts fill the completion and error notifications. They are also written to a
        // cache file so a restarted service, which has not had this call, can load them back in
        // loadCacheNotificationLang.
        public void setNotificationLanguage
            (
                string downloadCompleteSuccessTitle,
                string downloadCompleteSuccessInfo,
                string downloadCompleteSuccessDescription,
                string downloadCompleteErrorTitle,
                string downloadCompleteErrorInfo,
                string downloadCompleteErrorDescription,
                string downloadCompleteErrorDescriptionNeedUpdate
            )
        {
            this.downloadCompleteSuccessTitle = downloadCompleteSuccessTitle;
            this.downloadCompleteSuccessInfo = downloadCompleteSuccessInfo;
            this.downloadCompleteSuccessDescription = downloadCompleteSuccessDescription;
            this.downloadCompleteErrorTitle = downloadCompleteErrorTitle;
            this.downloadCompleteErrorInfo = downloadCompleteErrorInfo;
            this.downloadCompleteErrorDescription = downloadCompleteErrorDescription;
            this.downloadCompleteErrorDescriptionNeedUpdate = downloadCompleteErrorDescriptionNeedUpdate;
            //setup store lang
            string config_lang_data = downloadCompleteSuccessTitle + HelperGeneral.SERVICE_LANGUAGE_DATA_DELIMITER_ITEM + downloadCompleteSuccessInfo + HelperGeneral.SERVICE_LANGUAGE_DATA_DELIMITER_ITEM + downloadCompleteSuccessDescription + HelperGeneral.SERVICE_LANGUAGE_DATA_DELIMITER_ITEM + downloadCompleteErrorTitle + HelperGeneral.SERVICE_LANGUAGE_DATA_DELIMITER_ITEM + downloadCompleteErrorInfo + HelperGeneral.SERVICE_LANGUAGE_DATA_DELIMITER_ITEM + downloadCompleteErrorDescription + HelperGeneral.SERVICE_LANGUAGE_DATA_DELIMITER_ITEM + downloadCompleteErrorDescriptionNeedUpdate;
            MemoryStream mStreamConfigBaseLang = new MemoryStream(Encoding.UTF8.GetBytes(config_lang_data));
            // The write path calls cryptSystemData with true and the read path with false, both
            // keyed by the same derived value. Any change to the key or the mode must be made on
            // both sides.
            MemoryStream mStreamConfigBaseEncodePack = HelperAndroid.HelperCrypto.cryptSystemData(true, mStreamConfigBaseLang, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
            byte[] buffConfigBase = new byte[mStreamConfigBaseEncodePack.Length];
            int readConfBase = mStreamConfigBaseEncodePack.Read(buffConfigBase, 0, buffConfigBase.Length);
            string hashFilenameCacheConfigBase = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_LANG);
            // Private mode replaces any earlier file of this name in the app's files area. The
            // loaders test for it under SpecialFolder.Personal and read it back with
            // OpenFileInput.
            Stream mstreamConfigBase = this.OpenFileOutput(hashFilenameCacheConfigBase, FileCreationMode.Private);
            mstreamConfigBase.Write(buffConfigBase, 0, readConfBase);
            mstreamConfigBase.Flush();
            mstreamConfigBase.Close();
            mStreamConfigBaseEncodePack.Close();
            mStreamConfigBaseLang.Close();

        }
        // Caches the config and market text in two separate files, then builds the ConfigBase
        // every later download uses. Call it before setBossDBInterop, because the DB manager is
        // built with the current config.
        public void setConfigDataInterop(string config_data , string market_data)
        {
            MemoryStream mStreamConfigBase = new MemoryStream(Encoding.UTF8.GetBytes(config_data));
            MemoryStream mStreamConfigBaseEncode = HelperAndroid.HelperCrypto.cryptSystemData(true, mStreamConfigBase, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
            byte[] buffConfigBase = new byte[mStreamConfigBaseEncode.Length];
            int readConfBase = mStreamConfigBaseEncode.Read(buffConfigBase, 0, buffConfigBase.Length);
            var hashFilenameCacheConfigBase = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_CONFIG);
            Stream mstreamConfigBase = this.OpenFileOutput(hashFilenameCacheConfigBase, FileCreationMode.Private);
            mstreamConfigBase.Write(buffConfigBase, 0, readConfBase);
            mstreamConfigBase.Flush();
            mstreamConfigBase.Close();
            mStreamConfigBaseEncode.Close();
            mStreamConfigBase.Close();
            // market data
            mStreamConfigBase = new MemoryStream(Encoding.UTF8.GetBytes(market_data));
            mStreamConfigBaseEncode = HelperAndroid.HelperCrypto.cryptSystemData(true, mStreamConfigBase, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
            buffConfigBase = new byte[mStreamConfigBaseEncode.Length];
            readConfBase = mStreamConfigBaseEncode.Read(buffConfigBase, 0, buffConfigBase.Length);
            hashFilenameCacheConfigBase = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_CONFIG_MARKET);
            mstreamConfigBase = this.OpenFileOutput(hashFilenameCacheConfigBase, FileCreationMode.Private);
            mstreamConfigBase.Write(buffConfigBase, 0, readConfBase);
            mstreamConfigBase.Flush();
            mstreamConfigBase.Close();
            mStreamConfigBaseEncode.Close();
            mStreamConfigBase.Close();
            HelperGeneral.log("downloader config data coming");
            if (config != null)
            {
                config = null;
            }
            // Built only after both cache files are written. If either write throws, the previous
            // config stays in use.
            config = new ConfigBase(config_data, market_data);
            HelperGeneral.log("downloader config data created");
        }
        public void setBossDBInterop(string db_data)
        {
            MemoryStream mStreamDb = new MemoryStream(Encoding.UTF8.GetBytes(db_data));
            MemoryStream mStreamDbEncode = HelperAndroid.HelperCrypto.cryptSystemData(true, mStreamDb, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
            byte[] buffDb = new byte[mStreamDbEncode.Length];
            int readDb = mStreamDbEncode.Read(buffDb, 0, buffDb.Length);
            var hashFilenameCacheDb = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_DB);
            Stream mstreamDb = this.OpenFileOutput(hashFilenameCacheDb, FileCreationMode.Private);
            mstreamDb.Write(buffDb, 0, readDb);
            mstreamDb.Flush();
            mstreamDb.Close();
            mStreamDbEncode.Close();
            mStreamDb.Close();
            HelperGeneral.log("downloader db data coming");
            if (bossDB != null)
            {
                bossDB = null;
            }
            // Takes whatever config is set at this moment. If setConfigDataInterop has not run and
            // no cache was loaded, that config is still null.
            bossDB = new DBManager(this, config, db_data);
            HelperGeneral.log("downloader db data created");
        }
        // Rebuilds config from the two cache files, but only when both exist. A missing file
        // leaves config as it is.
        private void loadCacheConfig()
        {
            var folderpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var hashFilenameCacheConfigBase = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_CONFIG);
            var hashFilenameCacheConfigBaseMarket = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_CONFIG_MARKET);
            Java.IO.File loadFileConfigBase = new Java.IO.File(folderpath, hashFilenameCacheConfigBase);
            Java.IO.File loadFileConfigBaseMarket = new Java.IO.File(folderpath, hashFilenameCacheConfigBaseMarket);
            if (loadFileConfigBase.Exists() && loadFileConfigBaseMarket.Exists())
            {
                try
                {
                    Stream inStreamEduBase = this.OpenFileInput(hashFilenameCacheConfigBase);
                    MemoryStream streamConfDataDecoded = HelperAndroid.HelperCrypto.cryptSystemData(false, inStreamEduBase, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    byte[] buffConfigBase = new byte[streamConfDataDecoded.Length];
                    streamConfDataDecoded.Read(buffConfigBase, 0, buffConfigBase.Length);
                    streamConfDataDecoded.Close();
                    string buffDataCacheConfigBase = Encoding.UTF8.GetString(buffConfigBase);
                    // market data
                    inStreamEduBase = this.OpenFileInput(hashFilenameCacheConfigBaseMarket);
                    streamConfDataDecoded = HelperAndroid.HelperCrypto.cryptSystemData(false, inStreamEduBase, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    buffConfigBase = new byte[streamConfDataDecoded.Length];
                    streamConfDataDecoded.Read(buffConfigBase, 0, buffConfigBase.Length);
                    streamConfDataDecoded.Close();
                    string buffDataCacheConfigBaseMarket = Encoding.UTF8.GetString(buffConfigBase);
                    HelperGeneral.log("downloader config data coming");
                    // init
                    ConfigBase tmpConfig = new ConfigBase(buffDataCacheConfigBase, buffDataCacheConfigBaseMarket);
                    // now update
                    if (config != null)
                    {
                        config = null;
                    }
                    config = tmpConfig;
                    HelperGeneral.log("downloader config data created");
                }
                catch (System.Exception)
                {
                }
            }
        }
        // Restores the DB manager from its cache. It uses the config currently loaded, which is
        // why start() calls loadCacheConfig before this.
        private void loadCacheDBConfig()
        {
            var folderpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var hashFilenameCacheDB = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_DB);
            Java.IO.File loadFileDB = new Java.IO.File(folderpath, hashFilenameCacheDB);
            if (loadFileDB.Exists())
            {
                try
                {
                    Stream inStreamDb = this.OpenFileInput(hashFilenameCacheDB);
                    MemoryStream streamDataEncode = HelperAndroid.HelperCrypto.cryptSystemData(false, inStreamDb, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    byte[] buff = new byte[streamDataEncode.Length];
                    streamDataEncode.Read(buff, 0, buff.Length);
                    streamDataEncode.Close();
                    string buffDataCacheDb = Encoding.UTF8.GetString(buff);
                    HelperGeneral.log("downloader db data coming");
                    // init
                    DBManager tmpdbmanager = new DBManager(this, config, buffDataCacheDb);
                    // now update
                    if (bossDB != null)
                    {
                        bossDB = null;
                    }
                    bossDB = tmpdbmanager;
                    HelperGeneral.log("downloader db data created");
                }
                catch (Exception)
                {
                }
            }
        }
        // Restores the notification texts from the cache. When the file is missing, unreadable or
        // splits into any count other than seven, the texts keep their current values, which are
        // empty strings on a fresh start.
        private void loadCacheNotificationLang()
        {
            var folderpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var hashFilenameCacheConfigBase = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_LANG);
            Java.IO.File loadFileConfigBase = new Java.IO.File(folderpath, hashFilenameCacheConfigBase);
            if (loadFileConfigBase.Exists())
            {
                try
                {
                    Stream inStreamEduBase = this.OpenFileInput(hashFilenameCacheConfigBase);
                    MemoryStream streamConfDataDecoded = HelperAndroid.HelperCrypto.cryptSystemData(false, inStreamEduBase, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    byte[] buffConfigBase = new byte[streamConfDataDecoded.Length];
                    streamConfDataDecoded.Read(buffConfigBase, 0, buffConfigBase.Length);
                    streamConfDataDecoded.Close();
                    string buffDataCacheConfigBase = Encoding.UTF8.GetString(buffConfigBase);
                    HelperAndroid.logAndroid("cache lang system load : " + buffDataCacheConfigBase);
                    string[] data = buffDataCacheConfigBase.Split(HelperGeneral.SERVICE_LANGUAGE_DATA_DELIMITER, StringSplitOptions.RemoveEmptyEntries);
                    if (data.Length == 7)
                    {
                        downloadCompleteSuccessTitle = data[0];
                        downloadCompleteSuccessInfo = data[1];
                        downloadCompleteSuccessDescription = data[2];
                        downloadCompleteErrorTitle = data[3];
                        downloadCompleteErrorInfo = data[4];
                        downloadCompleteErrorDescription = data[5];
                        downloadCompleteErrorDescriptionNeedUpdate = data[6];
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        // Writes the job list to disk so start() can restore it. PROCESS jobs are saved as
        // IN_QUEUE. IN_QUEUE, FAILED and need-update jobs keep their status. COMPLETED jobs are
        // dropped. A CANCELED job is kept as IN_QUEUE only when its id is the one passed in. For
        // example, A:CANCELED (passed in), B:IN_QUEUE and C:CANCELED save as A:1 and B:1.
        private void saveCurrentJobCondition(string currentDownloadJob = "")
        {
            HelperAndroid.logAndroid("downloader service thread save last session data A");
            lock (jobLock)
            {
                // save current job
                List<string> keptJobIds = new List<string>();
                JObject savedJobMap = new JObject();
                // keptJobIds limits which job objects, titles and DB ids go into the file, so the
                // four saved sections all cover the same set of ids.
                foreach (string jobid in jobMap.Keys)
                {
                    bool doSaveStatus = false;
                    int jobStatus = jobMap[jobid];
                    if (jobStatus == DOWNLOAD_JOB_PROCESS)
                    {
                        jobStatus = DOWNLOAD_JOB_IN_QUEUE;
                        doSaveStatus = true;
                    }
                    else if (jobStatus == DOWNLOAD_JOB_IN_QUEUE || jobStatus == DOWNLOAD_JOB_FAILED || jobStatus == DOWNLOAD_JOB_FAILED_APPS_NEED_UPDATE)
                    {
                        doSaveStatus = true;
                    }
                    else if (jobStatus == DOWNLOAD_JOB_CANCELED)
                    {
                        if (jobid == currentDownloadJob)
                        {
                            jobStatus = DOWNLOAD_JOB_IN_QUEUE;
                            doSaveStatus = true;
                        }
                    }
                    if (doSaveStatus)
                    {
                        savedJobMap[jobid] = jobStatus;
                        keptJobIds.Add(jobid);
                    }
                }
                
                HelperAndroid.logAndroid("downloader service thread save last session data C");
                // job data
                JArray savedJobData = new JArray();
                // A failed job no longer has a duplicate, because it was removed at dequeue, so
                // only its status, title and DB id are saved. On reload it stays FAILED and is
                // rebuilt from the maps when it is retried.
                foreach (string k in jobDataDuplicate.Keys) {
                    HelperAndroid.logAndroid("downloader service thread save last session data A-X");
                    EduDownloadJob j = jobDataDuplicate[k];
                    if (keptJobIds.IndexOf(j.contentID) >= 0) {
                        savedJobData.Add(JToken.Parse(j.getSerializedData()));
                    }
                }
                // The running job was removed from the duplicates when it was dequeued, so it is
                // added on its own. This happens only when its id was passed in, and it then saves
                // with the progress and state it had at that moment.
                if (currentDownloadJob != "" && currentJob != null && 
                    keptJobIds.IndexOf(currentJob.contentID) >= 0)
                {
                    savedJobData.Add(JToken.Parse(currentJob.getSerializedData()));
                }
                HelperAndroid.logAndroid("downloader service thread save last session data B");
                // map
                JObject savedJobTitleMap = new JObject();
                foreach (string k in jobTitleMap.Keys)
                {
                    if (keptJobIds.IndexOf(k) >= 0)
                    {
                        savedJobTitleMap[k] = jobTitleMap[k];
                    }
                }
                HelperAndroid.logAndroid("downloader service thread save last session data D");
                JObject savedJobDBIDMap = new JObject();
                foreach (string k in jobDBIDMap.Keys)
                {
                    if (keptJobIds.IndexOf(k) >= 0)
                    {
                        savedJobDBIDMap[k] = jobDBIDMap[k];
                    }
                }
                HelperAndroid.logAndroid("downloader service thread save last session data E");
                // save container
                JObject savedDataContainer = new JObject();
                savedDataContainer["jobData"] = savedJobData;
                savedDataContainer["jobMap"] = savedJobMap;
                savedDataContainer["jobTitleMap"] = savedJobTitleMap;
                savedDataContainer["jobDBIDMap"] = savedJobDBIDMap;
                HelperAndroid.logAndroid("data android for saving : " +savedDataContainer.ToString());
                MemoryStream streamDataDownloadJob = new MemoryStream(Encoding.UTF8.GetBytes(savedDataContainer.ToString()));
                MemoryStream streamDataDownloadJobEncode = HelperAndroid.HelperCrypto.cryptSystemData(true, streamDataDownloadJob, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                byte[] buffInfoEncode = new byte[streamDataDownloadJobEncode.Length];
                int readInfoEncodeSize = streamDataDownloadJobEncode.Read(buffInfoEncode, 0, buffInfoEncode.Length);
                var hashFilenameCacheDownloadJob = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_BASE);
                Stream mstreamDownloadJob = this.OpenFileOutput(hashFilenameCacheDownloadJob, FileCreationMode.Private);
                mstreamDownloadJob.Write(buffInfoEncode, 0, readInfoEncodeSize);
                mstreamDownloadJob.Flush();
                mstreamDownloadJob.Close();
                streamDataDownloadJobEncode.Close();
                streamDataDownloadJob.Close();
            }
        }
        // Restores the maps saved by saveCurrentJobCondition, then re-queues the saved job
        // objects. A missing file does nothing. Any read or parse error is swallowed, and the
        // service keeps whatever was restored before the error.
        private void loadLastJobCondition()
        {
            var folderpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var hashFilenameCacheDownloadJob = HelperAndroid.HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_SERVICE_FILENAME_BASE);
            Java.IO.File downloadJobDatFile = new Java.IO.File(folderpath, hashFilenameCacheDownloadJob);
            if (downloadJobDatFile.Exists())
            {
                try
                {
                    Stream instreamDownloadJob = this.OpenFileInput(hashFilenameCacheDownloadJob);
                    MemoryStream streamDownloadJobDecode = HelperAndroid.HelperCrypto.cryptSystemData(false, instreamDownloadJob, HelperAndroid.HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    byte[] buff = new byte[streamDownloadJobDecode.Length];
                    streamDownloadJobDecode.Read(buff, 0, buff.Length);
                    streamDownloadJobDecode.Close();

                    HelperAndroid.logAndroid("data android for loading : " + Encoding.UTF8.GetString(buff));
                    JObject downloadJobDatFileData = JObject.Parse(Encoding.UTF8.GetString(buff));
                    JArray dataJobData = downloadJobDatFileData["jobData"].Value<JArray>();
                    JObject dataJobMap = downloadJobDatFileData["jobMap"].Value<JObject>();
                    JObject dataJobTitleMap = downloadJobDatFileData["jobTitleMap"].Value<JObject>();
                    JObject dataJobDBIDMap = downloadJobDatFileData["jobDBIDMap"].Value<JObject>();
                    // Restored entries overwrite any existing entry with the same id, but ids
                    // already in memory that are not in the file are left alone.
                    lock (jobLock)
                    {
                        HelperAndroid.logAndroid("load job map counter " + dataJobMap.Children().Count().ToString());
                        foreach (KeyValuePair<string, JToken> entry in dataJobMap)
                        {
                            HelperAndroid.logAndroid("load job map :" + entry.Key + "=>" + entry.Value.Value<int>().ToString());
                            jobMap[entry.Key] = entry.Value.Value<int>();
                        }
                        HelperAndroid.logAndroid("load jobtitlemapData counter " + dataJobTitleMap.Count.ToString());
                        foreach (KeyValuePair<string, JToken> jobtitlemapData in dataJobTitleMap)
                        {
                            HelperAndroid.logAndroid("load jobtitlemapData :" + jobtitlemapData.Key + "=>" + jobtitlemapData.Value.Value<string>());
                            jobTitleMap[jobtitlemapData.Key] = jobtitlemapData.Value.Value<string>();
                        }
                        HelperAndroid.logAndroid("load jobdbmapData counter " + dataJobDBIDMap.Count.ToString());
                        foreach (KeyValuePair<string, JToken> jobdbmapData in dataJobDBIDMap)
                        {
                            HelperAndroid.logAndroid("load jobdbmapData :" + jobdbmapData.Key + "=>" + jobdbmapData.Value.Value<string>());
                            jobDBIDMap[jobdbmapData.Key] = jobdbmapData.Value.Value<string>();
                        }
                    }
                    HelperAndroid.logAndroid("load job from cache completed A");
                    // Re-queuing is done on the thread pool so start() is not held up while each
                    // saved job is deserialized and enqueued.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
                    {
                        loadJobDataCache(dataJobData);
                    }));
                    HelperAndroid.logAndroid("load job from cache completed B");
                }
                catch (System.Exception)
                {
                }
            }
        }
        // Each saved entry is deserialized twice, so the queued job and the listed duplicate are
        // separate objects and do not share progress or cancel state. The worker processes them
        // because their restored status is IN_QUEUE.
        private void loadJobDataCache(JArray dataJobData)
        {
            for (int i = 0; i < dataJobData.Count; i++)
            {
                EduDownloadJob savedJob = new EduDownloadJob(dataJobData[i].ToString());
                EduDownloadJob savedJobDuplicate = new EduDownloadJob(dataJobData[i].ToString());
                HelperAndroid.logAndroid("load job :" + dataJobData[i].ToString());
                lock (jobLock)
                {
                    jobDataDuplicate[savedJob.contentID] = savedJobDuplicate;
                }
                jobData.Enqueue(savedJob);
                // This broadcast reaches the app only when the activity has already announced
                // itself as alive, which is unlikely this early after a restart.
                sendProgressInfo(savedJob, DOWNLOAD_JOB_IN_QUEUE, savedJob.progress.ToString());
            }
            HelperAndroid.logAndroid("load job from cache FINAL");
        }
        // Every duplicate is listed with status IN_QUEUE, whatever its status in jobMap. The
        // running job is listed with PROCESS. Entries come back empty, and are skipped, when the
        // activity is not marked alive or the id has left jobMap.
        public List<string> getAllDownloadList()
        {
            List<string> retData = new List<string>();
            lock (jobLock)
            {
                foreach (EduDownloadJob job in jobDataDuplicate.Values)
                {
                    string progressInfo = getProgressInfoFormattedData(job, DOWNLOAD_JOB_IN_QUEUE, job.progress.ToString());
                    HelperAndroid.logAndroid("main activity get download list item : " + progressInfo);
                    if (progressInfo != "")
                    {
                        retData.Add(progressInfo);
                    }
                }
                if (currentJob != null)
                {
                    string progressInfo = getProgressInfoFormattedData(currentJob, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
                    retData.Add(progressInfo);
                }
            }
            return retData;
        }
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            HelperGeneral.log("market downloader service started");
            HelperAndroid.logAndroid("market downloader service started : " + (coreThreadStarted ? "thread already started" : "thread NOT started"));
            // start() is idempotent once the worker has run, so repeated start commands only log.
            start();
            // start work subsystem
            return StartCommandResult.Sticky;

        }
        public EduMarketDownloader()
        {
            HelperGeneral.log("market downloader created");
            // Everything shared is created here rather than in OnCreate, so OnBind and the public
            // job methods work even if the service is only bound.
            this._coreThread = new Thread(PerformRun);
            this.jobLock = new object();
            this.jobMap = new Dictionary<string, int>();
            this.jobTitleMap = new Dictionary<string, string>();
            this.jobDBIDMap = new Dictionary<string, string>();
            this.jobData = new AsyncProducerConsumerQueue<EduDownloadJob>();
            this.jobDataDuplicate = new Dictionary<string, EduDownloadJob>();
            this.currentJob = null;
            this.coreThreadStarted = false;
            this.mainActivityAlive = false;
            this.mainActivityIsActive = false;
            this.flagHasDratalinInet = false;
        }
        // Loads the caches in dependency order before the worker starts: texts, then config, then
        // the DB manager, which needs config, then the saved jobs. On API levels below 28 it also
        // registers the connectivity receiver.
        public void start()
        {
            if (!coreThreadStarted)
            {
                loadCacheNotificationLang();
                loadCacheConfig();
                loadCacheDBConfig();
                loadLastJobCondition();
                if (HelperAndroid.androidVersion < 28)
                {
                    IntentFilter filterJalratraNotifier = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
                    netJalratraNotifier = new EduMarketNotifier();
                    netJalratraNotifier.DratalinConnectionStatusChanged += notifyInetDratalinIsAlive;
                    RegisterReceiver(netJalratraNotifier, filterJalratraNotifier);
                }
                // coreThreadStarted becomes true only once PerformRun runs. Until then, a second
                // call to this method sees it as false.
                this._coreThread.Start();
            }
            HelperAndroid.logAndroid("market downloader service thread started");
        }
        // True only for IN_QUEUE or PROCESS. Canceled, failed and unknown ids all give false.
        public bool checkIfContentInDownloadQueue(string contentID)
        {
            bool isOk = false;
            lock (jobLock)
            {
                if (jobMap.ContainsKey(contentID))
                {
                    int jstatus;
                    jobMap.TryGetValue(contentID, out jstatus);
                    if (jstatus == DOWNLOAD_JOB_IN_QUEUE || jstatus == DOWNLOAD_JOB_PROCESS)
                    {
                        isOk = true;
                    }
                }
            }
            return isOk;
        }
        // Runs the stages in order. Files take progress from 1 to 97, the database step sets 98,
        // and the folder move leads to 99. The caller sends the completed status after this
        // returns. When a file stage finds the installed version up to date,
        // alreadyCompletedBefore ends the job here and the caller treats it as a success.
        private async Task processJob()
        {
            sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
            HelperGeneral.log("Download ops started :" + currentJob.contentID + " / " + currentJob.contentTitle);
            HelperAndroid.logAndroid("Download ops started :" + currentJob.contentID + " / " + currentJob.contentTitle);
            // Each stage runs only while the job is not canceled. cancelDownload can set the flag
            // from another thread at any time.
            if (this.currentJob.canceled == false)
            {
                await processFileDownloadOperation();
            }
            if (this.currentJob.alreadyCompletedBefore == true)
            {
                return;
            }
            if (this.currentJob.canceled == false)
            {
                await processDBOperation();
            }
            if (this.currentJob.canceled == false)
            {
                await processDirDataOperation();
            }
            if (this.currentJob.canceled == false)
            {
                this.currentJob.progress = 99;
                this.sendProgressInfo(currentJob.contentID, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
            }
            else
            {
                // a cancel between stages ends as canceled, as one inside a download does
                throw new System.Exception("Job canceled");
            }
            HelperAndroid.logAndroid("Download ops finish :" + currentJob.contentID + " / " + currentJob.contentTitle);
        }
        private static int DOWNLOAD_FILES_PROGRESS_INIT = 3;
        // Downloads the manifest archive first, without progress or size checks, then parses it to
        // fill downloadList. After that it downloads each listed file with progress and an exact
        // size check. Any failure throws and fails the whole job.
        private async Task processFileDownloadOperation()
        {
            this.currentJob.progress = 1;
            this.sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
            // Prepares the staging folder for this content. If that fails, the job fails before
            // any request is made.
            if (!HelperAndroid.preparePathNewPackageFromStore(this.currentJob.contentID))
            {
                throw new System.Exception("Dir preparation failed");
            }
            HelperGeneral.log("Download manifest content : " + HelperAndroid.getContentManifestFilename(this.currentJob.contentID));
            // downlaod the manifest first
            if (this.currentJob.contentID.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
            {
                // For a sample job the manifest belongs to the base content. For example, an id
                // made of X plus the sample postfix fetches X's manifest, while files still land
                // in the sample job's own staging folder.
                await processSingleDownload(HelperAndroid.getContentManifestFilename(this.currentJob.contentID.Substring(0, this.currentJob.contentID.Length - HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length)), false, 0);
            }
            else
            {
                await processSingleDownload(HelperAndroid.getContentManifestFilename(this.currentJob.contentID), false, 0);
            }
            // The version check in processSingleDownload runs on this first request, so an
            // up-to-date package stops here before any file transfer.
            if (this.currentJob.alreadyCompletedBefore == true)
            {
                return;
            }
            HelperGeneral.log("manifest content downlaoded : " + HelperAndroid.getContentManifestFilename(this.currentJob.contentID));
            // Progress 2 and then 3 go out one after the other. 3 is the base that file progress
            // is added to.
            this.currentJob.progress = 2;
            this.sendProgressInfo(currentJob.contentID, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
            this.currentJob.progress = DOWNLOAD_FILES_PROGRESS_INIT;
            sendProgressInfo(currentJob.contentID, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
            HelperGeneral.log("before processing manifest content ");
            this.processEduContentManifest();
            HelperGeneral.log("after processing manifest content : " + this.currentJob.downloadList.Count.ToString());
            foreach (string filetarget in this.currentJob.downloadList.Keys)
            {
                HelperAndroid.logAndroid("Size validation for file : " + filetarget +" => "+ this.currentJob.downloadList[filetarget].ToString());
                // Files are fetched one after another in dictionary order. The size from the
                // manifest is passed for validation, and a sample package entry carries 0, which
                // skips the check.
                await processSingleDownload(filetarget, true, this.currentJob.downloadList[filetarget]);
                if (this.currentJob.alreadyCompletedBefore == true)
                {
                    break;
                }
            }
            if (this.currentJob.alreadyCompletedBefore == true)
            {
                return;
            }
            HelperGeneral.log("download all files completed");
            HelperAndroid.logAndroid("download all files completed");
        }
        // Reads the package's JSON entry out of the downloaded, password-protected archive and
        // hands it to the DB manager. The author, version and rental days from the last file
        // response go with it.
        private async Task processDBOperation()
        {
            this.currentJob.progress = 98;
            this.sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
            HelperGeneral.log("start processing DB operation system");
            Java.IO.File packageFile = this.currentJob.getEduContentInPre();
            if (!packageFile.Exists())
            {
                throw new System.Exception("Educontent file not available in pre processor");
            }
            // The package file must already be in staging. If it is missing, the job fails here
            // instead of registering content that has no files.
            ZipFile zipFileManifest = new ZipFile(packageFile.AbsolutePath);
            zipFileManifest.Password = HelperAndroid.getPasswordForStoreContent(this.currentJob.contentID);
            string manifestRawData = "";
            using(MemoryStream mStream = new MemoryStream())
            {
                try
                {
                    // A missing entry or a wrong password ends up in the catch. It is rethrown
                    // with a fixed prefix, so the job is reported as failed.
                    ZipEntry zipEntryManifest = zipFileManifest.GetEntry(this.currentJob.getPackagenameJSONInEduContent());
                    zipFileManifest.GetInputStream(zipEntryManifest).CopyTo(mStream);
                    manifestRawData = Encoding.UTF8.GetString(mStream.ToArray());
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Edu content manifest processor error - " + ex.Message);
                }
                finally
                {
                    mStream.Close();
                    zipFileManifest.Close();
                }
            }
            // Checked after the archive is read but before the database write. A cancel that
            // arrives during extraction therefore leaves the database untouched.
            if (currentJob.canceled == true)
            {
                throw new System.Exception("Job canceled");
            }
            HelperGeneral.log("start processing DB operation system level A : " + manifestRawData);
            this.bossDB.processLogicEntryContentFromMarket(manifestRawData, this.current_job_author_name, this.current_job_version, current_job_rental_day);
            HelperGeneral.log("start processing DB operation system level B");
        }
        // Replaces the installed content folder with the staged one. If deleting the old folder
        // fails, the rename is skipped. Neither that nor a false result from RenameTo throws, so
        // the job still moves on to 99.
        private async Task processDirDataOperation()
        {
            Java.IO.File targetDir = this.currentJob.dirTargetPost;
            Java.IO.File tempDir = this.currentJob.dirTargetPre;
            HelperGeneral.log("start processing data dir ops target:" + targetDir.AbsolutePath + " ---- src:" + tempDir.AbsolutePath);
            if (targetDir.Exists())
            {
                if(HelperAndroid.deleteFolderRecursive(targetDir, false))
                {
                    tempDir.RenameTo(targetDir);
                }
            }
            else
            {
                tempDir.RenameTo(targetDir);
            }
        }
        // Used for queued jobs that are not running. The title and dbID come from the maps, and
        // the info field is a fixed "-".
        private void sendDownloadJobStatusChange(string contentID, string dbID, string contentTitle, int status)
        {
            if (jobMap.ContainsKey(contentID) && mainActivityAlive)
            {
                Intent j = new Intent(DOWNLOAD_SERVICE_SEND_DATA);
                j.PutExtra(DOWNLOAD_MSG_BROADCAST_TYPE, DOWNLOAD_MSG_BROADCAST_TYPE_SEND_PROGRESS);
                j.PutExtra(DOWNLOAD_MSG_BROADCAST_DATA, contentID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + dbID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + contentTitle + DOWNLOAD_MSG_BROADCAST_SEPARATOR + status.ToString() + DOWNLOAD_MSG_BROADCAST_SEPARATOR + "-");
                SendBroadcast(j);
            }
        }
        // Reports the running job. It is a no-op when no job is running, and once the job is
        // canceled only a CANCELED status passes. The title and dbID always come from currentJob,
        // not from contentID.
        private void sendProgressInfo(string contentID, int status, string info)
        {
            // small correction if job not initialized
            if (currentJob == null)
            {
                return;
            }
            if (currentJob.canceled == true && status != DOWNLOAD_JOB_CANCELED  )
            {
                return;
            }
            HelperGeneral.log("send sendProgressInfo : " + contentID + " - "+this.currentJob.contentTitle+ " , status=" + status.ToString() + " , info : " + info + "  ::: " + (jobMap.ContainsKey(contentID) ? "CONTAINS KEY" : "NOT CONTAINS") + (mainActivityAlive ? "MAIN ALIVE" : "MAIN DEAD") + (mainActivityIsActive ? " MAIN ACTIVE" : "MAIN NOT ACTIVE"));
            // Broadcasts go out only while the id is still in jobMap. This is why PerformRun sends
            // COMPLETED before it removes the entry.
            if (jobMap.ContainsKey(contentID))
            {
                if (mainActivityAlive)
                {
                    Intent j = new Intent(DOWNLOAD_SERVICE_SEND_DATA);
                    j.PutExtra(DOWNLOAD_MSG_BROADCAST_TYPE, DOWNLOAD_MSG_BROADCAST_TYPE_SEND_PROGRESS);
                    j.PutExtra(DOWNLOAD_MSG_BROADCAST_DATA, contentID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + currentJob.dbID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + currentJob.contentTitle + DOWNLOAD_MSG_BROADCAST_SEPARATOR + status.ToString() + DOWNLOAD_MSG_BROADCAST_SEPARATOR + info);
                    SendBroadcast(j);
                    HelperAndroid.logAndroid("send progress download : " + contentID + " : " + status.ToString() + " - " + info);
                }
                // Notifications appear when the activity is gone or in the background, and only
                // for two statuses: a completed download and a need-update failure. Every other
                // status is dropped here.
                if (!mainActivityAlive || !mainActivityIsActive)
                {
                    HelperAndroid.logAndroid("send NOTIFICATION PREPARE : " + status.ToString());
                    if (status == DOWNLOAD_JOB_COMPLETED)
                    {
                        PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
                        var builder = new Android.App.Notification.Builder(this, HelperGeneral.NOTIFICATION_DOWNLOAD_CHANNEL_ID).
                            SetAutoCancel(true).
                            SetContentIntent(pendingIntent).
                            SetContentTitle(this.downloadCompleteSuccessTitle).
                            SetSmallIcon(Resource.Drawable.icon).
                            SetContentText(this.downloadCompleteSuccessDescription + this.currentJob.contentTitle);
                        //Build the notification:
                        Android.App.Notification notification = builder.Build();

                        //Get the notification manager:
                        NotificationManager notificationManager =
                            GetSystemService(Context.NotificationService) as NotificationManager;

                        //Publish the notification:
                        const int notificationId = 15151;
                        // A fixed notification id means each new completion replaces the previous
                        // completion notice instead of stacking.
                        notificationManager.Notify(notificationId, notification);
                    }
                    else if (status == EduMarketDownloader.DOWNLOAD_JOB_FAILED_APPS_NEED_UPDATE)
                    {
                        PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
                        var builder = new Android.App.Notification.Builder(this, HelperGeneral.NOTIFICATION_UPDATE_CHANNEL_ID).
                            SetAutoCancel(true).
                            SetContentIntent(pendingIntent).
                            SetContentTitle(this.downloadCompleteErrorTitle).
                            SetSmallIcon(Resource.Drawable.icon).
                            SetContentText(this.downloadCompleteErrorDescriptionNeedUpdate);
                        NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                        // This uses the high-importance update channel created in OnBind, with a
                        // fixed id of its own, so it does not replace the completion notice.
                        notificationManager.Notify(15152, builder.Build());
                    }
                }
            }
        }
        // Builds the same payload as the broadcasts, but returns an empty string when the activity
        // is not alive or the id has left jobMap. getAllDownloadList relies on that empty string
        // to skip entries.
        private string getProgressInfoFormattedData(EduDownloadJob job, int status, string info)
        {
            string progressData = "";
            if (jobMap.ContainsKey(job.contentID) && mainActivityAlive)
            {
                progressData = job.contentID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + job.dbID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + job.contentTitle + DOWNLOAD_MSG_BROADCAST_SEPARATOR + status.ToString() + DOWNLOAD_MSG_BROADCAST_SEPARATOR + info;
            }
            return progressData;
        }
        // Overload for jobs that are not running. It has no cancel filter and never shows a
        // notification, only a broadcast.
        private void sendProgressInfo(EduDownloadJob job, int status, string info)
        {
            if (jobMap.ContainsKey(job.contentID) && mainActivityAlive)
            {
                Intent j = new Intent(DOWNLOAD_SERVICE_SEND_DATA);
                j.PutExtra(DOWNLOAD_MSG_BROADCAST_TYPE, DOWNLOAD_MSG_BROADCAST_TYPE_SEND_PROGRESS);
                j.PutExtra(DOWNLOAD_MSG_BROADCAST_DATA, job.contentID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + job.dbID + DOWNLOAD_MSG_BROADCAST_SEPARATOR + job.contentTitle + DOWNLOAD_MSG_BROADCAST_SEPARATOR + status.ToString() + DOWNLOAD_MSG_BROADCAST_SEPARATOR + info);
                SendBroadcast(j);
                HelperAndroid.logAndroid("send progress download object : " + job.contentID + " : " + status.ToString() + " - " + info);
            }
        }
        // Worker loop. Each iteration waits for a job, runs it only if its status is IN_QUEUE,
        // reports the outcome, and then tries to re-queue a failed job. Because the method is
        // async void, iterations after the first incomplete await continue on thread-pool threads,
        // not on _coreThread.
        private async void PerformRun()
        {
            // run the downloader first
            while (true)
            {
                this.coreThreadStarted = true;
                EduDownloadJob dequeuedJob = await this.jobData.DequeueAsync();
                // premature end operation
                bool workNow = false;

                HelperGeneral.log("downloader run AWAKE: " + dequeuedJob.contentID);
                HelperAndroid.logAndroid("downloader run AWAKE: " + dequeuedJob.contentID);
                lock (this.jobLock)
                {
                    // remove job duplicate map from queue
                    HelperAndroid.logAndroid("downloader run AWAKE jobmap counter : " +this.jobMap.Count.ToString());
                    // The duplicate is dropped whatever the status turns out to be, so a skipped
                    // stale entry also leaves the pending list.
                    if (this.jobDataDuplicate.ContainsKey(dequeuedJob.contentID))
                    {
                        this.jobDataDuplicate.Remove(dequeuedJob.contentID);
                    }
                    // normal operation
                    if (this.jobMap.ContainsKey(dequeuedJob.contentID))
                    {
                        int status;
                        this.jobMap.TryGetValue(dequeuedJob.contentID, out status);
                        HelperAndroid.logAndroid("downloader run AWAKE jobmap get status : " + status.ToString());

                        // Only IN_QUEUE moves to PROCESS. For example, if A is posted and then
                        // canceled before it is dequeued, jobMap holds CANCELED and the entry is
                        // skipped. An id removed with removeDownloadFromList is skipped as well.
                        if (status == DOWNLOAD_JOB_IN_QUEUE)
                        {
                            workNow = true;
                            this.jobMap[dequeuedJob.contentID] = DOWNLOAD_JOB_PROCESS;
                            HelperAndroid.logAndroid("downloader run AWAKE jobmap will work");
                        }
                    }
                }
                if (!workNow)
                {
                    continue;
                }
                // The header values are reset for each job, so the database step never reuses a
                // previous job's author, version or rental days.
                this.currentJob = dequeuedJob;
                this.current_job_author_name = "";
                this.current_job_version = "";
                current_job_rental_day = 0;
                try
                {
                    await processJob();
                    if (this.currentJob.canceled == false)
                    {
                        this.sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_COMPLETED, "Download Success");
                    }
                    lock (this.jobLock)
                    {
                        // The entry is set to COMPLETED and then removed at once. A finished job
                        // therefore disappears from every map, and postNewJob treats the same
                        // content as a new job.
                        this.jobMap[currentJob.contentID] = DOWNLOAD_JOB_COMPLETED;
                        this.jobMap.Remove(this.currentJob.contentID);
                        this.jobTitleMap.Remove(this.currentJob.contentID);
                        this.jobDBIDMap.Remove(this.currentJob.contentID);
                    }
                }
                catch (System.Exception ex)
                {
                    HelperGeneral.log("Download ops failed for :" + this.currentJob.contentID + " ==> " + ex.Message);
                    HelperAndroid.logAndroid("Download ops failed (" + (this.currentJob.canceled == true ? "CANCELD" : "NOT CANCELED") +  ") for :" + this.currentJob.contentID + " ==> " + ex.Message);
                    // A canceled job keeps the CANCELED status that cancelDownload wrote, so the
                    // retry methods can pick it up.
                    if (this.currentJob.canceled == true)
                    {
                        this.sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_CANCELED, "Download Canceled");
                    }
                    else
                    {
                        lock (this.jobLock)
                        {
                            this.jobMap[this.currentJob.contentID] = DOWNLOAD_JOB_FAILED;
                        }

                        if (this.currentJob.canceled == true)
                        {
                            this.sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_CANCELED, "Download Canceled");
                        }
                        else if (ex.Message.IndexOf(HelperGeneral.HTTP_BODY_MESSAGE_NEED_UPDATE) >= 0)
                        {
                            this.sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_FAILED_APPS_NEED_UPDATE, "Download Error");
                        }
                        else
                        {
                            this.sendProgressInfo(this.currentJob.contentID, DOWNLOAD_JOB_FAILED, "Download Error");
                        }
                    }
                }
                
                // After every job, successful or not, the service may re-queue one failed job.
                // currentJob is cleared only afterwards, so the running state is visible until
                // this point.
                this.pushSingleJobFromServiceMode();
                this.currentJob = null;
                HelperAndroid.logAndroid("downloader thread FINISH");
            }
        }
        // Opens the downloaded manifest archive, reads its XML entry and checks it against this
        // content. It then fills downloadList with file names and sizes and adds the sizes to
        // sizeAll. Any mismatch throws one of the Manifest Error exceptions, which fails the job.
        private void processEduContentManifest()
        {
            Java.IO.File zipContentManifestInPre = this.currentJob.getContentManifestInPre();
            HelperGeneral.log("process downloaded manifest on : " + zipContentManifestInPre.AbsolutePath);
            if (!zipContentManifestInPre.Exists())
            {
                throw new System.Exception("Edu manifest file not available in preprocessor");
            }
            ZipFile zipFileManifest = new ZipFile(zipContentManifestInPre.AbsolutePath);
            zipFileManifest.Password = this.currentJob.getContentManifestPassword();
            string manifestRawData = "";
            HelperGeneral.log("process downloaded manifest password set");
            using(MemoryStream mStream = new MemoryStream())
            {
                try
                {
                    HelperGeneral.log("process downloaded manifest name : " + this.currentJob.getContentManifestNameInEduMF());
                    ZipEntry zipEntryManifest = zipFileManifest.GetEntry(this.currentJob.getContentManifestNameInEduMF());
                    zipFileManifest.GetInputStream(zipEntryManifest).CopyTo(mStream);
                    manifestRawData = Encoding.UTF8.GetString(mStream.ToArray());
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Edu manifest processor error - " + ex.Message);
                }
                finally
                {
                    mStream.Close();
                    zipFileManifest.Close();
                }
            }
            // Checked after the archive is read, so a cancel during extraction ends the job before
            // the XML is parsed.
            if (currentJob.canceled == true)
            {
                throw new System.Exception("Job canceled");
            }
            HelperGeneral.log("process downloaded manifest XML : " + manifestRawData);
            string contentIDMain = this.currentJob.contentID;
            bool isSamplePlaying = false;
            if(contentIDMain.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
            {
                isSamplePlaying = true;
                contentIDMain = contentIDMain.Substring(0, contentIDMain.Length - HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length);
            }
            // do parse manifest data
            XElement rootEduLMS = XElement.Parse(manifestRawData);
            long sizeDownloadTarget = 0;
            int contentSectionMax = 0;
            if (rootEduLMS.Name == (HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_ROOT) )
            {
                string itemValue = "";
                foreach (XElement item in rootEduLMS.Elements().Where(el =>
                    el.Name == (HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_APPTYPE_NODE)
                ))
                {
                    itemValue = item.Value;
                }
                // The manifest's app-type field has to equal the desktop constant. The request URL
                // built in processSingleDownload sends the mobile constant, so the two values are
                // separate checks.
                if (itemValue != HelperEduStore.MARKET_APP_TYPE_DESKTOP.ToString())
                {
                    throw new System.Exception("Manifest Error - CV-110 ");
                }
                foreach (XElement item in rootEduLMS.Elements().Where(el =>
                    el.Name == (HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_VERSION_NODE)
                ))
                {
                    itemValue = item.Value;
                }
                // The manifest format version has to equal the constant the player knows. Any
                // other value throws.
                if (itemValue != HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_VERSION.ToString())
                {
                    throw new System.Exception("Manifest Error - CV-127 ");
                }
                foreach (XElement item in rootEduLMS.Elements().Where(el => 
                    el.Name == (HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_PACKAGE_FILE) 
                ))
                {
                    itemValue = item.Value;
                }
                // The package-file field has to name the base content id, with the sample postfix
                // removed.
                if (itemValue != contentIDMain)
                {
                    throw new System.Exception("Manifest Error - CV-127 ");
                }
                foreach (XElement item in rootEduLMS.Elements().Where(el =>
                    el.Name == (HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_ALL_SIZE)
                ))
                {
                    itemValue = item.Value;
                }
                // The parsed value is not kept. Parsing only makes a non-numeric total size throw.
                Java.Lang.Long.ParseLong(itemValue);

                XElement attNode = null;
                foreach (XElement item in rootEduLMS.Elements().Where(el =>
                    el.Name == (HelperEduStore.FENDAZA_CONTENT_PACKAGE_XML_ATTRIBUTE_NODE)
                ))
                {
                    attNode = item;
                }
                // Without the attribute node no identity or file data can be read, so the job
                // fails.
                if (attNode == null)
                {
                    throw new System.Exception("Manifest Error - CV-1421 ");
                }
                foreach (XElement item in attNode.Elements().Where(el =>
                    el.Name == (HelperEduStore.EDU_XML_ATTR_CONTENT_VERSION)
                ))
                {
                    itemValue = item.Value;
                }
                foreach (XElement item in attNode.Elements().Where(el =>
                    el.Name == (HelperEduStore.EDU_XML_ATTR_ID)
                ))
                {
                    itemValue = item.Value;
                }
                // The id, data and secondary-id attributes must each equal the base content id.
                // Each has its own error code.
                if (itemValue != contentIDMain)
                {
                    throw new System.Exception("Manifest Error - CV-2001 ");
                }
                foreach (XElement item in attNode.Elements().Where(el =>
                    el.Name == (HelperEduStore.EDU_XML_ATTR_DATA)
                ))
                {
                    itemValue = item.Value;
                }
                if (itemValue != contentIDMain)
                {
                    throw new System.Exception("Manifest Error - CV-2002 ");
                }
                foreach (XElement item in attNode.Elements().Where(el =>
                    el.Name == (HelperEduStore.EDU_XML_ATTR_ADMIN_SECONDARY_ID)
                ))
                {
                    itemValue = item.Value;
                }
                if (itemValue != contentIDMain)
                {
                    throw new System.Exception("Manifest Error - CV-2003 ");
                }
                // A sample does not read the package data size, so sizeDownloadTarget stays 0. Its
                // package entry then adds nothing to sizeAll and skips size validation.
                if (!isSamplePlaying)
                {
                    foreach (XElement item in attNode.Elements().Where(el =>
                        el.Name == (HelperEduStore.EDU_XML_ATTR_DATA_SIZE)
                    ))
                    {
                        itemValue = item.Value;
                    }
                    sizeDownloadTarget = Java.Lang.Long.ParseLong(itemValue);
                    this.currentJob.sizeAll += sizeDownloadTarget;
                }
                // The package entry uses the full job id, with any sample postfix, plus the
                // package extension. processDBOperation later opens a file under this job's
                // staging folder.
                this.currentJob.downloadList[this.currentJob.contentID + HelperEduStore.MARKET_EXTENSION_PACKAGE] = sizeDownloadTarget;
                // search the subc data , 
                foreach (XElement item in attNode.Elements().Where(el =>
                    el.Name == (HelperEduStore.EDU_XML_ATTR_SUB_CONTENT_COUNT)
                ))
                {
                    itemValue = item.Value;
                }
                // The section count must be a whole number. Sections are then looked up as c1 to
                // cN, and a missing one throws.
                contentSectionMax = int.Parse(itemValue);
                XElement subcNode = null;
                foreach (XElement item in attNode.Elements().Where(el =>
                    el.Name == (HelperEduStore.EDU_XML_ATTR_SUBC)
                ))
                {
                    subcNode = item;
                }
                if (subcNode == null)
                {
                    throw new System.Exception("Manifest Error - CV-3001 ");
                }
                // perform subc data
                for (int looper = 1; looper <= contentSectionMax; looper++)
                {
                    XElement item = null; 
                    foreach (XElement itemx in subcNode.Elements().Where(el =>
                        el.Name == ("c" + looper.ToString())
                    ))
                    {
                        item = itemx;
                    }
                    if (item == null)
                    {
                        throw new System.Exception("Manifest Error - CV-3033 ");
                    }
                    else
                    {
                        var itemData = "";
                        foreach (XElement itemx in item.Elements().Where(el =>
                            el.Name == (HelperEduStore.EDU_XML_ATTR_SUBC_ITEM_NAME)
                        ))
                        {
                            itemValue = itemx.Value;
                        }
                        itemData = itemValue;
                        long sizeData = 0;
                        foreach (XElement itemx in item.Elements().Where(el =>
                            el.Name == (HelperEduStore.EDU_XML_ATTR_SUBC_ITEM_SIZE)
                        ))
                        {
                            itemValue = itemx.Value;
                        }
                        // A missing size node falls back to the value read just before, which is
                        // the item name, so the parse throws and the job fails.
                        sizeData = Java.Lang.Long.ParseLong(itemValue);
                        string extensionItemData = HelperHTTP.getMimeCategory(itemData);
                        // Only files in the others MIME category are queued. In a non-sample job,
                        // items ending with the sample postfix are skipped. In every job, items
                        // with the sample config extension are skipped. For example, a normal job
                        // skips X plus the postfix, while a sample job keeps it.
                        if (extensionItemData == HelperHTTP.MIME_ZONE_OTHERS)
                        {
                            if (isSamplePlaying || itemData.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX) == false)
                            {
                                if (!itemData.EndsWith(HelperEduStore.MARKET_SAMPLE_CONFIG_EXTENSION_PACKAGE))
                                {
                                    this.currentJob.sizeAll += sizeData;
                                    this.currentJob.downloadList[itemData] = sizeData;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                throw new System.Exception("System manifest invalid - X-002");
            }
        }
        // Downloads one file into the job's staging folder. It builds an encrypted request URL,
        // refuses paths that leave the folder, resumes from a partial file when progress is used,
        // checks the status and headers, and stops the job early if the installed version is
        // current. It then streams or reads the body and validates the size.
        private async Task processSingleDownload(string targetFileFromRoot, bool useProgress, long sizeValidation = 0)
        {            
            bool inetTesterPassed = false;
            // The request tokens are always built from the base content id, so a sample job asks
            // for the parent content's files.
            string contentIDMain = this.currentJob.contentID;
            if (contentIDMain.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
            {
                HelperGeneral.log("download sing file normalize A : " + contentIDMain);
                contentIDMain = contentIDMain.Substring(0, contentIDMain.Length - HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length);
            }
            HelperGeneral.log("download single file for package : " + contentIDMain + " === " + this.currentJob.contentID);
            // The values derived below combine the account, device id, dynamic server id and
            // static keys in a fixed order. The server must derive the same values, so changing
            // the order, the reversals or the hashing breaks every download.
            string hashDataFirst = HelperAndroid.HelperCrypto.hashMD5(this.config.accountEdu + contentIDMain + this.config.midEdu);
            string hashDataSecond = this.config.midEdu;
            HelperAndroid.CryptoPHP cfirst = new HelperAndroid.CryptoPHP(HelperAndroid.HelperCrypto.hashMD5(HelperGeneral.Reverse(HelperEduStore.CLIENT_STATIC_KEY)+HelperEduStore.SERVER_STATIC_KEY + HelperGeneral.Reverse(hashDataFirst)), HelperEduStore.PHP_CRYPT_BASE_IV, true);
            string hashDataFirstEnc = cfirst.EncryptRJ256(hashDataSecond);
            string hashDataSecond_1 = this.config.accountEdu;
            HelperAndroid.CryptoPHP csecond = new HelperAndroid.CryptoPHP(HelperGeneral.Reverse(HelperAndroid.HelperCrypto.hashMD5(
                HelperAndroid.HelperCrypto.hashMD5(hashDataFirst + this.config.edumarketConfig.dynamicServerID) + 
                HelperAndroid.HelperCrypto.hashMD5(HelperGeneral.Reverse(hashDataSecond + hashDataFirst))
                ) ), 
                HelperEduStore.PHP_CRYPT_BASE_IV, true);
            string hashDataSecond_1Enc = csecond.EncryptRJ256(hashDataSecond_1);
            string filename1Enc = contentIDMain;
            string filename2Enc = targetFileFromRoot;
            string filename3Enc = HelperEduStore.MARKET_APP_TYPE_MOBILE.ToString();
            
            string contentTokenEncParametric = HelperAndroid.HelperCrypto.hashMD5(HelperAndroid.HelperCrypto.hashMD5(HelperGeneral.Reverse(this.config.edumarketConfig.dynamicServerID + hashDataSecond + hashDataSecond_1)) +
                HelperAndroid.HelperCrypto.hashMD5(hashDataFirst) + hashDataFirstEnc + hashDataSecond_1Enc
                );
            string contentTokenEncParametricFilename = HelperAndroid.HelperCrypto.hashMD5(contentIDMain + HelperGeneral.Reverse(this.config.edumarketConfig.dynamicServerID));
            HelperAndroid.CryptoPHP cpnsec = new HelperAndroid.CryptoPHP(contentTokenEncParametric, HelperEduStore.PHP_CRYPT_BASE_IV, true);
            // second is the file name for early communication in php
            string filename1EncEnc = cpnsec.EncryptRJ256(filename1Enc);
            HelperAndroid.CryptoPHP cpz = new HelperAndroid.CryptoPHP(contentTokenEncParametricFilename, HelperEduStore.PHP_CRYPT_BASE_IV, true);
            // and third id the app subsystem value
            string filename2EncEnc = cpz.EncryptRJ256(filename2Enc);
            // finally build the target url
            string linkTarget = HelperWebEduPattern.FENDAZA_MARKET_DOWNLOAD_ITEM  + 
                    HelperHTTP.encodeHTTPRequest(hashDataFirst) + "/" + HelperHTTP.encodeHTTPRequest(hashDataFirstEnc) + "/" + HelperHTTP.encodeHTTPRequest(hashDataSecond_1Enc) + "/" + HelperHTTP.encodeHTTPRequest(filename1EncEnc) + 
                    "/" + HelperHTTP.encodeHTTPRequest(filename2EncEnc) + "/" + HelperHTTP.encodeHTTPRequest(filename3Enc) + "/" + 
                    HelperGeneral.PLAYER_VERSION.ToString();
            
            HelperGeneral.log("download single file : " + targetFileFromRoot + " ==> " + linkTarget);
            HelperAndroid.logAndroid("download single file : " + targetFileFromRoot + " ==> " + linkTarget);
            long downloadOffset = 0;
            // The canonical path check rejects file names from the manifest that resolve outside
            // staging, such as ../x. The separator is appended so that a sibling folder like pre2
            // does not pass a prefix match against pre.
            Java.IO.File localFileSave = new Java.IO.File(this.currentJob.dirTargetPre, targetFileFromRoot);
            string targetDirCanonical = this.currentJob.dirTargetPre.CanonicalPath;
            if (!targetDirCanonical.EndsWith(Java.IO.File.Separator))
            {
                targetDirCanonical += Java.IO.File.Separator;
            }
            if (!localFileSave.CanonicalPath.StartsWith(targetDirCanonical, StringComparison.Ordinal))
            {
                throw new System.Exception("Invalid target path - " + targetFileFromRoot);
            }
            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                this.nsec = new HelperAndroid.NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_GET, false);
                if (this.nsec.initError)
                {
                    throw new System.Exception("Non secure protocol error : init system");
                }
                // In non-secure mode, extra query data is appended here, and the matching reply
                // header is checked after the response arrives.
                linkTarget += this.nsec.paramSectionGetFresh;
            }
            this.socket = new EduHTTPClient(linkTarget,HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);
            // Resume applies only to files downloaded with progress. The length of the partial
            // file becomes the Range offset and is added to sizeDownloaded, so progress continues
            // from there.
            if (useProgress && localFileSave.Exists())
            {
                downloadOffset = localFileSave.Length();
                if (downloadOffset > 0)
                {
                    this.currentJob.sizeDownloaded += downloadOffset;
                    // a file already whole on disk is kept: a Range from its end would be refused
                    if (downloadOffset == sizeValidation)
                    {
                        socket.Dispose();
                        return;
                    }
                    HelperAndroid.logAndroid("single download RESUME " + localFileSave.AbsolutePath + " at : " + downloadOffset.ToString());
                    // The end of the range is left open, so the server sends everything from the
                    // offset. For example, a 400-byte partial of a 1000-byte file requests bytes
                    // from 400 on.
                    socket.addRangeHeader("bytes", downloadOffset, null);
                }
            }
            inetTesterPassed = false;
            HttpStatusCode response = HttpStatusCode.Unused;
            try
            {
                // this should generate the exception if the inet not available
                // we use read streaming
                response = await socket.getAsync(HttpCompletionOption.ResponseHeadersRead);
                
                // Any HTTP reply, even an error status, counts as the connection being up. Only an
                // exception before a reply clears flagHasDratalinInet, which gates the automatic
                // retry.
                inetTesterPassed = true;
                this.flagHasDratalinInet = true;
                // Only 200 and 206 go on. The socket is disposed before throwing, because the
                // finally blocks further down are never reached on this path.
                if (response != HttpStatusCode.PartialContent && response != HttpStatusCode.OK)
                {
                    socket.Dispose();
                    if ((int)response == 306)
                    {
                        throw new System.Exception(HelperGeneral.HTTP_BODY_MESSAGE_NEED_UPDATE);
                    }
                    else
                    {
                        throw new System.Exception("Protocol error (" + targetFileFromRoot + ") - " + response.ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!inetTesterPassed)
                {
                    this.flagHasDratalinInet = false;
                }
                HelperGeneral.log("download single file inet error:" + targetFileFromRoot + " ==> " + ex.Message);
                // It is rethrown with the message only. PerformRun depends on the need-update text
                // surviving in that message.
                throw new System.Exception(ex.Message);
            }
            if (!HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL)
            {
                if (!nsec.validateReplyHeaderData(socket.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)))
                {
                    throw new System.Exception("Non secure protocol error: init system");
                }
            }
            // now we will get the header information
            string[] headerAndReqData = socket.getEduHeader();
            this.current_job_author_name = headerAndReqData[0];
            this.current_job_version = headerAndReqData[1];
            if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM)
            {
                // An empty value gives 0 and a negative one is raised to 0. For example, -3
                // becomes 0. Non-numeric text makes Convert throw, which fails the job.
                string rawcurrent_job_rental_day = headerAndReqData[2];
                if (rawcurrent_job_rental_day == "")
                {
                    current_job_rental_day = 0;
                }
                else
                {
                    current_job_rental_day = Convert.ToInt32(rawcurrent_job_rental_day);
                }
                if (current_job_rental_day < 0)
                {
                    current_job_rental_day = 0;
                }
            }
            else
            {
                current_job_rental_day = 0;
            }
            long? headerSocketSize = socket.getResponseSize();
            HelperGeneral.log("download single file has HEADER : \"" + current_job_author_name + "\" => : " + targetFileFromRoot + " ==> Passed protocol status " + response.ToString() + " :: use progress=" + (useProgress ? "Pake progress" : "Ga pake") + " -- version :" + current_job_version + " -- current_job_header_size:" + headerSocketSize.ToString() + " -- current_job_rental_day=" + current_job_rental_day.ToString());
            // If the database already holds this version or a newer one, the job stops without
            // writing files. For example, installed 5 and header 5 stops here. A non-numeric
            // version header throws, which fails the job.
            if (this.bossDB.getContentVersion(this.currentJob.contentID) >= Int32.Parse(this.current_job_version))
            {
                this.currentJob.alreadyCompletedBefore = true;
                return;
            }
            if (useProgress)
            {
                // A null or zero length from the headers skips both the write and the size check.
                // A lifted comparison with null is false.
                if (headerSocketSize > 0)
                {
                    // do get stream
                    System.IO.Stream dlStreamLive = await socket.ReadAsStreamAsync();

                    FileOutputStream fileWriter = null;
                    // initialize the file stream
                    try
                    {
                        // append when resuming
                        if (localFileSave.Exists())
                        {
                            fileWriter = new FileOutputStream(localFileSave, true);
                        }
                        else
                        {
                            fileWriter = new FileOutputStream(localFileSave);
                        }
                        // Kept so OnUnbind can close this writer from another thread while the
                        // loop below is still writing.
                        refWriter = fileWriter;
                        byte[] buffer = new byte[HelperStreamByte.BUFFER_SIZE_OPERATION];
                        int readBufferSize = 0;
                        while (true)
                        {
                            readBufferSize = dlStreamLive.Read(buffer, 0, buffer.Length);
                            if (readBufferSize <= 0)
                            {
                                break;
                            }
                            // Cancel is checked before and after every write, so at most one
                            // buffer is written after a cancel. The partial file is left for
                            // resume.
                            if (currentJob.canceled == true)
                            {
                                HelperAndroid.logAndroid("single download interrupted " + localFileSave.AbsolutePath + " at : " + this.currentJob.sizeDownloaded.ToString());
                                throw new System.Exception("Job canceled");
                            }
                            fileWriter.Write(buffer, 0, readBufferSize);
                            if (currentJob.canceled == true)
                            {
                                throw new System.Exception("Job canceled");
                            }
                            HelperGeneral.log("download single file progress : size downloaded" + this.currentJob.sizeDownloaded.ToString() + " , readdata : " + readBufferSize.ToString() + " :::: " + this.currentJob.sizeAll.ToString());
                            // The share of the file stage is 94 points on top of the base 3. For
                            // example, with sizeAll 2000 and 500 already counted, a 500-byte read
                            // gives 1000/2000*94 = 47, so progress is 50. It is sent only when it
                            // rises, and bytes beyond sizeAll are not counted.
                            if (this.currentJob.sizeDownloaded + readBufferSize <= this.currentJob.sizeAll)
                            {
                                decimal tempProgress = Math.Round((decimal)((double)(this.currentJob.sizeDownloaded + readBufferSize) / (double)this.currentJob.sizeAll * 94d));
                                HelperGeneral.log("download single file progress SENDER : temp data " + DOWNLOAD_FILES_PROGRESS_INIT.ToString()+" , tempProgress : " + tempProgress.ToString() +", current progress:"+this.currentJob.progress.ToString()+ " :::: " + this.currentJob.sizeAll.ToString());
                                if (DOWNLOAD_FILES_PROGRESS_INIT + Decimal.ToInt32(tempProgress) > this.currentJob.progress)
                                {
                                    this.currentJob.progress = DOWNLOAD_FILES_PROGRESS_INIT + Decimal.ToInt32(tempProgress);
                                    HelperGeneral.log("send progress PASSED :" + this.currentJob.progress.ToString());
                                    sendProgressInfo(currentJob.contentID, DOWNLOAD_JOB_PROCESS, currentJob.progress.ToString());
                                }
                                this.currentJob.sizeDownloaded += readBufferSize;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The original message is kept in the wrapper. PerformRun tells a cancel
                        // apart by the job's flag, not by this text.
                        throw new System.Exception("Error in single donwload ops - " + targetFileFromRoot + " ::: " + ex.Message);
                    }
                    finally
                    {
                        dlStreamLive.Close();
                        socket.Dispose();
                        if (fileWriter != null)
                        {
                            fileWriter.Flush();
                            fileWriter.Close();
                        }
                        HelperAndroid.logAndroid("download complete " + localFileSave.AbsolutePath + " check size : " + localFileSave.Length()) ;
                    }
                    // On a size mismatch the file is deleted, so the next attempt starts from zero
                    // instead of resuming a corrupt file.
                    if (sizeValidation > 0)
                    {
                        if (localFileSave.Length() != sizeValidation)
                        {
                            HelperAndroid.logAndroid("download compare validation A : " +localFileSave.Length().ToString() + " / "+sizeValidation.ToString());
                            localFileSave.Delete();
                            throw new System.Exception("Error in single donwload ops size validation : " + localFileSave.AbsolutePath + " - "+ localFileSave.Length().ToString());
                        }
                    }
                }
            }
            else
            {
                // Path without progress, used for the manifest. If a local file already has
                // exactly the response's length, it is kept and the body is not read. Otherwise
                // the whole body is read into memory and written over the file.
                bool isAlreadyExist = false;
                long? responseSize = socket.getResponseSize();
                if (responseSize > 0)
                {
                    if (localFileSave.Exists())
                    {
                        HelperGeneral.log("data NO PROGRESS file download request size : " + responseSize.ToString());
                        if (localFileSave.Length() == responseSize)
                        {
                            isAlreadyExist = true;
                        }
                    }
                }
                if (isAlreadyExist == true)
                {
                    // all related file is having the same size
                    socket.Dispose();
                    
                }
                else
                {
                    byte[] bytes = await socket.ReadAsByteArrayAsync();
                    if (currentJob.canceled == true)
                    {
                        throw new System.Exception("Job canceled");
                    }
                    FileOutputStream fileWriter = null;
                    try
                    {
                        fileWriter = new FileOutputStream(localFileSave);
                        refWriter = fileWriter;
                        fileWriter.Write(bytes);
                    }
                    catch (System.Exception ex)
                    {
                        throw new System.Exception("Error in single donwload ops - " + targetFileFromRoot + " ::: " + ex.Message);
                    }
                    finally
                    {
                        socket.Dispose();
                        if (fileWriter != null)
                        {
                            fileWriter.Flush();
                            fileWriter.Close();
                        }
                    }
                }
                // The manifest is requested with a size of 0, so this check is skipped for it.
                if (sizeValidation > 0)
                {
                    if (localFileSave.Length() != sizeValidation)
                    {
                        HelperAndroid.logAndroid("download compare validation B : " +localFileSave.Length().ToString() + " / "+sizeValidation.ToString());
                        localFileSave.Delete();
                        throw new System.Exception("Error in single donwload ops size validation : " + localFileSave.AbsolutePath + " - "+ localFileSave.Length().ToString());
                    }
                }
            }
        }
        // Accepts a new content id, or one whose last status was CANCELED, FAILED or COMPLETED. An
        // id already IN_QUEUE or PROCESS is ignored, so repeated taps do not queue it twice. Being
        // async void, it cannot report failure to the caller.
        public async void postNewJob(string contentID,string contentTitle, string dbID)
        {
            bool validationPassed = false;
            HelperGeneral.log("START download post input : " + contentID + " / "+contentTitle+" / "+dbID);
            lock (this.jobLock)
            {
                if (this.jobMap.ContainsKey(contentID))
                {
                    int currentJobStatus;
                    this.jobMap.TryGetValue(contentID, out currentJobStatus);
                    if (currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_CANCELED ||
                        currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_FAILED ||
                        currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_COMPLETED)
                    {
                        this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE;
                        validationPassed = true;
                    }
                }
                else
                {
                    this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE;
                    validationPassed = true;
                }
            }
            if (validationPassed)
            {
                // only trigger this on first state , or retry operation
                HelperGeneral.log("perform download post input : " + contentID + " / "+contentTitle+" / "+dbID);
                // Two separate objects are created: one goes through the queue, and the other
                // stays in the pending list that is shown and saved.
                EduDownloadJob job = new EduDownloadJob(contentID, contentTitle, dbID);
                EduDownloadJob jobDuplicate = new EduDownloadJob(contentID, contentTitle, dbID);
                lock (this.jobLock)
                {
                    // the label map
                    this.jobTitleMap[contentID] = contentTitle;
                    this.jobDBIDMap[contentID] = dbID;
                    // duplicate data object
                    this.jobDataDuplicate[contentID] = jobDuplicate;
                }
                // async operation
                await this.jobData.EnqueueAsync(job);
                sendProgressInfo(job, EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE, job.progress.ToString());
            }
        }
        // A queued job is only marked CANCELED and announced. Its queue entry stays, and the
        // worker drops it at dequeue. A running job is marked and flagged, and the worker stops at
        // its next check. Other statuses are left unchanged.
        public void cancelDownload(string contentID)
        {
            lock (this.jobLock)
            {
                if (this.jobMap.ContainsKey(contentID))
                {
                    int currentJobStatus = this.jobMap[contentID];
                    if (currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE)
                    {
                        this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_CANCELED;
                        try
                        {
                            // Any error while broadcasting, such as a title or DB id missing from
                            // the maps, is swallowed so the cancel still counts.
                            this.sendDownloadJobStatusChange(contentID, this.jobDBIDMap[contentID], this.jobTitleMap[contentID], EduMarketDownloader.DOWNLOAD_JOB_CANCELED);
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                    else if (currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_PROCESS)
                    {
                        this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_CANCELED;
                        if (this.currentJob.contentID == contentID)
                        {
                            this.currentJob.canceled = true;
                        }
                    }
                }
            }
        }
        // Forgets any job that is not running. Its queue entry and duplicate are not touched, and
        // the worker later skips it because the id is no longer in jobMap.
        public void removeDownloadFromList(string contentID)
        {
            lock (this.jobLock)
            {
                if (this.jobMap.ContainsKey(contentID))
                {
                    int currentJobStatus = this.jobMap[contentID];
                    if (currentJobStatus != DOWNLOAD_JOB_PROCESS)
                    {
                        jobMap.Remove(contentID);
                        jobTitleMap.Remove(contentID);
                        jobDBIDMap.Remove(contentID);
                    }
                }
            }
        }
        public void cancelAllDownload(bool removeFromList = false)
        {
            HelperGeneral.log("downloader cancelAllDownload start");
            lock (this.jobLock)
            {
                // The keys are copied to a list because the loop can remove entries when
                // removeFromList is set.
                foreach (string contentID in this.jobMap.Keys.ToList())
                {
                    int currentJobStatus = this.jobMap[contentID];
                    if (currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE)
                    {
                        this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_CANCELED;
                        try
                        {
                            this.sendDownloadJobStatusChange(contentID, this.jobDBIDMap[contentID], this.jobTitleMap[contentID], EduMarketDownloader.DOWNLOAD_JOB_CANCELED);
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                    else if (currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_PROCESS)
                    {
                        this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_CANCELED;
                        if (this.currentJob.contentID == contentID)
                        {
                            this.currentJob.canceled = true;
                        }
                        try
                        {
                            // removeFromList applies only to the running job. Queued jobs are left
                            // as CANCELED either way.
                            if (removeFromList)
                            {
                                this.jobMap.Remove(contentID);
                                this.jobTitleMap.Remove(contentID);
                                this.jobDBIDMap.Remove(contentID);
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }

            }
        }
        // Only canceled or failed jobs can be retried. An empty title or dbID keeps the one already
        // stored for this content.
        public async void retryDownload(string contentID, string contentTitle,  string dbID="")
        {
            bool validationPassed = false;
            lock (this.jobLock)
            {
                if (this.jobMap.ContainsKey(contentID))
                {
                    int currentJobStatus = this.jobMap[contentID];
                    if (currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_CANCELED ||
                        currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_FAILED)
                    {
                        this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE;
                        validationPassed = true;
                    }
                }
            }
            if (validationPassed)
            {
                // the page's retry carries no title, the market's no DB id: the stored ones are kept
                contentTitle = contentTitle == "" ? this.jobTitleMap[contentID] : contentTitle;
                dbID = dbID == "" ? this.jobDBIDMap[contentID] : dbID;
                // As in postNewJob, a queued object and a separate duplicate are created, and the
                // old duplicate is replaced by the new one.
                EduDownloadJob job = new EduDownloadJob(contentID, contentTitle, dbID);
                EduDownloadJob jobDuplicate = new EduDownloadJob(contentID, contentTitle, dbID);
                this.jobTitleMap[contentID] = contentTitle;
                if (dbID != "")
                {
                    this.jobDBIDMap[contentID] = dbID;
                }
                // The IN_QUEUE broadcast goes out before the enqueue, so the app shows the job as
                // queued before the worker can pick it up.
                sendProgressInfo(job, EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE, job.progress.ToString());
                if (this.jobDataDuplicate.ContainsKey(contentID) && this.jobDataDuplicate[contentID] != null)
                {
                    this.jobDataDuplicate[contentID] = null;
                }
                this.jobDataDuplicate[contentID] = jobDuplicate;
                await this.jobData.EnqueueAsync(job);
            }
        }
        // Re-queues every CANCELED or FAILED job, rebuilding each from the stored title and DB id.
        public void retryAllDownload()
        {
            lock (this.jobLock)
            {
                foreach (string contentID in this.jobMap.Keys.ToList())
                {
                    int currentJobStatus = this.jobMap[contentID];
                    if (currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_CANCELED ||
                        currentJobStatus == EduMarketDownloader.DOWNLOAD_JOB_FAILED)
                    {
                        this.jobMap[contentID] = EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE;
                        EduDownloadJob job = new EduDownloadJob(contentID, this.jobTitleMap[contentID], this.jobDBIDMap[contentID]);
                        EduDownloadJob jobDuplicate = new EduDownloadJob(contentID, this.jobTitleMap[contentID], this.jobDBIDMap[contentID]);
                        sendProgressInfo(job, EduMarketDownloader.DOWNLOAD_JOB_IN_QUEUE, job.progress.ToString());
                        this.jobDataDuplicate[contentID] = jobDuplicate;
                        // The enqueue task is not awaited, because await is not allowed inside a
                        // lock block.
                        this.jobData.EnqueueAsync(job);
                    }
                }
            }
        }
        // Read under jobLock and returns an empty string when no job is running.
        public string getCurrentJobContentID()
        {
            string currentJobID = "";
            lock (this.jobLock)
            {
                if (this.currentJob != null)
                {
                    currentJobID = this.currentJob.contentID;
                }
            }
            return currentJobID;
        }
        public void notifyMainActivityIsAlive()
        {
            this.mainActivityAlive = true;
        }
        // Only a change from inactive to active triggers the check for a failed job to re-queue.
        public void notifyMainActivityIsActive( bool isActive)
        {
            bool wasActive = this.mainActivityIsActive;
            this.mainActivityIsActive = isActive;
            HelperGeneral.log("Notify main is active : " + (isActive ? "AKTIF" : "NON AKTIF"));
            if (!wasActive && isActive)
            {
                // signaling inside  only can be trigger if the main is ready
                pushSingleJobFromServiceMode();
            }
        }
        // Re-queues one failed job automatically. It does so only when nothing is queued or
        // running, the last request reached the server, and the activity is not active. It picks
        // the first FAILED id in the dictionary's enumeration order. For example, with A:FAILED
        // and B:IN_QUEUE nothing happens, while with A:FAILED and C:FAILED only A is re-queued.
        private void pushSingleJobFromServiceMode()
        {
            try
            {
                lock (this.jobLock)
                {
                    bool hasPendingJob = false;
                    string firstFailed = "";
                    foreach (string key in this.jobMap.Keys)
                    {
                        int jstatus = this.jobMap[key];
                        if (jstatus == DOWNLOAD_JOB_FAILED)
                        {
                            if (firstFailed == "")
                            {
                                // get the first failed
                                if (mainActivityIsActive == false)
                                {
                                    firstFailed = key;
                                }
                            }
                        }
                        else if (jstatus == DOWNLOAD_JOB_IN_QUEUE || jstatus == DOWNLOAD_JOB_PROCESS)
                        {
                            hasPendingJob = true;
                        }
                    }
                    if (hasPendingJob == false && firstFailed != "" && flagHasDratalinInet == true)
                    {
                        // failed status ,
                        if (jobDataDuplicate.ContainsKey(firstFailed))
                        {
                            jobDataDuplicate.Remove(firstFailed);
                        }
                        // A failed job has no duplicate left, so it is rebuilt from the stored
                        // title and DB id. If either is missing, the exception is swallowed by the
                        // outer catch.
                        EduDownloadJob queueJob = new EduDownloadJob(firstFailed, this.jobTitleMap[firstFailed], this.jobDBIDMap[firstFailed]);
                        jobMap[firstFailed] = DOWNLOAD_JOB_IN_QUEUE;
                        jobDataDuplicate[firstFailed] = queueJob;
                        // dont block the thread, if dont the JobLock will blocking before we return this jobLock
                        ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
                        {
                            actionPushNewJobFromList(queueJob);
                        }));
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        private void actionPushNewJobFromList(EduDownloadJob job)
        {
            // The blocking Enqueue is used here because this runs on a pool thread rather than in
            // async code.
            jobData.Enqueue(job);
        }
        // Raised by whichever network watcher is active on this API level. It only asks
        // pushSingleJobFromServiceMode to re-queue a failed job, and that method checks all of its
        // own conditions.
        public void notifyInetDratalinIsAlive(object sender, EventArgs e)
        {
            HelperAndroid.logAndroid("DOWNLOAD MANAGER GET INET NOTIFICATION ALIVE => " + (this.currentJob == null ? "CURRENT NULL": "WE ARE WORKING") );
            pushSingleJobFromServiceMode();
        }
        
    }
}
