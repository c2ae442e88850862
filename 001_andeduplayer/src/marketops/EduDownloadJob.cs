/*
 * Holds one market download job: its content ID, title and database ID, plus live progress
 * counters, the download list and the pre and post target directories derived from the content ID.
 * Only the three identifying fields survive serialization. getSerializedData writes them as JSON,
 * and the JSON constructor reads them back through deserializeData, so every counter starts fresh.
 * The remaining methods derive file locations, the manifest password and the manifest entry name
 * from the content ID, and strip the sample-page postfix first wherever the manifest is involved.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using HelperZone;

using Newtonsoft.Json.Linq;
using Java.IO;

namespace and_eduplayer.marketops
{
    public class EduDownloadJob
    {
        string _contentTitle;
        string _contentID;
        string _dbId;
        public string authorName;
        public int progress;
        public bool canceled;
        public long sizeAll;
        public long sizeDownloaded;
        public string dataXMLManifest;
		public Dictionary<string, long> downloadList;
		public bool alreadyCompletedBefore;
        
		/// <summary>
		/// Both directories are computed once in a constructor from the content ID. A later call to
		/// deserializeData changes the IDs but leaves these as they were.
		/// </summary>
		File _dirTargetPre;
        
        File _dirTargetPost;
        
        /// <summary>
        /// Writes only title, content ID and database ID. Progress, sizes, manifest data and the
        /// download list are not written, so a job restored from this string restarts at zero.
        /// </summary>
        public string getSerializedData()
        {
            JObject o = new JObject(
                new JProperty("_contentTitle", this._contentTitle),
       		    new JProperty("_contentID", this._contentID),
       		    new JProperty("_dbId", this._dbId)
       		);
   		     return o.ToString();
        }
        
        public EduDownloadJob(string dataJson)
        {
            // Runs first because the directory lookups below read _contentID, which this call
            // sets.
            deserializeData(dataJson);

            progress     = 0;
			canceled     = false;
			sizeAll      = 0;
            sizeDownloaded = 0;
            dataXMLManifest = "";
            authorName = "";
            
			this.downloadList = new Dictionary<String, long>();
			
			this._dirTargetPre  = HelperAndroid.getDirNameNewMarketContentPre (_contentID);
            this._dirTargetPost = HelperAndroid.getDirNameNewMarketContentPost(_contentID);
            
            this.alreadyCompletedBefore = false;
        }
        
        public void deserializeData(string dataJson)
        {
            JObject o = JObject.Parse(dataJson);
            
            this._contentTitle  = o["_contentTitle"].Value<string>();
            this._contentID     = o["_contentID"   ].Value<string>();
            this._dbId          = o["_dbId"]         .Value<string>();
        }
        
        public string dbID
        {
            get
            {
                // A blank or whitespace-only database ID is reported as "9999". Otherwise the
                // stored value is returned untrimmed.
                if (_dbId.Trim()=="")
                    return "9999";
                   
                return _dbId;
            }
        }
        
        public string contentID
        {
            get{ return _contentID;}
        }
        
        public string contentTitle
        {
            get{ return _contentTitle;}
        }
        
        public File dirTargetPre
        {
            get{ return _dirTargetPre;}
        }
        
        public File dirTargetPost
        {
            get{ return _dirTargetPost;}
        }
        
        /// <summary>
        /// Builds a fresh job from explicit values, with the same defaults as the JSON constructor.
        /// </summary>
        public EduDownloadJob(string initialContentID, string initialContentTitle, string dbID)
        {
            this._contentID = initialContentID;
            this._contentTitle = initialContentTitle;
            this._dbId = dbID;
            
			progress     = 0;
			canceled     = false;
			sizeAll      = 0;
            sizeDownloaded = 0;
            dataXMLManifest = "";
            authorName = "";
			this.downloadList = new Dictionary<String, long>();
			this._dirTargetPre  = HelperAndroid.getDirNameNewMarketContentPre (_contentID);
            this._dirTargetPost = HelperAndroid.getDirNameNewMarketContentPost(_contentID);
			this.alreadyCompletedBefore = false;
        }
        
        public File getContentManifestInPre()
        {
            string internal_contentID = this.contentID;
			// A sample-page ID shares its manifest with the base content. For contentID "X" plus
			// the postfix, internal_contentID becomes "X".
			if (contentID.EndsWith(HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
			{
				internal_contentID = contentID.Substring(0, 
				 				contentID.Length - HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length);
			}
			    
            return new Java.IO.File(this._dirTargetPre, 
            			HelperAndroid.getContentManifestFilename(internal_contentID));
        }
        
        public File getEduContentInPre()
        {
            // Unlike the manifest, the package file name keeps the full contentID, postfix
            // included.
            return new Java.IO.File(this._dirTargetPre, 
            			this.contentID + HelperZone.HelperEduStore.MARKET_EXTENSION_PACKAGE);  
        }
        
        public string getContentManifestPassword()
        {
			string internal_contentID = this.contentID;
			if (contentID.EndsWith(HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
			{
				internal_contentID = contentID.Substring(0, 
				 				contentID.Length - HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length);
			}
			
            // Uses two layers. The inner SHA1 covers the prefix, the SHA1 of the base ID and the
            // store password of the base ID. That digest is then passed through
            // getPasswordForStoreContent.
            return     HelperAndroid.getPasswordForStoreContent
                       (HelperAndroid.HelperCrypto.hashSHA1
                            (HelperZone.HelperEduStore.EM_PUB_EDU_MANIFEST_PREFIX 
                          + HelperAndroid.HelperCrypto.hashSHA1(internal_contentID)
                          + HelperAndroid.getPasswordForStoreContent(internal_contentID)));
            
        }

        public string getContentManifestNameInEduMF()
        {
			string internalContentID = this.contentID;
			if (contentID.EndsWith(HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX))
			{
				internalContentID = contentID.Substring(0, 
				 				contentID.Length - HelperZone.HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX.Length);
			}
			// Hashes the plain base ID, not its SHA1 as the password does, using SHA512 over
			// prefix, ID and store password.
			return HelperAndroid.HelperCrypto.hashSHA512(HelperZone.HelperEduStore.EM_PUB_EDU_MANIFEST_PREFIX 
				                         + internalContentID 
					                     + HelperAndroid.getPasswordForStoreContent (internalContentID));
        }

		public string getPackagenameJSONInEduContent()
		{
			// Produces contentID, a slash, then contentID followed by the manifest postfix
			// pattern. The sample postfix is not stripped here.
			return contentID
                 + "/"
				 + contentID + HelperZone.HelperContent.CONTENT_MANIFEST_POSTFIX_PATTERN;
        }
    }
}
