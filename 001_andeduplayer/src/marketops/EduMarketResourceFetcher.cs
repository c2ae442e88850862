/*
 * Runs as an Android background service that downloads market resources (audio, video and widget
 * components) one at a time, resumes partial downloads, and unpacks audio and video entries into
 * encrypted cache files. Jobs arrive through postNewJob from the bound app, or are restored from
 * an encrypted state file when start runs, and are tracked twice: jobMap holds the app's
 * in-session jobs, while jobMapService and jobDataService hold a persisted backlog. Job IDs travel
 * through an async queue to PerformRun on a dedicated thread, which takes the job from one of the
 * two maps depending on currentWorkInServiceArea, runs processJob, then removes finished or
 * dropped entries and may queue the next backlog item. Progress and completion go out as
 * caret-joined broadcasts, but only while both the main and the player activity report alive.
 * Config must be set through setConfigDataInterop or loaded from cache before jobs run, because
 * the download path builds its URL from it.
 */
using System;
using Android.Content;
using Android.Net;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using System.Net;
using Java.IO;
using Android.OS;
using HelperZone;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using Android.App;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Rebex.Security;

namespace and_eduplayer.marketops
{
    using static and_eduplayer.HelperAndroid;

    /// <summary>
    /// Exported = false keeps other apps from binding or starting the service; IsolatedProcess =
    /// false lets it share the app's process and reach its private files through OpenFileOutput and
    /// OpenFileInput.
    /// </summary>
    [Service(Name = "co.dratalin.ResourceFetcher",Label = "Dratalin Resource Worker" , IsolatedProcess = false, Exported = false)]
    [IntentFilter(new string[] { "dratalin.co.resourcedownloader" })]
    public class EduMarketResourceFetcher : Android.App.Service,IDisposable
    {
        // Intent action of every broadcast made by serviceSendMessageBus; a receiver must register
        // for this action to get progress and ready messages.
        public static string RESOURCE_FETCHER_SERVICE_SEND_DATA = "resource_fetcher_send_data";

        // Joins the parts of one broadcast message into the single data extra, for example "a",
        // "b", "c" become "a^b^c".
        public static string RESOURCE_FETCHER_MSG_BROADCAST_SEPARATOR = "^";
        // Same separator wrapped in an array, the form that string.Split's string[] overload takes
        // when the joined data is split back into parts.
        public static string[] RESOURCE_FETCHER_MSG_BROADCAST_SEPARATOR_ARRAY = new string[] { "^" };

        // Extra key holding the message type; it is set only when the target is the player.
        public static string RESOURCE_FETCHER_MSG_BROADCAST_TYPE = "type";
        // Extra key holding the caret-joined message parts.
        public static string RESOURCE_FETCHER_MSG_BROADCAST_DATA = "data";

        // Value placed under the type key when serviceSendMessageBus targets
        // MESSAGE_BUS_ID_TO_PLAYER.
        public static string RESOURCE_FETCHER_MSG_BROADCAST_TYPE_SEND_BUS_DATA_FOR_PLAYER = "send_bus_data_to_player";

        // Values of a job's tipe. Audio and video are extracted after download; a component goes
        // to the widget directory and uses its minimum widget version, not the content ID, when
        // the URL is built.
        public static string EDUMARKET_RESOURCE_AUDIO = "audio";
        public static string EDUMARKET_RESOURCE_VIDEO = "video";
        public static string EDUMARKET_RESOURCE_COMPONENT = "component";

        // Connectivity receiver, created and registered in start only below Android P and
        // unregistered in OnUnbind.
        private EduMarketNotifier netJalratraNotifier;
        // Network callback used from Android P upward; enabled in OnBind and disabled in OnUnbind.
        // Both this and the receiver raise DratalinConnectionStatusChanged into
        // notifyInetDratalinIsAlive.
        private EduMarketNetworkCallback netJalratraCallback;
        // Set true once a download request gets any HTTP response and false when the request fails
        // before one arrives; PerformRun reads it to decide whether to move on to the backlog
        // after a failed job.
        private bool flagHasDratalinInet;

        private IBinder binder;
        // Dedicated thread running PerformRun; created in the constructor and started by start.
        private Thread _coreThread;
        // Set at the top of PerformRun; start checks it before starting the thread, and OnUnbind
        // checks it before joining.
        private bool coreThreadStarted;
        // Selects the job source in PerformRun: true takes jobs from the backlog (jobMapService),
        // false from the app's session map (jobMap). postNewJob sets it false; it goes back to
        // true when the main activity is gone, when the player is gone after a job ends, and on
        // network notifications.
        private bool currentWorkInServiceArea;

        // Ordered backlog of job IDs, persisted by saveCurrentJobCondition; only the head, index
        // 0, is ever queued when the backlog is resumed.
        private List<string> jobDataService;
        // Backlog jobs keyed by job UID; persisted together with jobDataService.
        private Dictionary<string, EduResourceJob> jobMapService;

        // Async queue feeding PerformRun. It can hold duplicates, and IDs whose job is no longer
        // in the active map are dequeued and skipped.
        private AsyncProducerConsumerQueue<string> jobData;
        // Jobs posted by the app in this session; never persisted, so they are lost when the
        // service process ends.
        private Dictionary<string, EduResourceJob> jobMap;
        // Guards jobMap, jobMapService, jobDataService and the selection and release of
        // currentJob.
        private object jobLock;

        // Job PerformRun is working on; null between jobs, which notifyInetDratalinIsAlive reads
        // as idle.
        private EduResourceJob currentJob;

        // HTTP client of the current download; set to null after each job.
        private EduHTTPClient socket;
        // Created for each download when the server does not use the secure protocol; it adds
        // fresh query parameters to the URL and validates a reply header.
        private NonSecureProtocolSystem nsec;

        // Content the player currently shows, set through changeSystemParameter; app-mode jobs run
        // and stay relevant only while their own content ID matches it.
        private string _currentContentID;
        // Page index the player currently shows, -1 before any call to changeSystemParameter;
        // compared with the job's page index together with the content ID.
        private int _currentPageIDProcessor;

        // Account, machine and market values used to build download URLs; null until
        // setConfigDataInterop or loadCacheConfig succeeds.
        private ConfigBase config;

        // Open output stream of the current download, kept so OnUnbind can close it while
        // processJob is still writing.
        private FileOutputStream refWriter;

        // Set by notifyMainActivityIsAlive and cleared in OnUnbind; broadcasts need this and
        // playerActivityAlive both true.
        private bool mainActivityAlive;
        // Decides whether failed jobs are queued again and whether the backlog takes over after a
        // job ends.
        private bool playerActivityAlive;

        // Plain accessors over the fields that PerformRun, isJobStillRelevant and processJob
        // compare with each job's content and page.
        public string currentContentID { get {return _currentContentID;} set { _currentContentID=value;} }
        public int currentPageIDProcessor { get { return _currentPageIDProcessor; } set { _currentPageIDProcessor = value; } }

        // Blocks the caller until the core thread has ended.
        public void Dispose()
        {
            _coreThread.Join();
        }

        // Registers a fresh network callback on every bind from Android P upward, then returns a
        // new binder wrapping this service so the app can call its public methods.
        public override IBinder OnBind(Intent intent)
        {
            if(HelperAndroid.androidVersion>=(int)BuildVersionCodes.P)
            {
                netJalratraCallback = new EduMarketNetworkCallback();
                netJalratraCallback.DratalinConnectionStatusChanged += notifyInetDratalinIsAlive;
                netJalratraCallback.enable(this);
            }

            binder = new EduMarketResourceFetcherBinder(this);
            return binder;
        }

        // Marks both activities gone first, so broadcasts stop and isJobStillRelevant switches to
        // its service-mode rule, then closes the active file writer, persists the backlog and
        // joins the core thread.
        public override bool OnUnbind(Intent intent)
        {
            HelperAndroid.logAndroid("resource fetcher thread unbind");
            mainActivityAlive = false;
            playerActivityAlive = false;

            if (HelperAndroid.androidVersion >= (int)BuildVersionCodes.P) 
            {
                if (netJalratraCallback != null) 
                {
                    netJalratraCallback.disable(this);
                    netJalratraCallback = null;
                }
            }

            if (currentJob != null) 
            {
                if (refWriter != null) 
                {
                    // Closing the writer under processJob's read loop makes its next write fail,
                    // which ends that download through its error path while the partial file stays
                    // on disk for a later resume.
                    refWriter.Close();
                }
            }
            // Called with no ID to ignore, so every backlog ID and every backlog job is written
            // out.
            saveCurrentJobCondition();

            HelperAndroid.logAndroid("resource fetcher thread destroyed");
            if (_coreThread != null && coreThreadStarted) 
            {
                _coreThread.Join();
            }

            // The receiver registered by start below Android P is unregistered here; on newer
            // versions the callback was already disabled above.
            if (HelperAndroid.androidVersion < (int)BuildVersionCodes.P) 
            {
                if (netJalratraNotifier != null) 
                {
                    UnregisterReceiver(netJalratraNotifier);
                }
            }

            return base.OnUnbind(intent);
        }

        // Encrypts both raw config strings with a key derived by hashing a base constant, writes
        // each to a private file named by the SHA-512 of a constant, then builds the live
        // ConfigBase from the plaintext. loadCacheConfig reads the same two files back after a
        // restart.
        public void setConfigDataInterop(string config_data,string market_data)
        {
            MemoryStream msTemp = new MemoryStream(Encoding.UTF8.GetBytes(config_data));
            MemoryStream msEncrypted= HelperCrypto.cryptSystemData(true, msTemp, HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
            byte[] buffer = new byte[msEncrypted.Length];
            // iSize is the count actually read, and only that many bytes are written to the file.
            int iSize= msEncrypted.Read(buffer,0,buffer.Length);
            string szFilenameTarget= HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_RSERVICE_FILENAME_CONFIG);
            // FileCreationMode.Private replaces any earlier file of the same name, so each call
            // keeps only the latest config.
            System.IO.Stream rawOut= OpenFileOutput(szFilenameTarget,FileCreationMode.Private);
            rawOut.Write(buffer,0,iSize);
            rawOut.Flush();
            rawOut.Close();
            msEncrypted.Close();
            msTemp.Close();

            msTemp = new MemoryStream(Encoding.UTF8.GetBytes(market_data));
            msEncrypted		= HelperCrypto.cryptSystemData(true, msTemp, HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
		    buffer 		= new byte[msEncrypted.Length];
		    iSize=msEncrypted.Read(buffer,0,buffer.Length);
		    // Second file, named from the market-config constant, holds the market data in the
		    // same format.
		    szFilenameTarget	= HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_RSERVICE_FILENAME_CONFIG_MARKET);
		    rawOut=OpenFileOutput(szFilenameTarget,FileCreationMode.Private);
		    rawOut.Write(buffer,0,iSize);
		    rawOut.Flush();
            rawOut.Close();
            msEncrypted.Close();
            msTemp.Close();

            HelperAndroid.logAndroid("resource fetcher config data coming");

            if (config != null)
            {
                config = null;
            }

            // Built from the plaintext arguments, not from the encrypted copies just written.
            config = new ConfigBase(config_data,market_data);

            HelperAndroid.logAndroid("resource fetcher config data created");
        }

        // Restores config from the two encrypted files only when both exist; any failure during
        // read, decryption or parsing is logged and config is left as it was, possibly null.
        private void loadCacheConfig()
        {
            // The existence checks rely on this folder being the same directory that
            // OpenFileOutput and OpenFileInput use.
            string szFolderCache= System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string szFilenameTargetConfig= HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_RSERVICE_FILENAME_CONFIG);
            string szFilenameTargetMarketConfig= HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_RSERVICE_FILENAME_CONFIG_MARKET);
		    Java.IO.File fileConfig = new Java.IO.File(szFolderCache, szFilenameTargetConfig);
		    Java.IO.File fileConfigMarket = new Java.IO.File(szFolderCache, szFilenameTargetMarketConfig);

            if(fileConfig.Exists() && fileConfigMarket.Exists())
            {
                HelperGeneral.log("resource fetcher config data READY FOR LOADING");
                try
                {
                    System.IO.Stream rawIn= OpenFileInput(szFilenameTargetConfig);
                    MemoryStream msDecrypted= HelperCrypto.cryptSystemData(false,rawIn,HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    byte[] buffer = new byte[msDecrypted.Length];
                    msDecrypted.Read(buffer,0,buffer.Length);
                    msDecrypted.Close();
                    string szDataConfig= Encoding.UTF8.GetString(buffer);
                    rawIn= OpenFileInput(szFilenameTargetMarketConfig);
                    msDecrypted= HelperCrypto.cryptSystemData(false,rawIn,HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    buffer = new byte[msDecrypted.Length];
                    msDecrypted.Read(buffer,0,buffer.Length);
                    msDecrypted.Close();
                    string szDataMarketConfig= Encoding.UTF8.GetString(buffer);

                    HelperGeneral.log("resource fetcher config data coming");
                    // Built into a temporary first, so a parse failure leaves the previous config
                    // in place.
                    ConfigBase configTemp= new ConfigBase(szDataConfig,szDataMarketConfig);
                    if(config!=null)
                    {
                        config=null;
                    }
                    config=configTemp;

                    HelperGeneral.log("resource fetcher config data created");
                    HelperAndroid.logAndroid("resource fetcher config data created OK");
                }
                catch(Exception ex)
                {
                    HelperAndroid.logAndroid("resource fetcher config data created Error : " + ex.Message + " => " + ex.StackTrace);
                }
            }
        }

        // Each start request calls start, which does its work only once; Sticky asks Android to
        // recreate the service after killing it.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            HelperGeneral.log("market resource fetcher service started");
            HelperAndroid.logAndroid("market resource fetcher service started : " + (coreThreadStarted ? "thread already started" : "thread NOT started"));
            start();
            return StartCommandResult.Sticky;
        }

        // The thread is created but not started here; service mode is the default, so queued jobs
        // come from the backlog until the app posts one.
        public EduMarketResourceFetcher()
        {
            _currentContentID = "";
            _currentPageIDProcessor = -1;

            // Bound to PerformRun now and started once by start.
            _coreThread = new Thread(PerformRun);
            jobLock = new Object();
            jobMap = new Dictionary<string, EduResourceJob>();
            jobData = new AsyncProducerConsumerQueue<string>();

            jobMapService = new Dictionary<string, EduResourceJob>();
            jobDataService = new List<string>();

            currentJob = null;

            mainActivityAlive = false;
            playerActivityAlive = false;
            currentWorkInServiceArea = true;

            flagHasDratalinInet = false;
        }

        // Order matters: config is loaded before the saved state, because loading the state may
        // queue the first backlog job, and loadOneJobDataCache logs config fields. IDs queued
        // before the thread starts simply wait in jobData.
        public void start()
        {
            // Prevents a second Thread.Start when OnStartCommand is called again.
            if (coreThreadStarted == false) 
            {
                loadCacheConfig();
                loadLastJobCondition();
                
                if(HelperAndroid.androidVersion<(int)BuildVersionCodes.P)
                {
                    // Below Android P connectivity changes arrive through this broadcast receiver
                    // instead of the network callback that OnBind registers.
                    IntentFilter networkFilter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
                    netJalratraNotifier = new EduMarketNotifier();
                    netJalratraNotifier.DratalinConnectionStatusChanged += notifyInetDratalinIsAlive;
                    RegisterReceiver(netJalratraNotifier, networkFilter);
                }

                _coreThread.Start();
            }

            HelperAndroid.logAndroid("resource fetcher service thread started");
        }

        // Writes the backlog as {"jobData":[ids],"jobMap":{id:job}} to an encrypted private file.
        // A non-empty ignoreCurrentDownloadUID leaves that ID out of jobData only; for example
        // jobDataService ["a","b"] with "a" ignored writes ["b"], while jobMap still includes any
        // job stored under "a".
        private void saveCurrentJobCondition(string ignoreCurrentDownloadUID="")
        {
            HelperAndroid.logAndroid("res fetcher thread save last session data A");

            lock (jobLock) 
            {
                JArray jaJob = new JArray();

                foreach(string szJobID in jobDataService.AsEnumerable())
                {
                    if(ignoreCurrentDownloadUID!="")
                    {
                        if(szJobID!=ignoreCurrentDownloadUID)
                        {
                            jaJob.Add(szJobID);
                        }
                    }
                    else
                    {
                        // Only logged when no ID is ignored; the filtered branch adds IDs without
                        // logging.
                        HelperAndroid.logAndroid("res fetcher thread save last session data A:" + szJobID);
                        jaJob.Add(szJobID);
                    }
                }

                JObject joJobMap = new JObject();
                foreach(string szJobID in jobMapService.Keys)
                {
                    HelperAndroid.logAndroid("res fetcher thread save last session data B :" + szJobID);
                    // Each job serializes itself to JSON text, which is parsed back into a token
                    // so it nests as an object and not as a quoted string.
                    JToken jtData= JToken.Parse(jobMapService[szJobID].getSerializedData());
                    joJobMap[szJobID]=jtData;
                }

                HelperAndroid.logAndroid("downoader thread save last session data C");

                JObject savedState = new JObject();
                savedState["jobData"] = jaJob;
                savedState["jobMap"] = joJobMap;

                HelperAndroid.logAndroid("data resource fetcher android for saving : " + savedState.ToString());

                MemoryStream msTemp = new MemoryStream(Encoding.UTF8.GetBytes(savedState.ToString()));
                MemoryStream msEncrypted = HelperCrypto.cryptSystemData(true,msTemp,HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                
                byte[] buffer = new byte[msEncrypted.Length];
                int iSize= msEncrypted.Read(buffer,0,buffer.Length);
                // File name is the SHA-512 of a constant, the same name loadLastJobCondition looks
                // for.
                string szFilenameTarget= HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_RSERVICE_FILENAME_BASE);
                System.IO.Stream rawOut = OpenFileOutput(szFilenameTarget, FileCreationMode.Private);
                rawOut.Write(buffer, 0, iSize);
                rawOut.Flush();
                rawOut.Close();
                msEncrypted.Close();
                msTemp.Close();
            }
        }

        // Reverses saveCurrentJobCondition and merges the result into the current collections: map
        // entries overwrite by key, while IDs are appended to jobDataService without a duplicate
        // check. A missing file does nothing, and any read, decryption or parse error is ignored,
        // keeping whatever was merged before the error.
        private void loadLastJobCondition()
        {
            string szFolderCache= System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string szFilenameTarget= HelperCrypto.hashSHA512(HelperGeneral.APPLICATION_CACHE_RSERVICE_FILENAME_BASE);
            Java.IO.File cacheFile= new Java.IO.File(szFolderCache,szFilenameTarget);

            if(cacheFile.Exists())
            {
                try
                {
                    System.IO.Stream rawIn= OpenFileInput(szFilenameTarget);
                    MemoryStream msDecrypted= HelperCrypto.cryptSystemData(false,rawIn,HelperCrypto.hashSHA1(HelperGeneral.CRYPT_INTERNAL_SYSTEM_PWD_BASE));
                    byte[] rawData= new byte[msDecrypted.Length];
                    msDecrypted.Read(rawData,0,rawData.Length);
                    msDecrypted.Close();

                    HelperAndroid.logAndroid("data res fetcher for loading : " + Encoding.UTF8.GetString(rawData));

                    JObject savedState = JObject.Parse(Encoding.UTF8.GetString(rawData));
                    // Both keys must exist; a file without them throws into the empty catch and
                    // nothing more is loaded.
                    JArray jaDataJob = savedState["jobData"].Value<JArray>();
                    JObject joMapJob = savedState["jobMap"].Value<JObject>();

                    lock(jobLock)
                    {
                        HelperAndroid.logAndroid("resource load job map counter " + joMapJob.Children().Count().ToString());
                        foreach(JProperty jProp in joMapJob.Properties())
                        {
                            EduResourceJob savedJob = new EduResourceJob(jProp.Value.ToString());
                            HelperAndroid.logAndroid("resource load job map data : content id=" + savedJob.currentContentID + ",page index=" + savedJob.currentPageIndex.ToString() + ",unique id=" + savedJob.uniqueID + ",target id=" + savedJob.targetID + ",res name=" + savedJob.resourceName + ",min widget version=" + savedJob.minWidgetVersion.ToString() + ",extract flag=" + (savedJob.extractOnlyAVData ? "YES" : "NO") + ",tipe=" + savedJob.tipe);	
                            jobMapService[jProp.Name]=savedJob;
                        }

                        for(int i=0;i<jaDataJob.Count;i++)
                        {
                            HelperAndroid.logAndroid("resource load job data :" + jaDataJob[i].ToString());
                            jobDataService.Add(jaDataJob[i].ToString());
                        }

                        HelperAndroid.logAndroid("resource load job from cache FINAL");

                        HelperAndroid.logAndroid("resource load job from cache completed A");

                        // Only the head of the backlog is queued; the rest follow one at a time as
                        // PerformRun finishes jobs or network notifications arrive.
                        if (jobDataService.Count > 0) 
                        {
                            // Queued from the thread pool instead of inline, so the caller returns
                            // while still holding jobLock.
                            ThreadPool.QueueUserWorkItem((Object o) => {
                                loadOneJobDataCache(jobDataService[0]);
                            } );
                        }

                        HelperAndroid.logAndroid("resource load job from cache completed B");
                    }
                }
                catch(Exception)
                {

                }
            }


        }

        // Switches to service mode only when the main activity is not alive; while it is alive the
        // mode stays as it is, so PerformRun may look the ID up in jobMap and skip it. The enqueue
        // is not awaited.
        private void loadOneJobDataCache(string jobUID)
        {
            if (mainActivityAlive == false) 
            {
                currentWorkInServiceArea = true;
            }

            HelperAndroid.logAndroid("res fetcher add job single cache : " + jobUID + " , config mid=" + config.midEdu + " , config account=" + config.accountEdu + ", dynamic id server=" + config.edumarketConfig.dynamicServerID);
            jobData.EnqueueAsync(jobUID);
        }

        // Loops forever, taking one job UID at a time. The thread has no synchronization context,
        // so code after the first await may go on running on thread-pool threads rather than on
        // _coreThread.
        private async void PerformRun()
        {
            // Flag set here, not in start, so it becomes true only once the thread has actually
            // begun running.
            coreThreadStarted = true;
            while (true) 
            {
                string jobUID = await jobData.DequeueAsync();
                bool hasJobToRun = false;

                HelperAndroid.logAndroid("res fetcher thread work : " + jobUID + " --- " + (currentWorkInServiceArea ? "IN SERVICE" : "IN APP"));

                lock(jobLock)
                {
                    // In service mode any ID present in the backlog map runs. Its flags are reset
                    // so earlier results do not leak into this attempt.
                    if (currentWorkInServiceArea) 
                    {
                        if (jobMapService.ContainsKey(jobUID)) 
                        {
                             jobMapService.TryGetValue(jobUID, out currentJob);
                            currentJob.mustDropJob = false;
                            currentJob.completedSuccess = false;
                            hasJobToRun = true;
                        }
                    }
                    else 
                    {
                        // In app mode the job also needs the same content and page as the player.
                        // For example, with the player on content "c1" page 3, a job posted for
                        // "c1" page 2 is skipped and stays in jobMap until it is cleared or posted
                        // again.
                        if (jobMap.ContainsKey(jobUID)) 
                        {
                            jobMap.TryGetValue(jobUID, out currentJob);
                            currentJob.mustDropJob = false;
                            currentJob.completedSuccess = false;
                            hasJobToRun = true;
                            if (currentContentID != currentJob.currentContentID || currentPageIDProcessor != currentJob.currentPageIndex) 
                            {
                                currentJob = null;     
                                hasJobToRun = false;
                            }
                        }
                    }
                }

                if (hasJobToRun == true) 
                {
                    bool flagQueueAgain = false;
                    try 
                    {
                        HelperAndroid.logAndroid("res fetcher do work : " + currentJob.resourceName);

                        // processJob either throws or returns; any return counts as completion,
                        // and its true result only decides whether the ready message is sent.
                        bool jobResult = await processJob();
                        currentJob.completedSuccess = true;
                        HelperAndroid.logAndroid("res fetcher do work FINISH : " + currentJob.resourceName);
                        if (jobResult)
                        {
                            HelperGeneral.log("Download ops OK :" + currentJob.resourceName + " , now sending BUS message");
                            // Ready message parts are the ready marker, the job type and the job's
                            // uniqueID.
                            serviceSendMessageBus(HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER,new List<string>() {HelperCommProtocol.MESSAGE_BUS_DATA_RESOURCE_READY,currentJob.tipe,currentJob.uniqueID});
                        }
                    }
                    catch (Exception E) 
                    {
                        HelperGeneral.log("Download ops failed for :" + currentJob.resourceName + " ==> " + E.Message);
                        HelperAndroid.logAndroid("Download ops failed for :" + currentJob.resourceName + " ==> " + E.Message);
                        // A job no longer relevant is marked for dropping; a relevant one is
                        // queued again only while the player activity is alive, otherwise it stays
                        // in its map without being queued.
                        if (isJobStillRelevant() == false) 
                        {
                            currentJob.mustDropJob = true;
                        }

                        if (currentJob.mustDropJob == false) 
                        {
                            if (playerActivityAlive == true) 
                            {
                                flagQueueAgain = true;
                            }
                        }
                    }

                    // Requeued before the cleanup below; the cleanup leaves this job's entries
                    // alone because neither completedSuccess nor mustDropJob is set.
                    if (flagQueueAgain == true) 
                    {
                        await jobData.EnqueueAsync(jobUID);
                    }

                    // Cleanup of finished or dropped jobs: success removes the job from the
                    // backlog and from jobMap; a drop always removes it from jobMap but removes it
                    // from the backlog only in service mode, so an app-mode job canceled by a page
                    // change stays in the backlog.
                    lock(jobLock)
                    {
                        if (currentJob != null) 
                        {
                            if (currentJob.completedSuccess || currentJob.mustDropJob) 
                            {
                                if (currentJob.completedSuccess) 
                                {
                                    if (jobDataService.IndexOf(jobUID) >= 0) 
                                    {
                                        jobDataService.Remove(jobUID);
                                    }

                                    if (jobMapService.ContainsKey(jobUID)) 
                                    {
                                        jobMapService[jobUID] = null;
                                        jobMapService.Remove(jobUID);
                                    }
                                }
                                else if (currentWorkInServiceArea == true) 
                                {
                                    if (jobDataService.IndexOf(jobUID) >= 0) 
                                    {
                                        jobDataService.Remove(jobUID);
                                    }

                                    if (jobMapService.ContainsKey(jobUID)) 
                                    {
                                        jobMapService[jobUID] = null;
                                        jobMapService.Remove(jobUID);
                                    }
                                }

                                if (jobMap.ContainsKey(jobUID)) 
                                {
                                    jobMap[jobUID] = null;
                                    jobMap.Remove(jobUID);
                                }

                                // With the player gone, control passes to the backlog and its next
                                // head is queued.
                                if (playerActivityAlive == false) 
                                {
                                    HelperAndroid.logAndroid("Download res fetcher add more resource after COMPLETe");
                                    currentWorkInServiceArea = true;
                                    if (jobDataService.Count > 0) 
                                    {
                                        ThreadPool.QueueUserWorkItem((Object o) => {
                                            loadOneJobDataCache(jobDataService[0]);
                                        });
                                    }
                                }
                            } //working, not complete and not mustDrop
                            else 
                            {
                                // A failed, undropped job with the player gone: the backlog
                                // continues only if the last request reached the server; otherwise
                                // work waits for a network notification.
                                if (playerActivityAlive == false) 
                                {
                                    if (flagHasDratalinInet == true) 
                                    {
                                        HelperAndroid.logAndroid("Download res fetcher add more resource after COMPLETe in B condition");
                                        currentWorkInServiceArea = true;
                                        if (jobDataService.Count > 0) 
                                        {
                                            ThreadPool.QueueUserWorkItem((Object o) => {
                                                loadOneJobDataCache(jobDataService[0]);                                        
                                            } );
                                        }
                                    }
                                }
                            }
                            // Releasing currentJob marks the service idle for
                            // notifyInetDratalinIsAlive.
                            socket = null;
                            currentJob = null;
                        }
                    }

                    HelperAndroid.logAndroid("Download res fetcher one loop ended");
                    jobUID = null;
                }
            }
        }

        // Decides whether the current job may continue. With both activities alive, only an
        // app-mode job whose content and page match the player's stays relevant. With either
        // activity gone, only service-mode work stays relevant. For example, if the player closes
        // during an app-mode download, this returns false and processJob throws, after which
        // PerformRun drops the job.
        private bool isJobStillRelevant()
        {
            if (currentJob == null) 
            {
                return false;
            }

            if (mainActivityAlive && playerActivityAlive) 
            {
                if (currentWorkInServiceArea == true) 
                {
                    return false;
                }

                if (currentContentID == currentJob.currentContentID && currentPageIDProcessor == currentJob.currentPageIndex) 
                {
                    return true;
                }
                return false;
            }

            if (currentWorkInServiceArea == true) 
            {
                return true;
            }

            return false;
        }

        // Updates the player's content and page; an in-flight app-mode job for another page fails
        // its next relevance check and is canceled.
        public void changeSystemParameter(string contentId,int pageID)
        {
            currentContentID = contentId;
            currentPageIDProcessor = pageID;
        }


        // Files a job in both sets of bookkeeping: jobMap for this session, and the backlog so it
        // can still run after the app goes away. Both copies take the current content and page at
        // posting time, and the call switches the service into app mode. The enqueue is not
        // awaited.
        public void postNewJob(string uniqueID,string tipe,string targetID,string resourceName,int minWidgetVersion=0,bool extractOnlyAVData=false)
        {
            // The UID is built by EduResourceJob.getUID from the type, target, resource name and
            // unique ID, so posting the same resource twice maps to one key.
            string jobUID = EduResourceJob.getUID(tipe,targetID,resourceName,uniqueID);
            lock(jobLock)
            {
                currentWorkInServiceArea = false;
                if (jobMap.ContainsKey(jobUID) == true) 
                {
                    // An existing session job is only queued again and keeps its original content
                    // and page.
                    jobData.EnqueueAsync(jobUID);
                }
                else 
                {
                    EduResourceJob myJob= new EduResourceJob(currentContentID,currentPageIDProcessor,uniqueID,tipe,targetID,resourceName,minWidgetVersion,extractOnlyAVData);
                    HelperGeneral.log("Post new resource download job : " + resourceName + " :: " + extractOnlyAVData.ToString());
                    jobMap[jobUID] = myJob;
                    jobData.EnqueueAsync(jobUID);
                }

                if (jobMapService.ContainsKey(jobUID) == true) 
                {
                    // An existing backlog job is kept as it was; only its ID is appended again if
                    // it had left the list.
                    if (jobDataService.IndexOf(jobUID) < 0) 
                    {
                        jobDataService.Add(jobUID);
                    }
                }
                else 
                {
                    EduResourceJob myJob= new EduResourceJob(currentContentID,currentPageIDProcessor,uniqueID,tipe,targetID,resourceName,minWidgetVersion,extractOnlyAVData);
                    HelperAndroid.logAndroid("Post new resource download job service : " + resourceName + " :: " + extractOnlyAVData.ToString());
                    jobMapService[jobUID] = myJob;
                    jobDataService.Add(jobUID);
                }
            }
        }

        // Downloads the job's file, then for audio and video extracts the entry into an encrypted
        // cache file. The download part skips work when the final file already exists (for a
        // component, at the required version), resumes partial files with a Range header, checks
        // the byte count, and renames the partial file to its final name. It returns true when the
        // download already existed, when a resumed file turned out complete, when a new download
        // finished while the player is still on the job's page, or after any audio or video
        // extraction; otherwise it returns false or throws.
        private async Task<bool> processJob()
        {
            bool result = false;
            bool inetTesterPassed = false;
            long localFileSize = 0;

            Java.IO.File filePackageDir = HelperAndroid.getPackageDirFromStore(currentJob.currentContentID);
            if (currentJob.tipe == EDUMARKET_RESOURCE_COMPONENT) 
            {
                filePackageDir = HelperAndroid.getComponentWidgetDirFromStore();
            }
            // Partial download name; bytes are appended here and the file is renamed to the server
            // name only after the size checks pass.
            Java.IO.File localFileSave = new Java.IO.File(filePackageDir,currentJob.getDLNameLocal());
            Java.IO.File localFileReal = new Java.IO.File(filePackageDir,currentJob.getNameOnServer());

            HelperGeneral.log("Processing resource : " + currentJob.getNameOnServer());
            HelperAndroid.logAndroid("Processing resource : " + currentJob.getNameOnServer());

            // extractOnlyAVData skips the whole download section and goes straight to the
            // relevance check and the extraction.
            if (currentJob.extractOnlyAVData == false) 
            {
                if (!filePackageDir.Exists()) 
                {
                    throw new Exception("System content id path not found");
                }

                if (currentJob.tipe == EDUMARKET_RESOURCE_COMPONENT) 
                {
                    // A component already on disk at the minimum version or above counts as done,
                    // and any leftover partial file is deleted.
                    if (HelperAndroid.getMarketWidgetComponentVersion(localFileReal, currentJob.targetID) >= currentJob.minWidgetVersion) 
                    {
                        currentJob.mustDropJob = false;
                        currentJob.completedSuccess = true;
                        result = true;
                        HelperGeneral.log("download resource WIDGET return due to existence ");

                        if (localFileSave.Exists()) 
                        {
                            localFileSave.Delete();
                        }

                        return result;
                    }
                }
                else 
                {
                    if (localFileReal.Exists()) 
                    {
                        currentJob.mustDropJob = false;
                        currentJob.completedSuccess = true;
                        result = true;
                        HelperGeneral.log("download resource return due to exitence ");

                        if (localFileSave.Exists()) 
                        {
                            localFileSave.Delete();
                        }

                        return result;
                    }
                }

                // Part 1 is an MD5 over the account, the version (component) or content ID, and
                // the machine value; it goes into the URL unencrypted and feeds every key below.
                string dataForCompleteURL1 = "";
                if (currentJob.tipe == EDUMARKET_RESOURCE_COMPONENT) 
                {
                    dataForCompleteURL1 = HelperCrypto.hashMD5(config.accountEdu + currentJob.minWidgetVersion.ToString() + config.midEdu);
                }
                else 
                {
                    dataForCompleteURL1 = HelperCrypto.hashMD5(config.accountEdu + currentJob.currentContentID + config.midEdu);
                }

                string dataForCompleteURL2 = config.midEdu;
                string dataForCompleteURL3 = config.accountEdu;

                string dataForCompleteURL4 = "";
                if (currentJob.tipe == EDUMARKET_RESOURCE_COMPONENT) 
                {
                    dataForCompleteURL4 = currentJob.minWidgetVersion.ToString();
                }
                else 
                {
                    dataForCompleteURL4 = currentJob.currentContentID;
                }
                string dataForCompleteURL5 = currentJob.getNameOnServer();
                string dataForCompleteURL6 = HelperEduStore.MARKET_APP_TYPE_MOBILE.ToString();

                // Each part is encrypted with its own key. Key 1 mixes the two static keys with
                // part 1; key 2 adds the dynamic server ID; key 3 also includes ciphertexts 1 and
                // 2, so those must be produced before it; key 4 uses the version or content ID
                // with the dynamic server ID.
                string encKey1 = HelperCrypto.hashMD5(HelperGeneral.Reverse(HelperEduStore.CLIENT_STATIC_KEY) + HelperEduStore.SERVER_STATIC_KEY + HelperGeneral.Reverse(dataForCompleteURL1));
                CryptoPHP rj256 = new CryptoPHP(encKey1, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                string dataSecEnc1 = rj256.EncryptRJ256(dataForCompleteURL2);

                string encKey2 = HelperGeneral.Reverse(HelperCrypto.hashMD5(HelperCrypto.hashMD5(dataForCompleteURL1 + config.edumarketConfig.dynamicServerID) + HelperCrypto.hashMD5(HelperGeneral.Reverse(dataForCompleteURL2 + dataForCompleteURL1))));
                rj256 = new CryptoPHP(encKey2, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                string dataSecEnc2 = rj256.EncryptRJ256(dataForCompleteURL3);

                string encKey3 = HelperCrypto.hashMD5(HelperCrypto.hashMD5(HelperGeneral.Reverse(config.edumarketConfig.dynamicServerID + dataForCompleteURL2 + dataForCompleteURL3)) + HelperCrypto.hashMD5(dataForCompleteURL1) + dataSecEnc1 + dataSecEnc2);
                string encKey4 = "";
                if (currentJob.tipe == EDUMARKET_RESOURCE_COMPONENT) 
                {
                    encKey4 = HelperCrypto.hashMD5(currentJob.minWidgetVersion.ToString() + HelperGeneral.Reverse(config.edumarketConfig.dynamicServerID));
                }
                else 
                {
                    encKey4 = HelperCrypto.hashMD5(currentJob.currentContentID + HelperGeneral.Reverse(config.edumarketConfig.dynamicServerID));
                }
                rj256 = new CryptoPHP(encKey3, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                string dataSecEnc3 = rj256.EncryptRJ256(dataForCompleteURL4);

                rj256 = new CryptoPHP(encKey4, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                string dataSecEnc4 = rj256.EncryptRJ256(dataForCompleteURL5);

                string completedUrlForGettingresource = "";
                if (currentJob.tipe == EDUMARKET_RESOURCE_COMPONENT) 
                {
                    completedUrlForGettingresource = HelperWebEduPattern.FENDAZA_MARKET_DOWNLOAD_WIDGET_RESOURCE;
                }
                else 
                {
                    completedUrlForGettingresource = HelperWebEduPattern.FENDAZA_MARKET_DOWNLOAD_ITEM;
                }

                // Final URL is the base pattern followed by six HTTP-encoded segments separated by
                // slashes: the hash, the four ciphertexts and the app type.
                completedUrlForGettingresource = completedUrlForGettingresource
                        + HelperHTTP.encodeHTTPRequest(dataForCompleteURL1) + "/"
                        + HelperHTTP.encodeHTTPRequest(dataSecEnc1) + "/"
                        + HelperHTTP.encodeHTTPRequest(dataSecEnc2) + "/"
                        + HelperHTTP.encodeHTTPRequest(dataSecEnc3) + "/"
                        + HelperHTTP.encodeHTTPRequest(dataSecEnc4) + "/"
                        + HelperHTTP.encodeHTTPRequest(dataForCompleteURL6);

                HelperGeneral.log("download file : data1 : " + dataForCompleteURL1);
                HelperGeneral.log("download file : data2 : " + dataSecEnc1);
                HelperGeneral.log("download file : data3 : " + dataSecEnc2);
                HelperGeneral.log("download file : data4 : " + dataSecEnc3);
                HelperGeneral.log("download file : data5 : " + dataSecEnc4);

                HelperGeneral.log("download resource URL : " + completedUrlForGettingresource);

                bool targetFileAlreadyExist = false;
		        // Progress restarts from zero on each attempt, so the first percentage reached is
		        // broadcast again.
		        currentJob.job_percentage_recorder	= 0;

                if (HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false) 
                {
                    // Non-secure mode appends fresh parameters to the URL here and checks the
                    // reply header after the response arrives.
                    nsec = new NonSecureProtocolSystem(HelperGeneral.DRATALIN_NON_HTTPS_PROTOCOL_GET,false);
                    if (nsec.initError) 
                    {
                        throw new Exception("Non secure protocol error : init system");
                    }
                    completedUrlForGettingresource += nsec.paramSectionGetFresh;
                }

                socket = new EduHTTPClient(completedUrlForGettingresource, HelperHTTP.FENDAZA_SERVER_TIMEOUT_SOCKET);

                HelperAndroid.logAndroid("res fetcher process job : " + currentJob.uniqueID + " , config mid=" + config.midEdu + " , config account=" + config.accountEdu + ", dynamic id server=" + config.edumarketConfig.dynamicServerID);

                long? headerSize;
                // Resuming: with 40000 bytes already saved, jobSize starts at 40000 and a bytes
                // Range header from that offset is added to the request.
                if (localFileSave.Exists())
                {
                    targetFileAlreadyExist = true;
                    localFileSize = localFileSave.Length();
                    if (localFileSize > 0)
                    {
                        currentJob.jobSize = localFileSize;
                        socket.addRangeHeader("bytes", localFileSize);
                    }
                }

                // Relevance is checked before the request and again after the headers, so a page
                // change cancels the job before any body is read.
                if (isJobStillRelevant() == false)
                {
                    throw new Exception("Job is irrelevant");
                }

                // Tells "no response at all" apart from "response with a bad status": only the
                // first clears flagHasDratalinInet, which PerformRun uses to hold off the backlog.
                inetTesterPassed = false;
                System.Net.HttpStatusCode netStatusCode;
                try 
                {
                    netStatusCode = await socket.getAsync(System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
                    inetTesterPassed = true;
                    flagHasDratalinInet = true;
                    // Only 200 OK and 206 Partial Content let the body be read.
                    if (netStatusCode != HttpStatusCode.PartialContent && netStatusCode != HttpStatusCode.OK) 
                    {
                        socket.Dispose();
                        throw new Exception("Protocol error (" + currentJob.resourceName + ") - " + netStatusCode.ToString());
                    }
                }
                catch (Exception Ex) 
                {
                    if (inetTesterPassed == false) 
                    {
                        flagHasDratalinInet = false;	
                    }
                    // Rethrown with only the message, so the original stack trace is not kept.
                    throw new Exception(Ex.Message);
                }

                if ((HelperGeneral.DRATALIN_SERVER_USES_SECURE_PROTOCOL == false)
                    && nsec.validateReplyHeaderData(socket.getSpecificHeaderFieldValue(HelperGeneral.DRATALIN_NON_HTTPS_REPLY_HEADER_KEY)) == false) 
                {
                    throw new Exception("Non secure protocol error: init system");
                }

                // For a resumed request this is the length of the remaining part, not of the whole
                // file.
                headerSize = socket.getResponseSize();

                if (isJobStillRelevant() == false)
                {
                    throw new Exception("Job is irrelevant");
                }

                if (localFileSave.Exists() && localFileSize > 0) 
                {
                    // A resumed request with no remaining size is taken to mean the partial file
                    // is already complete, and it is renamed into place.
                    if (headerSize == null || headerSize.Value <= 0) 
                    {
                        currentJob.mustDropJob = false;
                        currentJob.completedSuccess = true;
                        result = true;
                        HelperAndroid.logAndroid("download resource BREAK due to completion of the file : " + currentJob.resourceName + " headerSize.Value=" + headerSize.ToString() + " , localFileSize=" + localFileSize.ToString());	
                        localFileSave.RenameTo(localFileReal);
                        return result;
                    }
                }

                HelperGeneral.log("download resource header size : " + headerSize.ToString());

                if (headerSize != null) 
                {
                    // Total size is the bytes on disk plus the reported remainder, for example
                    // 40000 + 60000 = 100000.
                    currentJob.jobSize += headerSize.Value;
                }

                System.IO.Stream streamInput = await socket.ReadAsStreamAsync();
                HelperGeneral.log("Processing resource : " + currentJob.getNameOnServer() + " ==> start reading stream");
                FileOutputStream rawSave = null;
                try 
                {
                    /////// generat local save 
                    if (localFileSave.Exists()) 
                    {
                        // Append mode continues the partial file, and the bytes already on disk
                        // count toward progress.
                        rawSave = new FileOutputStream(localFileSave, true);
                        currentJob.jobByteCompleted += localFileSize;
                    }
                    else 
                    {
                        rawSave = new FileOutputStream(localFileSave);
                    }

                    // Exposed so OnUnbind can close this stream and stop the write loop.
                    refWriter = rawSave;
                    
                    int count = 0;
                    byte[] data = new byte[HelperStreamByte.BUFFER_SIZE_OPERATION];

                    // Relevance is checked before and after every buffer write, so a cancel takes
                    // effect within one buffer.
                    do
                    {
                        count = streamInput.Read(data,0,data.Length);

                        if (count <= 0) 
                        {
                            break;
                        }

                        if (isJobStillRelevant() == false)
                        {
                            throw new Exception("Job canceled");
                        }

                        rawSave.Write(data, 0, count);

                        if (isJobStillRelevant() == false)
                        {
                            throw new Exception("Job canceled");
                        }

                        // Progress is capped at jobSize, so a body longer than announced cannot
                        // push the count past the total.
                        if ((currentJob.jobByteCompleted + count) <= currentJob.jobSize) 
                        {
                            currentJob.jobByteCompleted += count;
                        }

			            //// send current progress
			            //// DATA PERCENTAGE
                        int newPercentage = (int)((decimal)((double)currentJob.jobByteCompleted / (double)currentJob.jobSize * 100));
			            // Example: 50000 of 100000 bytes gives 50; the clamp keeps the value
			            // within 0 to 100.
			            if (newPercentage < 0) 
                        {
				            newPercentage = 0;
                        }
			            if (newPercentage > 100) 
                        {
				            newPercentage = 100;
                        }

			            // Only a rising percentage is broadcast, so each whole percent is sent at
			            // most once per attempt.
			            if (currentJob.job_percentage_recorder < newPercentage) 
                        {
				            currentJob.job_percentage_recorder = newPercentage;
				            this.serviceSendMessageBus(HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER,new List<string>{HelperCommProtocol.MESSAGE_BUS_DATA_RESOURCE_PROGRESS,currentJob.uniqueID,currentJob.job_percentage_recorder.ToString()});
			            }

		            } while (count > 0);
                }
                catch (Exception Ex) 
                {
                    // Wraps any read or write failure with the resource name; the partial file is
                    // kept, so a later attempt can resume from its length.
                    throw new Exception("Error in single donwload ops - " + currentJob.resourceName + " ::: " + Ex.Message);
                }
                finally 
                {
                    // Runs on success and failure alike, releasing the response stream, the client
                    // and the file handle.
                    streamInput.Close();
                    socket.Dispose();
                    if (rawSave != null) 
                    {
                        rawSave.Close();
                    }
                }

                // Byte count check: a resumed file must equal its earlier length plus the reported
                // remainder, a new file the reported size. A null size makes the comparison
                // unequal, so the file is deleted. Deleting on mismatch makes the next attempt
                // start from zero.
                if (targetFileAlreadyExist == true) 
                {
                    if (localFileSave.Length() != localFileSize + headerSize) 
                    {
                        localFileSave.Delete();
                        throw new Exception("A-Error in single donwload ops size validation");
                    }
                }
                else 
                {
                    if (localFileSave.Length() != headerSize) 
                    {
                        localFileSave.Delete();
                        throw new Exception("B-Error in single donwload ops size validation");
                    }
                }

                HelperGeneral.log("Processing rename from :" + localFileSave.AbsolutePath + " ==> " + localFileReal.AbsolutePath);

                // A component must also reach the minimum version and carry a non-empty manifest
                // before it replaces any older copy under the final name.
                if (currentJob.tipe == EDUMARKET_RESOURCE_COMPONENT) 
                {
                    int iWidgetVersion = HelperAndroid.getMarketWidgetComponentVersion(localFileSave, currentJob.targetID);
                    if (iWidgetVersion < currentJob.minWidgetVersion) 
                    {
                        localFileSave.Delete();
                        throw new Exception("component widget version missmatch - new/old : " + iWidgetVersion.ToString() + " / " + currentJob.minWidgetVersion.ToString());
                    }

                    if (HelperAndroid.getMarketWidgetComponentManifestData(localFileSave, currentJob.targetID).Trim() == "") 
                    {
                        localFileSave.Delete();
                        throw new Exception("component widget version blank manifest detected");	
                    }

                    // The old file is removed first, and a failed removal discards the new
                    // download so both copies never linger.
                    if (localFileReal.Exists()) 
                    {
                        if (localFileReal.Delete() == false) 
                        {
                            localFileSave.Delete();
                            throw new Exception("Component widget download finalization failed - A");
                        }
                    }

                    if (localFileSave.RenameTo(localFileReal) == false) 
                    {
                        localFileSave.Delete();
                        throw new Exception("Component widget download finalization failed - B");
                    }
                }
                else 
                {
                    localFileSave.RenameTo(localFileReal);
                }

                // A new download reports success only if the player is still on the job's content
                // and page.
                if (currentContentID == currentJob.currentContentID && currentPageIDProcessor == currentJob.currentPageIndex) 
                {
                    result = true;
                }
            }

            // Checked again before extraction; a job canceled here keeps its finished file, so the
            // next attempt takes the "already exists" shortcut and goes straight to extraction.
            if (isJobStillRelevant() == false) 
            {
                throw new Exception("Job canceled");
            }

            if (currentJob.tipe != EDUMARKET_RESOURCE_COMPONENT) 
            {
                // Entry path inside the package: the player and content bases, the content ID, the
                // audio or video folder, then the resource name.
                string nameOnContentpackage = HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/" + HelperWebPattern.PATTERN_BASE_BSE_CONTENT + "/" + currentJob.currentContentID + "/" + (currentJob.tipe == EDUMARKET_RESOURCE_AUDIO ? HelperWebPattern.PATTERN_BASE_CONTENT_AUDIO : HelperWebPattern.PATTERN_BASE_CONTENT_VIDEO) + "/" + currentJob.resourceName;
                HelperGeneral.log("Processing extraction process with piece name : " + nameOnContentpackage);
                // A fixed -999 progress value is broadcast before extraction starts, separate from
                // the 0 to 100 download percentages.
                this.serviceSendMessageBus(HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER,new List<string>{HelperCommProtocol.MESSAGE_BUS_DATA_RESOURCE_PROGRESS,currentJob.uniqueID,"-999"});

                Java.IO.File fileActionDirInTemp = HelperAndroid.getActionDirInTemp(this);
                // Cache file names and the encryption key both come from the MD5 of the entry
                // path, so the same resource always maps to the same cache file.
                string hashFilenameJob = HelperCrypto.hashMD5(nameOnContentpackage);
                Java.IO.File fileCacheTempFileExtractedSafeguard = new Java.IO.File(fileActionDirInTemp, HelperGeneral.PPREFIX_RESOURCE_DOWNLOAD_SAFEGUARD + HelperGeneral.CACHE_PREFIX_VERSION_CURRENT + hashFilenameJob);
                Java.IO.File fileCacheTempFileExtracted = new Java.IO.File(fileActionDirInTemp, HelperGeneral.CACHE_PREFIX_VERSION_CURRENT + hashFilenameJob);

                HelperGeneral.log("Processing extraction process cache target : " + fileCacheTempFileExtractedSafeguard.AbsolutePath);
                // Extraction is skipped when a file with the safeguard name already exists.
                if (!fileCacheTempFileExtractedSafeguard.Exists()) 
                {
                    HelperGeneral.log("perform resoruce extract on : " + nameOnContentpackage);
                    ZipFile sourceZip = null;
                    try 
                    {
                        // The source is the downloaded package, opened with a per-content password
                        // and read by resource name, or failing that the app's OBB file, opened
                        // with the deploy password and read by full entry path.
                        if (localFileReal.Exists()) 
                        {
                            sourceZip = new ZipFile(localFileReal.AbsolutePath);
                            sourceZip.Password = HelperAndroid.getPasswordForStoreContentResource(currentJob.currentContentID, currentJob.resourceName);

                            if (sourceZip.FindEntry(currentJob.resourceName, true) < 0) 
                            {
                                throw new Exception("Data market not exist : " + currentJob.resourceName);
                            }

                            ZipEntry entryToExtract = sourceZip.GetEntry(currentJob.resourceName);

                            // Data is written under the safeguard name and renamed only after the
                            // encrypted stream closes, so the final name appears only for a fully
                            // written file.
                            using (FileStream dest = System.IO.File.Create(fileCacheTempFileExtractedSafeguard.AbsolutePath)) 
                            {
                                System.IO.Stream inputSourceStream = sourceZip.GetInputStream(entryToExtract);
                                // XtsStream encrypts the copy with a key from the SHA-1 of a salt
                                // and the path hash; anything reading the cache needs the same
                                // derivation.
                                using(XtsStream encryptedFile = new XtsStream(dest,HelperCrypto.hashSHA1(HelperStreamByte.AV_DATA_ENCRYPTED_SALT + hashFilenameJob)))
                                {
                                    int i = 0;
                                    byte[] buf = new byte[HelperStreamByte.BUFFER_SIZE_OPERATION];
                                    do
                                    {
                                        i = inputSourceStream.Read(buf,0,buf.Length);
                                        if(i>0)
                                        {
                                            encryptedFile.Write(buf,0,i);
                                        }
                                    }while(i>0);
                                }
                            }
                        }
                        else 
                        {
                            sourceZip = new ZipFile(HelperAndroid.getObbFileObject(this).AbsolutePath);
                            sourceZip.Password = HelperAndroid.DEPLOY_OBB_PASSWORD;

                            if (sourceZip.FindEntry(nameOnContentpackage, true) < 0) 
                            {
                                throw new Exception("Data obb not exist:" + nameOnContentpackage);
                            }

                            ZipEntry entryToExtract = sourceZip.GetEntry(nameOnContentpackage);

                            using (FileStream dest = System.IO.File.Create(fileCacheTempFileExtractedSafeguard.AbsolutePath)) 
                            {
                                System.IO.Stream inputSourceStream = sourceZip.GetInputStream(entryToExtract);
                                using(XtsStream encryptedFile = new XtsStream(dest,HelperCrypto.hashSHA1(HelperStreamByte.AV_DATA_ENCRYPTED_SALT + hashFilenameJob)))
                                {
                                    int i = 0;
                                    byte[] buf = new byte[HelperStreamByte.BUFFER_SIZE_OPERATION];
                                    do
                                    {
                                        i = inputSourceStream.Read(buf,0,buf.Length);
                                        if(i>0)
                                        {
                                            encryptedFile.Write(buf,0,i);
                                        }
                                    }while(i>0);
                                }
                            }
                        }

                        if (fileCacheTempFileExtractedSafeguard.RenameTo(fileCacheTempFileExtracted) == false) 
                        {
                            throw new Exception("Renamer ops failed");
                        }
                    }
                    catch (Exception E) 
                    {
                        // Extraction failures drop the job so it is not queued again, and the
                        // incomplete cache file is removed.
                        currentJob.mustDropJob = true;
                        if (fileCacheTempFileExtractedSafeguard.Exists()) 
                        {
                            fileCacheTempFileExtractedSafeguard.Delete();
                        }
                        throw new Exception("Extraction error : " + E.Message);
                    }
                    finally 
                    {
                        if (sourceZip != null) 
                        {
                            sourceZip.Close();
                        }
                    }
                }
                // Audio and video end as success after extraction, even when the download step
                // returned false.
                result = true;
                HelperGeneral.log("perform resoruce extract COMPLETED : " + nameOnContentpackage);
            }
            return result;
        }

        // An empty ID clears the backlog and session collections but not the async queue; IDs
        // still queued then find no job and are skipped by PerformRun. A content ID removes only
        // that content's audio and video jobs, leaving components.
        public void clearAllQueue(string specificID="") 
        {
            if (string.IsNullOrEmpty(specificID)) 
            {
                lock(jobLock)
                {
                    jobDataService.Clear();
                    jobMapService.Clear();
                    jobMap.Clear();
                }
            }
            else //CLEAR RESOURCE IN CURRENT CONTENTID ONLY
            {
                lock(jobLock)
                {
                    // Keys are collected first and removed afterwards, because a Dictionary cannot
                    // be changed while its keys are being enumerated.
                    List<string> removeList = new List<string>();
                    foreach(string szKey in jobMapService.Keys)
                    {
                        EduResourceJob job= jobMapService[szKey];
                        if(job!=null)
                        {
                            if(job.tipe!=EDUMARKET_RESOURCE_COMPONENT && job.currentContentID==specificID)
                            {
                                // Clears only the local variable; the map entry itself goes away
                                // in the removal loop below.
                                job=null;
                                removeList.Add(szKey);
                            }
                        }
                    }

                    foreach(string szKey in jobMap.Keys)
                    {
                        EduResourceJob job= jobMap[szKey];
                        if(job!=null)
                        {
                            if(job.tipe!=EDUMARKET_RESOURCE_COMPONENT && job.currentContentID==specificID)
                            {
                                job=null;
                                if(removeList.IndexOf(szKey)<0)
                                {
                                    removeList.Add(szKey);
                                }
                            }
                        }
                    }

                    foreach(string szKey in removeList.AsEnumerable())
                    {
                        if(jobMapService.ContainsKey(szKey))
                        {
                            jobMapService.Remove(szKey);
                        }

                        if(jobMap.ContainsKey(szKey))
                        {
                            jobMap.Remove(szKey);
                        }

                        if(jobDataService.IndexOf(szKey)>=0)
                        {
                            jobDataService.Remove(szKey);
                        }
                    }

                }
            }
        }

        // Called by the app; marks the main activity alive and records whether the player is,
        // which enables broadcasts only when both are true.
        public void notifyMainActivityIsAlive(bool playerLive) 
        {
            mainActivityAlive = true;
            playerActivityAlive = playerLive;
        }

        // Sends nothing unless both activities are alive. Parts are joined with the caret, for
        // example "a","b","c" give "a^b^c"; an empty first part leaves the joined text empty, so
        // "", "x" give "x" with no separator.
        private void serviceSendMessageBus(string targetID, List<string> data)
        {
            if (mainActivityAlive && playerActivityAlive)
            {
                Intent intent = new Intent(RESOURCE_FETCHER_SERVICE_SEND_DATA);
                // Other targets get no type extra, only the data.
                if (targetID == HelperCommProtocol.MESSAGE_BUS_ID_TO_PLAYER) 
                {
                    intent.PutExtra(RESOURCE_FETCHER_MSG_BROADCAST_TYPE, RESOURCE_FETCHER_MSG_BROADCAST_TYPE_SEND_BUS_DATA_FOR_PLAYER);
                }
                string sb= "";
                foreach(string s in data.AsEnumerable())
                {
                    if(sb=="")
                    {
                        sb=s;
                    }
                    else
                    {
                        sb+=RESOURCE_FETCHER_MSG_BROADCAST_SEPARATOR+s;
                    }
                }
                intent.PutExtra(RESOURCE_FETCHER_MSG_BROADCAST_DATA, sb);
                SendBroadcast(intent);
                HelperAndroid.logAndroid("send bus message to " + targetID + " ==> " + sb);
            }
        }

        // Runs on each connectivity notification. When idle and the player is not active, it
        // switches to service mode and queues the head of the backlog; it reads the collections
        // without taking jobLock.
        public void notifyInetDratalinIsAlive(object sender, EventArgs e)
        {
            HelperAndroid.logAndroid("RES FETCHER GET INET NOTIFICATION ALIVE => " + (currentJob == null ? "CURRENT NULL" : "WE ARE WORKING"));
            if (currentJob == null && !playerActivityAlive) 
            {
                HelperAndroid.logAndroid("Res fetcher add from inet alive mode");
                currentWorkInServiceArea = true;
                if (jobDataService.Count > 0) 
                {
                    ThreadPool.QueueUserWorkItem((Object o) => {
                        loadOneJobDataCache(jobDataService[0]);
                    } );
                }
            }
        }
    }
}
