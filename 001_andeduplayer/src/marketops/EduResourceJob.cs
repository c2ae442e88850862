/*
 * Describes one resource download job and carries its progress. The identity fields are fixed at
 * construction, either from parameters or from JSON written by getSerializedData. The drop,
 * success, byte-count and percentage fields are set from outside as the job runs. The static UID
 * helpers join fields into keys, getDLNameLocal turns the full key into a local file name, and
 * getNameOnServer picks the remote name by resource type.
 */
using Android.App;
using Android.Content;
using Android.OS;
using static and_eduplayer.HelperAndroid;
using HelperZone;
using Android.Runtime;
using Debug = System.Diagnostics.Debug;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;

namespace and_eduplayer.marketops
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class EduResourceJob
    {
        string _uniqueID;
        string _tipe;
        string _targetID;
        string _resourceName;

        string _currentContentID;
        int _currentPageIndex;
        int _minWidgetVersion;

        bool _mustDropJob;
        bool _completedSuccess;

        long _jobByteCompleted;
        long _jobSize;
        int _job_percentage_recorder;
        bool _extractOnlyAVData;
        public bool extractOnlyAVData
        {
            get { return _extractOnlyAVData; }
        }

        public string uniqueID
        {
            get { return _uniqueID; }
        }
        public string tipe
        {
            get { return _tipe; }
        }
        public string targetID
        {
            get { return _targetID; }
        }
        public string resourceName
        {
            get { return _resourceName; }
        }        
        public string currentContentID
        {
            get { return _currentContentID; }
        }
        public int currentPageIndex
        {
            get { return _currentPageIndex; }
        }
        public int minWidgetVersion
        {
            get { return _minWidgetVersion; }
        }

        /// <summary>
        /// These flags and counters can be written so outside code can mark a job to drop or as
        /// finished and record its progress. None of them is serialized.
        /// </summary>
        public bool mustDropJob
        {
            get { return _mustDropJob; }
            set { _mustDropJob = value; }
        }
        public bool completedSuccess
        {
            get { return _completedSuccess; }
            set { _completedSuccess = value; }
        }
        public long jobByteCompleted
        {
            get { return _jobByteCompleted; }
            set { _jobByteCompleted = value; }
        }
        public long jobSize
        {
            get { return _jobSize; }
            set { _jobSize = value; }
        }

        public int job_percentage_recorder
        {
            get { return _job_percentage_recorder; }
            set { _job_percentage_recorder = value;}
        }

        /// <summary>
        /// Writes only the identity fields and the AV flag. Size, bytes done, percentage,
        /// mustDropJob and completedSuccess are left out, so a job rebuilt from this string starts
        /// with no progress.
        /// </summary>
        public string getSerializedData()
        {
            JObject objs = new JObject();
            objs["_currentContentID"] = _currentContentID;
            objs["_currentPageIndex"] = _currentPageIndex;
            objs["_uniqueID"] = _uniqueID;
            objs["_targetID"] = _targetID;
            objs["_resourceName"] = _resourceName;
            objs["_minWidgetVersion"] = _minWidgetVersion;
            objs["_extractOnlyAVData"] = _extractOnlyAVData;
            objs["_tipe"] = _tipe;

            return objs.ToString();
        }

        /// <summary>
        /// Reads back every key that getSerializedData writes. A missing key gives a null token,
        /// and calling Value on it fails, so the input must contain all eight keys.
        /// </summary>
        public void deserializeData(string dataJson)
        {
            var objs = JObject.Parse(dataJson);
            _currentContentID = objs["_currentContentID"].Value<string>();
            _currentPageIndex = objs["_currentPageIndex"].Value<int>();
            _uniqueID = objs["_uniqueID"].Value<string>();
            _targetID = objs["_targetID"].Value<string>();
            _resourceName = objs["_resourceName"].Value<string>();
            _minWidgetVersion = objs["_minWidgetVersion"].Value<int>();
            _extractOnlyAVData = objs["_extractOnlyAVData"].Value<bool>();
            _tipe = objs["_tipe"].Value<string>();
        }

        /// <summary>
        /// Restores a job from getSerializedData output and starts both byte counters at zero.
        /// </summary>
        public EduResourceJob(string dataJson)
        {
            deserializeData(dataJson);
            _jobSize = 0;
            _jobByteCompleted = 0;
        }

        /// <summary>
        /// When omitted, minWidgetVersion defaults to 0 and extractOnlyAV to false.
        /// </summary>
        public EduResourceJob(string contentId, int pageIndex, string uniqueID, string tipe, string targetID, string resourceName, int minWidgetVersion = 0, bool extractOnlyAV = false)
        {
            
            _currentContentID = contentId;
            _currentPageIndex = pageIndex;

            _uniqueID = uniqueID;
            _tipe = tipe;
            _targetID = targetID;
            _resourceName = resourceName;
            _minWidgetVersion = minWidgetVersion;

            _jobSize = 0;
            _jobByteCompleted = 0;
            _extractOnlyAVData = extractOnlyAV;
        }

        /// <summary>
        /// Concatenates tipe, targetID, resourceName and uniqueID in that order with no separator.
        /// For example, "a", "1", "x.mp3", "u" gives "a1x.mp3u".
        /// </summary>
        public static string getUID(string tipe, string targetID, string resourceName, string uniqueID)
        {
            return tipe+targetID+resourceName+uniqueID;
        }

        /// <summary>
        /// Same key without uniqueID, so all jobs that share type, target and resource name map to
        /// one value whatever their uniqueID.
        /// </summary>
        public static string getUIDIndependent(string tipe, string targetID, string resourceName)
        {
            return tipe + targetID + resourceName;
        }

        public string getDLNameLocal()
        {
            // Built from hashSHA1 of the full UID plus a fixed suffix. Because uniqueID is part of
            // that UID, jobs that differ only in uniqueID get different local names.
            return HelperCrypto.hashSHA1(getUID(tipe, targetID, resourceName, uniqueID)) + HelperEduStore.CONTENT_RESOURCE_DATA;
        }

        public string getNameOnServer()
        {
            // Audio and video are addressed by target ID and resource name joined with a combiner
            // string. Every other type uses hashSHA1 of the target ID alone plus the package
            // extension, so resourceName plays no part in that case.
            if(tipe == EduMarketResourceFetcher.EDUMARKET_RESOURCE_AUDIO || tipe == EduMarketResourceFetcher.EDUMARKET_RESOURCE_VIDEO)
                return targetID+HelperEduStore.EM_PUB_COMBINER_RESOURCE+resourceName;
            else
                return HelperCrypto.hashSHA1(targetID) + HelperEduStore.COMPONENT_EXTENSION_PACKAGE;
        }
    }
}
