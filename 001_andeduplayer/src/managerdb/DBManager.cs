using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.App;
using SQLite;
using HelperZone;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Xml.Linq;
using Newtonsoft.Json;


namespace and_eduplayer.managerdb {
	/// <summary>
	/// Not thread-bound by itself: callers on any thread are serialized by accessLock, and the
	/// rental cleanup paths also need mainActivity to be the MainActivity so they can reach the
	/// downloader and resource fetcher threads.
	/// </summary>
	public class DBManager {
		/// <summary>
		/// Element names of the XML descriptor. getXMLDevInterop writes them and
		/// loadFromXMLDevInterop reads them, so renaming one makes descriptors already produced
		/// under the old name unreadable.
		/// </summary>
		private static string XML_DEV_ROOT = "dbcfg";
		private static string XML_DEV_ID = "dbid";
		private static string XML_DEV_NAME = "dbname";
		private static string XML_DEV_VERSION = "dbver";

		/// <summary>
		/// Database file path. It comes from the descriptor's name element or from the path
		/// constructor and is passed unchanged to SQLiteConnection.
		/// </summary>
		string dbName;
		/// <summary>
		/// The single connection shared by every method. Transactions begun on it span everything
		/// run on it until Commit or Rollback.
		/// </summary>
		SQLiteConnection maincon;
		/// <summary>
		/// Supplies systemID, whose SHA-1 is the device binding in every scope filter, and
		/// eduMarketID, the market account that market content and user notes are bound to.
		/// </summary>
		ConfigBase config;

		/// <summary>
		/// System id stored with the database. It comes from the descriptor or from the system-id
		/// marker in appinfo, and it stays empty when neither supplies one.
		/// </summary>
		string dbSystemID;
		/// <summary>
		/// Version known at construction. getInitialDBVersion returns it unchanged, while
		/// getLastUsedDBVersion asks the configurator instead.
		/// </summary>
		int currentDBVersion;
		DBConfigurator dbConfig;
		/// <summary>
		/// Held as a Context but cast to Activity and MainActivity by the expiry cleanup in
		/// isRentalDayForIDStillValid and the process* list methods. Those paths need the main
		/// activity here.
		/// </summary>
		Context mainActivity;

		/// <summary>
		/// Monitor object for maincon. Because C# lock is re-entrant, a method already holding it
		/// can call removeContent, updateRentalTimeStatus or getContentVersion, which take it
		/// again, without deadlocking.
		/// </summary>
		private object accessLock;

		/// <summary>
		/// Builds the manager from a descriptor. loadFromXMLDevInterop must run before the
		/// connection is opened, because it is what sets dbName, dbSystemID and currentDBVersion,
		/// which the connection and configurator then read. Unlike the path constructor, this route
		/// does not create or read appinfo and passes true as the configurator's last argument.
		/// </summary>
		public DBManager(Context refActivity, ConfigBase config, string XMLData) {
			mainActivity = refActivity;
			accessLock = new object();
			this.config = config;
			// The boolean result is not checked. A descriptor whose root is not dbcfg leaves all
			// three fields at their defaults.
			loadFromXMLDevInterop(XMLData);
			HelperGeneral.log("create the DB manager from dev XML : " + dbName);
			maincon = new SQLiteConnection(dbName, true);
			allowDoubleQuotedStrings(maincon);
			// The configurator receives the stored version and id from the descriptor together
			// with the id from config. This lets it compare the database's binding with the
			// running configuration.
			dbConfig = new DBConfigurator(mainActivity, maincon, currentDBVersion, dbSystemID, config.systemID,true);
		}

		/// <summary>
		/// Builds the manager from a database path. The id starts empty and the version at 0, and
		/// prepareInit may replace both from the appinfo markers unless ref_only is true.
		/// </summary>
		public DBManager(Context refActivity, string pathName, ConfigBase config, bool ref_only = false) {
			mainActivity = refActivity;
			accessLock = new object();
			dbName = pathName;
			dbSystemID = "";
			currentDBVersion = 0;
			this.config = config;
			prepareInit(ref_only);
		}

		/// <summary>
		/// Serializes id, path and version into the descriptor that the first constructor reads
		/// back. Example: id ab, path /d/app.db and version 3 give
		/// &lt;dbcfg&gt;&lt;dbid&gt;ab&lt;/dbid&gt;&lt;dbname&gt;/d/app.db&lt;/dbname&gt;&lt;dbver&gt;3&lt;/dbver&gt;&lt;/dbcfg&gt;.
		/// Values go in as raw text, so they must not contain XML markup characters if
		/// loadFromXMLDevInterop is to parse them back.
		/// </summary>
		public string getXMLDevInterop() {
			string XMLData = "<" + XML_DEV_ROOT + ">";
			XMLData+="<" + XML_DEV_ID + ">" + dbSystemID + "</" + XML_DEV_ID + ">";
			XMLData+="<" + XML_DEV_NAME + ">" + dbName + "</" + XML_DEV_NAME + ">";
			XMLData += "<" + XML_DEV_VERSION + ">" + currentDBVersion.ToString() + "</" + XML_DEV_VERSION + ">";
			XMLData += "</" + XML_DEV_ROOT + ">";
			return XMLData;
		}

		/// <summary>
		/// Parses a descriptor and copies each matching child element into its field. It returns
		/// false and changes nothing when the root is not dbcfg. If an element repeats, the last
		/// one wins, and a missing element leaves its field as it was. XElement.Parse throws on
		/// malformed XML, and int.Parse throws on a non-numeric version.
		/// </summary>
		public bool loadFromXMLDevInterop(string xmlData) {
			bool retVal = false;
			XElement mainElement = XElement.Parse(xmlData);
			if (mainElement.Name == XML_DEV_ROOT) {
				foreach (XElement element in mainElement.Elements().Where(el => (el.Name == XML_DEV_ID))) {
					dbSystemID = element.Value;
				}
				foreach (XElement element in mainElement.Elements().Where(el => (el.Name == XML_DEV_NAME))) {
					dbName = element.Value;
				}
				foreach (XElement element in mainElement.Elements().Where(el => (el.Name == XML_DEV_VERSION))) {
					currentDBVersion = int.Parse(element.Value);
				}
				retVal = true;

			}
			return retVal;
		}

		public int getInitialDBVersion() {
			return currentDBVersion;
		}		

		/// <summary>
		/// Asks the configurator, so the value can differ from getInitialDBVersion once the
		/// configurator has run. Both constructors set dbConfig, so it is never null after
		/// construction.
		/// </summary>
		public int getLastUsedDBVersion() {
			return dbConfig.getCurrentDBVersion();
		}

		/// <summary>
		/// Pure tick comparison against DateTime.Now. A rental is valid when now is strictly after
		/// its start, strictly before its end, and not earlier than its last recorded use, so
		/// turning the clock back below the last use also fails. Example with start 100, last use
		/// 150 and end 300: now 200 passes, now 120 fails, and now 300 fails. Always false when the
		/// rental flag is off.
		/// </summary>
		public bool isRentalDayStillValid(long date_start,long date_last_used,long date_end) {
			bool ret_val = false;
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				long ticks_now = DateTime.Now.Ticks;
				if((ticks_now>date_start)	&& (ticks_now<date_end) && (ticks_now>=date_last_used) ) {
					ret_val = true;
				}
			}
			return ret_val;
		}

		/// <summary>
		/// Checks a single content id and acts on the result. A preinstalled row returns true
		/// without any date check. A valid rental returns true and gets its last use stamped.
		/// Everything else returns false: flag off, no single row in scope, or an expired rental,
		/// which is then removed from the database, its saved-data files, its content folder, the
		/// downloader list and the resource fetcher queue.
		/// </summary>
		public bool isRentalDayForIDStillValid(string contentID) {
			bool ret_val = false;
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				lock (accessLock) {
					// Only the id is a bound parameter; the hashed system id, source constants and
					// market account are written into the SQL text.
					var res = maincon.Query<AppContent>("select rental_start,rental_acc_now,rental_end,source_content  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id=?)", contentID);
					// Logs the same query with the id written in, for tracing only.
					HelperGeneral.log("data query : select rental_start,rental_acc_now,rental_end,source_content  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id='" + contentID + "')");
					HelperGeneral.log("trace result get isRentalDayStillValid : " + res.Count.ToString() + " for id :" + contentID);
					// Exactly one match is required. Zero rows, or several rows with the same id,
					// fall through to false.
					if (res.Count == 1) {
						AppContent item = res[0];
						if (item.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED) {
							if (isRentalDayStillValid(item.rental_start, item.rental_acc_now, item.rental_end)) {
								ret_val = true;
								// Re-enters accessLock, which is already held here, to stamp the
								// current time as the last use.
								updateRentalTimeStatus(contentID);
							} else {
								List<string> data_runtime_file = null;
								string source_content = "";
								// removeContent never matches rows produced under the author-code
								// constant and returns false for them, in which case none of the
								// file and queue cleanup below runs.
								if (removeContent(contentID, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string fn in data_runtime_file) {
										// Saved-data file names are relative to a runtime data
										// folder under the app's external files directory. Each
										// listed file is deleted only if it exists.
										Java.IO.File runtime_file = new Java.IO.File((mainActivity as Activity).GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + contentID);
									// Removes the downloaded package files and folder for this id,
									// after the database rows are already gone.
									HelperAndroid.removeMarketContentFileAndFolder(contentID);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(contentID);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(contentID);
								}
							}

						} else {
							ret_val = true;
						}
					}
				}
			}
			return ret_val;
		}

		/// <summary>
		/// Stamps rental_acc_now with the current ticks, so the next isRentalDayStillValid compares
		/// against it and rejects a clock set earlier. The where clause checks only the device
		/// binding and the id, not the source and account scope. It does nothing when the flag is
		/// off or the id is unknown.
		/// </summary>
		public void updateRentalTimeStatus(string contentID) {
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				lock (accessLock) {
					string sql = "update AppContent set rental_acc_now=? where (id_bound=?) and (id=?)";
					object[] sqlParams = { DateTime.Now.Ticks, HelperAndroid.HelperCrypto.hashSHA1(config.systemID), contentID };
					maincon.Execute(sql, sqlParams);
				}
			}
		}

		/* the queries write text in double quotes ("-"), which Android's SQLite reads as strings; the bundled one must be told to */
		private static void allowDoubleQuotedStrings(SQLiteConnection con) {
			// The out value receives what SQLite reports back and is not read afterwards.
			int enabled;
			// DML covers row statements, such as the double-quoted conditions in getHomeData and
			// getViewNonRoot. DDL covers schema statements. Both are switched on for the
			// connection.
			SQLitePCL.raw.sqlite3_db_config(con.Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DML, 1, out enabled);
			SQLitePCL.raw.sqlite3_db_config(con.Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DDL, 1, out enabled);
		}

		/// <summary>
		/// Opens the connection and enables double-quoted strings. Unless ref_only is set, it also
		/// ensures appinfo exists and reads the version and system-id markers from it. With
		/// ref_only the configurator receives an empty id and version 0.
		/// </summary>
		private void prepareInit(bool ref_only=false) {
			maincon = new SQLiteConnection(dbName, true);
			allowDoubleQuotedStrings(maincon);
			if (!ref_only) {
				//create appinfo in anycase
				maincon.CreateTable<AppInfo>();
				// Only the two marker keys are fetched; any other appinfo rows are ignored.
				List<AppInfo> db_marker_data = maincon.Query<AppInfo>("select key,value_data from appinfo where key in (" +
				"'" + HelperDB.DB_MARKER_VERSION + "'," +
				"'" + HelperDB.DB_MARKER_SYSTEM_ID_MAPPER + "')");
				// A new database has no markers, so dbSystemID stays empty and currentDBVersion
				// stays 0. Convert.ToInt32 throws if a stored version is not an integer.
				if (db_marker_data.Count > 0) {
					foreach (AppInfo item in db_marker_data) {
						if (item.key == HelperDB.DB_MARKER_SYSTEM_ID_MAPPER) {
							dbSystemID = item.value_data;
						} else if (item.key == HelperDB.DB_MARKER_VERSION) {
							currentDBVersion = Convert.ToInt32(item.value_data);
						}
					}
				}
				HelperGeneral.log("DB Manager created DB :  " + dbName);
				HelperGeneral.log("DB Manager existing db system id :  " + dbSystemID);
				HelperGeneral.log("DB Manager config system id :  " + config.systemID);
				HelperGeneral.log("DB Manager existing currentDBVersion :  " + currentDBVersion.ToString());
			}
			// Passes false as the last argument here, where the descriptor constructor passes
			// true.
			dbConfig = new DBConfigurator(mainActivity, maincon, currentDBVersion, dbSystemID, config.systemID,false);
		}

		/// <summary>
		/// Builds a two-level tree: each root category that has content, with its recommended
		/// sub-categories as children. A parent's count is its number of sub-category groups; a
		/// child's count is the number of items in that group. Example: root 2 named Math with 3
		/// items under Algebra gives
		/// [{"id":"2","text":"Math","count":"1","child":"true","childrens":[{"id":"Algebra___2","text":"Algebra","count":"3"}]}].
		/// Returns [] when no category has content.
		/// </summary>
		public string processLogicListCategory() {
			string jsonData = "";
			string itmDatas = "";
			lock (accessLock) {
				List<AppRootCategory> qr = maincon.Query<AppRootCategory>("select id,nama from AppRootCategory  where id in (select distinct root_category from AppContent) order by id");
				if (qr.Count > 0) {
					foreach (AppRootCategory catDat in qr) {
						// The root id comes from the first query as an integer and is written into
						// the SQL. One row is returned per distinct recm_category.
						List<AppContentProcessList> qr2 = maincon.Query<AppContentProcessList>("select distinct recm_category, count(id) as count_group_category from AppContent  where root_category="+catDat.id+" group by recm_category");
						string itmData = "{";
						itmData += "\"id\":\"" + catDat.id + "\",";
						itmData += "\"text\":\"" + catDat.nama + "\",";
						// qr2.Count is the number of sub-category groups, not the number of items.
						itmData += "\"count\":\"" + qr2.Count + "\",";
						itmData += "\"child\":\"true\",";
						itmData += "\"childrens\":[";

						foreach (AppContentProcessList itm2 in qr2) {
							// A child id joins the sub-category and the root id with three
							// underscores. processLogicListContent and processLogicSearchContent
							// cut the id at that separator to get the sub-category back.
							itmData += "{\"id\":\"" + itm2.recm_category + "___" + catDat.id + "\",";
							itmData += "\"text\":\"" + itm2.recm_category + "\",";
							itmData += "\"count\":\"" + itm2.count_group_category + "\"";
							itmData += "},";
						}
						// Removes the last child's trailing comma. With no children the text ends
						// in [ and nothing is cut.
						if (itmData.EndsWith(",")) {
							itmData = itmData.Substring(0, itmData.Length - 1);
						}

						itmData += "]},";
						itmDatas += itmData;
					}
					// Removes the comma after the last category before wrapping the text in
					// brackets.
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					jsonData = "[" + itmDatas + "]";
				} else {
					jsonData = "[]";
				}
			} // lock dbAccess
			HelperGeneral.log("Data category system : " + jsonData);
			return jsonData;
		}

		/// <summary>
		/// Lists one root category and sub-category page by page as {"total":n,"datas":[...]}.
		/// total counts only the items emitted on this call after expired rentals are dropped, not
		/// the full size of the category. Expired rentals found on this page are deleted after the
		/// JSON is built.
		/// </summary>
		public string processLogicListContent(int startData = 1, int lengthData = 0, int rootCategory = 0, string oriRecmCategory = "") {
			string jsonData = "";
			string itmDatas = "";

			// load from db

			string limit_1 = "";
			string limit_2 = "";

			string recmCategory = oriRecmCategory;
			// Accepts a child id from processLogicListCategory. Example: "Algebra___2" becomes
			// "Algebra", while a value without the separator is kept as it is.
			if (oriRecmCategory != "") {
				// remove child suffix
				int ptr_del = oriRecmCategory.IndexOf("___");
				if (ptr_del >= 0) {
					recmCategory = oriRecmCategory.Substring(0, ptr_del);
				}
			}
			// The rental columns are selected only when the flag is on, because only then does the
			// loop compare them.
			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}
			lock (accessLock) {
				// Counts in-scope items in the category. The count is used only to decide the
				// paging clauses.
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (root_category=" + rootCategory.ToString() + ") and (recm_category=?)", recmCategory);
				if (total_all_rec_id > 0) {
					// When the count is above 0, a limit is always added, and an offset only when
					// startData lies between 1 and the count. Example: count 35, start 20, length
					// 10 gives limit 10 offset 20; start 40 drops the offset and returns the first
					// 10 rows. A count of 0 adds neither clause.
					limit_1 += " limit " + lengthData.ToString() + "";
					if ((startData > 0) && (startData <= total_all_rec_id)) {
						limit_2 += " offset " + startData.ToString();
					}
				}
				// recm_category is the only bound parameter, and the root id is written in as an
				// integer. Rows are sorted by title before limit and offset apply.
				string sql = "select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name ,is_sample " + rental_field + " from AppContent  where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (root_category=" + rootCategory.ToString() + ") and (recm_category=?)order by nama_id " + limit_1 + " " + limit_2 + "";
				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>(sql, recmCategory);
				HelperGeneral.log("list content (" + qr.Count + ") for root : " + rootCategory.ToString() + " :: "+recmCategory+" ::: "+sql);
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					// Expired rentals are set aside for deletion and skipped before a key is
					// assigned, so keys run 0, 1, 2 over emitted items only. Valid rentals are set
					// aside to have their last use stamped. Preinstalled rows skip the check
					// entirely.
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData = "{";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_PROJECT_ID + "\":\"" + itmDat.id + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						// Only the description is escaped. The other text fields are inserted as
						// stored, so a double quote in a title would end its JSON string.
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						// An empty cover image becomes the not-available pattern; any other value
						// is used as is.
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						// is_favorite "T" becomes JSON true, and any other value becomes false.
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite=="T" ? "true" : "false") + ",";
						// An item is reported as not deletable only when its producer is the
						// author-code constant and its source is preinstalled, both compared
						// case-insensitively. That matches the rows removeContent refuses to
						// match.
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + ( 
							( 
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper()) 
							) ? "false" : "true"
						) + ",";

						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData += "},";
						itmDatas += itmData;
						dataCounter += 1;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					// Example: two valid items and one expired item give {"total":2,"datas":[...]}
					// with keys 0 and 1.
					jsonData = "{ \"total\":" + dataCounter.ToString() + ", \"datas\":[" + itmDatas + "] }";

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {


									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										// Same file cleanup as in isRentalDayForIDStillValid: each
										// saved-data file under the runtime data folder is deleted
										// if present.
										Java.IO.File runtime_file = new Java.IO.File((mainActivity as Activity).GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						// Stamps the current time on every rental shown, which moves the point the
						// clock must not fall back below.
						if (dataKeepID.Count > 0) {

							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					// Returned only when the query gave no rows. A page whose rows have all
					// expired instead returns {"total":0,"datas":[]} from the branch above.
					jsonData = "{\"total\":0, \"datas\":[]}";
				}
			} // lock dbAccess
			return jsonData;
		}

		/// <summary>
		/// Rewrites a content manifest with state from the database: the favorite flag, whether the
		/// producer differs from the author-code constant, and the main activity's webview scale.
		/// HelperContent.modifyContentManifest does the rewrite and fills the navigation and
		/// chapter outputs. Only the device binding is checked here, not the source and account
		/// scope. The parameter mainActivity hides the field of the same name inside this method.
		/// </summary>
		public string processLogicAdaptContentManifest(Activity mainActivity, string oriJSONText, string idContent, out bool hasContentNavigation, out Dictionary<string, string> chapterData) {
			// get last state from database
			string retVal = "";
			// The outs get defaults before the lock, so they are assigned even when the method
			// throws.
			hasContentNavigation = false;
			chapterData = null;
			lock (accessLock) {
				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select producer_id,is_favorite  from AppContent  where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')   and (id=?) ", idContent);
				HelperGeneral.log("modif Manifest detail content :" + idContent + " ::: " + qr.Count.ToString());
				if (qr.Count == 1) {
					AppContentProcessList dat = qr[0];

					retVal = HelperContent.modifyContentManifest(oriJSONText, (dat.is_favorite == "T" ? true : false), (!(dat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper())), (mainActivity as MainActivity).getWebviewScale(), out hasContentNavigation, out chapterData) ;
				} else {
					// Thrown when the id matches no row, or more than one, under this device
					// binding.
					throw new Exception("DB Data not found");
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns one item as a single JSON object, or {} when the id does not match exactly one
		/// in-scope row. The object has no key, sample or update fields, and it uses the PROJECT_ID
		/// key name like the process* lists, while the home and view lists use PACKAGE_ID. This
		/// method neither checks rentals nor stamps their use.
		/// </summary>
		public string processLogicDetailContent(string idContent) {
			string jsonData = "";
			lock (accessLock) {
				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name from AppContent  where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id=?) ", idContent);
				HelperGeneral.log("detail content :" + idContent + " ::: " + qr.Count.ToString());
				if (qr.Count == 1) {
					AppContentProcessList dat = qr[0];
					string itmData = "{";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_PROJECT_ID + "\":\"" + dat.id + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + dat.nama_id + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(dat.description) + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (dat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : dat.cover_image) + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + dat.producer_name + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + dat.category_name + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + dat.recm_category + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + dat.verzione.ToString() + "\",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (dat.is_favorite == "T" ? "true" : "false") + ",";
					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(dat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(dat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

					itmData += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (dat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\"";
					itmData += "}";
					jsonData = itmData;
				} else {
					jsonData = "{}";
				}
			} // lock dbAccess
			HelperGeneral.log("detail content JSON  :" + idContent + " ::: " + jsonData);
			return jsonData;
		}

		/// <summary>
		/// Same paging, rental check and cleanup as processLogicListContent, limited to rows whose
		/// is_favorite is "T" across all categories.
		/// </summary>
		public string processLogicListFavorite(int startData = 1, int lengthData = 0) {
			string jsonData = "";
			string itmDatas = "";

			// load from db

			string limit_1 = "";
			string limit_2 = "";
			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				// The favorite count is used only to decide the paging clauses.
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) and (is_favorite='T')");
				HelperGeneral.log("list fav A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + lengthData.ToString() + "";
					if ((startData > 0) && (startData <= total_all_rec_id)) {
						limit_2 += " offset " + startData.ToString();
					}
				}


				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) and (is_favorite='T') order by nama_id " + limit_1 + " " + limit_2 + "");
				HelperGeneral.log("list fav B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}

						string itmData = "{";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_PROJECT_ID + "\":\"" + itmDat.id + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData += "},";
						itmDatas += itmData;
						dataCounter += 1;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					jsonData = "{ \"total\":" + dataCounter.ToString() + ", \"datas\":[" + itmDatas + "] }";
					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File((mainActivity as Activity).GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {

							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					jsonData = "{\"total\":0, \"datas\":[]}";
				}
			} // lock dbAccess
			return jsonData;
		}

		/// <summary>
		/// Searches titles, with an optional root filter and an optional sub-category filter. The
		/// keyword is lowercased and wrapped in %, so "alg" matches any title containing it in any
		/// case. % and _ typed inside the keyword keep their LIKE meaning.
		/// </summary>
		public string processLogicSearchContent(string keyword, int startData = 1, int lengthData = 0, int rootCategory=0, string recmCategory="") {
			string jsonData = "";
			string itmDatas = "";

			// load from db

			string limit_1 = "";
			string limit_2 = "";

			string sub_query_root = "";
			string sub_query_recm = "";
			// the child id of the category list, as the list route takes it
			if (recmCategory.IndexOf("___") >= 0) {
				recmCategory = recmCategory.Substring(0, recmCategory.IndexOf("___"));
			}
			// Parameters are collected in the order their placeholders appear: the keyword first,
			// then the sub-category. The same array serves the second query, whose where clause
			// appends the same fragments in the same order.
			List<object> sqlParams = new List<object>();
			string sql = "select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) and  (lower(nama_id) like (?)) ";
			sqlParams.Add("%" + keyword.ToLower() + "%");
			// A root of 0 or below adds no root filter. A positive root is written in as an
			// integer.
			if (rootCategory > 0) {
				sub_query_root = " and (root_category=" + rootCategory.ToString()+") ";
				sql += sub_query_root;

			}
			// An empty sub-category adds no filter. Otherwise the value is compared in lowercase
			// against lower(recm_category).
			if (recmCategory!="") {
				sub_query_recm = " and (lower(recm_category )=?) ";
				sql += sub_query_recm;
				sqlParams.Add(recmCategory.ToLower());
			}

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				// The count decides only the paging clauses, as in processLogicListContent.
				int total_all_rec_id = maincon.ExecuteScalar<int>(sql, sqlParams.ToArray());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + lengthData.ToString() + "";
					if ((startData > 0) && (startData <= total_all_rec_id)) {
						limit_2 += " offset " + startData.ToString();
					}
				}
				// Reuses sub_query_root and sub_query_recm, so the filters and the parameter order
				// match the count query.
				sql = "select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name ,is_sample " + rental_field + " from AppContent  where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (lower(nama_id) like (?)) " + sub_query_root + sub_query_recm +" order by nama_id " + limit_1 + " " + limit_2 + "";
				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>(sql, sqlParams.ToArray());

				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData = "{";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_PROJECT_ID + "\":\"" + itmDat.id + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");

						itmData += "},";
						itmDatas += itmData;
						dataCounter += 1;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					jsonData = "{ \"total\":" + dataCounter.ToString() + ", \"datas\":[" + itmDatas + "] }";


					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File((mainActivity as Activity).GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {

							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}

				} else {
					jsonData = "{\"total\":0, \"datas\":[]}";
				}
			} // lock dbAccess
			return jsonData;
		}

		/// <summary>
		/// Sets or clears the favorite flag. Returns true only when a row was actually changed.
		/// Asking to add an item that is already a favorite, or to remove one that is not, returns
		/// false without writing. Example: is_favorite "F" with add true writes "T" and returns
		/// true; a second identical call returns false.
		/// </summary>
		public bool favoriteContent(bool add, string id) {
			bool ret_val = false;

			HelperGeneral.log("exec favorite content DB : " + id);
			lock (accessLock) {
				// The lookup requires the device binding. The update below matches by id alone.
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,id_bound,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", id);

				HelperGeneral.log("data query : " + "select id,nama_id,source_content,producer_id,producer_name,content_data,id_bound,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id='" + id + "')");

				HelperGeneral.log("num of content : " + qr.Count.ToString() + " for id :" + id);
				if (qr.Count == 1) {
					AppContent dat = qr[0];
					HelperGeneral.log("test favorite : " + dat.is_favorite);
					string sql = "";
					object[] qParam = null;
					bool doExec = false;
					if (add) {
						if (dat.is_favorite != "T") {
							doExec = true;
							sql = "update AppContent set is_favorite=? where id=?";
							qParam = new object[] { "T", id };
						}
					} else {
						if (dat.is_favorite == "T") {
							doExec = true;
							sql = "update AppContent set is_favorite=? where id=?";
							qParam = new object[] { "F", id };
						}
					}

					if (doExec) {
						if (maincon.Execute(sql, qParam) >= 1) {
							ret_val = true;
						}
					}
				}
			} // lock dbAccess

			return ret_val;
		}

		/// <summary>
		/// Deletes one content row and its ContentNotes. It returns the names of the item's
		/// saved-data files, for the caller to delete, and its source. Rows whose producer equals
		/// the author-code constant in any case never match, so they cannot be removed here. On no
		/// match or any exception it returns false, runtimeResFile stays null and sourceContent is
		/// the preinstalled constant.
		/// </summary>
		public bool removeContent(string id, out List<string> runtimeResFile, out string sourceContent) {
			bool ret_val = false;
			runtimeResFile = null;
			sourceContent = HelperContent.SOURCE_CONTENT_PREINSTALLED;
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?) and (upper(producer_id)<>'" + HelperContent.FENDAZA_AUTHOR_CODE.ToUpper() + "')", id);
				if (qr.Count == 1) {
					// Notes and the content row are deleted together and committed before the
					// saved-data file names are read. The ContentSaveData rows themselves are only
					// read here.
					maincon.BeginTransaction();
					try {
						maincon.Execute("delete from ContentNotes where (content_id=?)", id);
						maincon.Execute("delete from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and (id=?)", id);
						maincon.Commit();
						ret_val = true;
						runtimeResFile = new List<string>();

						string sql_res = "select data_file  from ContentSaveData  where content_id=?";
                        List<ContentSaveData> qr_res = maincon.Query<ContentSaveData>(sql_res, id);
                        foreach (ContentSaveData dat_res in qr_res) {
                            runtimeResFile.Add(dat_res.data_file);
                        }
                        // Taken from the row found before the delete, since the row no longer
                        // exists at this point.
                        sourceContent = qr[0].source_content;
						// Also removes the archived copy with this id, so
						// restoreAllContentFromArchive will not bring the item back.
						maincon.Execute("delete from AppContentArchive where (id=?)", id);
					} catch (Exception ex) {
						ret_val = false;
						runtimeResFile = null;
						sourceContent = HelperContent.SOURCE_CONTENT_PREINSTALLED;
						maincon.Rollback();
					}
				}
			} // lock dbAccess

			return ret_val;
		}

		/// <summary>
		/// Removes in-scope local content whose id is not a key of restorationContent; the map's
		/// values are not read. Sample ids ending with the sample postfix are always kept. Each
		/// removal is reported with its source, id and saved-data file names so the caller can
		/// remove files. Returns an empty list when nothing is in scope or nothing needs removing.
		/// </summary>
		public List<RestorationContentRemoval> adjustLocalContentFromRestorationData(Dictionary<string, string> restorationContent) {
			List<RestorationContentRemoval> ret_val = new List<RestorationContentRemoval>();
			List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,source_content  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) ");
			if (qr.Count >= 1) {
				maincon.BeginTransaction();
				try {

					foreach (AppContentProcessList dat in qr) {
						if (!dat.id.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX)) {
							if (!restorationContent.ContainsKey(dat.id)) {
								RestorationContentRemoval itmRetVal = new RestorationContentRemoval();
								// The id comes from the database row and is written into the SQL
								// text.
								maincon.Execute("delete from ContentNotes where (content_id='" + dat.id + "')");
								maincon.Execute("delete from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and (id='" + dat.id + "')");
								
								// File names are collected only after the content row is deleted.
								// As in removeContent, the ContentSaveData rows stay in place.
								string sql_res = "select data_file  from ContentSaveData  where content_id='" + dat.id + "'";
								List<ContentSaveData> qr_res = maincon.Query<ContentSaveData>(sql_res);
								foreach (ContentSaveData dat_res in qr_res) {
									itmRetVal.runtimeResFile.Add(dat_res.data_file);
								}
								itmRetVal.sourceContent = dat.source_content;
								itmRetVal.packageID = dat.id;
								maincon.Execute("delete from AppContentArchive where (id='" + dat.id + "')");
								ret_val.Add(itmRetVal);
							}
						}
					}
					maincon.Commit();
				} catch (Exception ex) {
					maincon.Rollback();
					try {
						foreach (AppContentProcessList dat in qr) {
							if (!dat.id.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX) && !restorationContent.ContainsKey(dat.id)) {
								RestorationContentRemoval itmRetVal = new RestorationContentRemoval();
								maincon.Execute("delete from ContentNotes where (content_id='" + dat.id + "')");
								maincon.Execute("delete from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and (id='" + dat.id + "')");
								string sql_res = "select data_file  from ContentSaveData  where content_id='" + dat.id + "'";
								List<ContentSaveData> qr_res = maincon.Query<ContentSaveData>(sql_res);
								foreach (ContentSaveData dat_res in qr_res) {
									itmRetVal.runtimeResFile.Add(dat_res.data_file);
								}
								itmRetVal.sourceContent = dat.source_content;
								itmRetVal.packageID = dat.id;
								maincon.Execute("delete from AppContentArchive where (id='" + dat.id + "')");
								ret_val.Add(itmRetVal);
							}
						}
					} catch (Exception ex1) {
						ret_val.Clear();
					}
				}
			}

			return ret_val;
		}

		/// <summary>
		/// Adds a note to a content item and returns the generated note id. It returns "" when the
		/// content is not bound to this device or the insert throws. The log line prints the
		/// content id, not the note id.
		/// </summary>
		public string addNote(string id, string noteData) {
			string retVal = "";

			string noteID = HelperAndroid.genRandomID();

			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", id);
				if (qr.Count == 1) {
					ContentNotes cn = new ContentNotes();
					cn.id = noteID;
					cn.content_id = id;
					cn.data = noteData;
					try {
						maincon.Insert(cn);
						retVal = noteID;
					} catch (Exception e) {
						HelperGeneral.log("note exception :" + e.Message);
					}
				}
			} // lock dbAccess
			HelperGeneral.log("note added with id : " + id);
			return retVal;
		}

		/// <summary>
		/// Updates a note's text only when that note id belongs to the given content id. Returns
		/// true when at least one row changed; a failed update is logged and returns false.
		/// </summary>
		public bool editNote(string id, string noteID, string noteData) {
			bool retVal = false;
			lock (accessLock) {
				List<ContentNotes> qr = maincon.Query<ContentNotes>("select id,content_id, data  from ContentNotes where (id=?)  and (content_id=?)", noteID, id);
				if (qr.Count == 1) {
					string sql = "update ContentNotes set data=? where (id=?) and (content_id=?)";
					object[] sqlParams = { noteData, noteID, id };
					try {
						if (maincon.Execute(sql, sqlParams) >= 1) {
							retVal = true;
						}
					} catch (Exception e) {
						HelperGeneral.log("error on update note :" + e.Message);
					}

				}
			} // lockDBAccess
			return retVal;
		}

		/// <summary>
		/// Deletes a note only after confirming it belongs to the content id. Returns true once the
		/// delete runs without throwing.
		/// </summary>
		public bool removeNote(string id, string noteID) {
			bool retVal = false;
			lock (accessLock) {
				List<ContentNotes> qr = maincon.Query<ContentNotes>("select id,content_id, data  from ContentNotes where (id=?)  and (content_id=?)", noteID, id);
				if (qr.Count == 1) {
					try {
						maincon.Execute("delete from ContentNotes where (content_id=?) and (id=?)", id, noteID);
						retVal = true;
					} catch (Exception e) {
						HelperGeneral.log("error on remove note :" + e.Message);
					}
				}
			} // lockDBAccess
			return retVal;
		}

		/// <summary>
		/// Lists the notes of one content id as [{"id":..,"text":..}], sorted by note id. Text is
		/// encoded for JavaScript. No device binding is checked, and an item without notes gives
		/// [].
		/// </summary>
		public string processLogicListNotes(string id) {
			string jsonData = "";
			string itmDatas = "";

			lock (accessLock) {
				List<ContentNotes> qr = maincon.Query<ContentNotes>("select id,content_id, data from ContentNotes  where content_id=? order by id", id);
				HelperGeneral.log("Listing notes data for id : " + id);
				if (qr.Count > 0) {
					HelperGeneral.log("Listing notes data for id : " + id + " HAVE DATA");
					foreach (ContentNotes dat in qr) {
						string itmData = "{";
						itmData += "\"id\":\"" + dat.id + "\",";
						itmData += "\"text\":\"" + HelperHTTP.encodeStringForJS(dat.data) + "\"";
						itmData += "},";
						itmDatas += itmData;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					jsonData = "[" + itmDatas + "]";
				} else {
					jsonData = "[]";
				}
			} // lockDBAccess
			HelperGeneral.log("Notes list : " + jsonData);
			return jsonData;
		}

		/// <summary>
		/// Returns the stored version of an in-scope item, or 0 when it does not match exactly one
		/// row. processLogicEntryContentFromMarket treats a value above 0 as proof that the row
		/// exists.
		/// </summary>
		public int getContentVersion(string id) {
			int retval = 0;
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select verzione  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id=?)", id);
				HelperGeneral.log("data query : " + "select verzione  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id='" + id + "')");
				HelperGeneral.log("trace result get version : " + qr.Count.ToString() + " for id :" + id);
				if (qr.Count == 1) {
					retval = qr[0].verzione;
				}

			} // lockDBAccess
			return retval;
		}

		/// <summary>
		/// Fills version, producer id and source for one in-scope item. When no single row matches,
		/// the outs keep 0, "" and the preinstalled constant.
		/// </summary>
		public void getContentVersionSourceAuthor(string id,out int version, out string author, out string sourceContent) {
			version = 0;
			author = "";
			sourceContent = HelperContent.SOURCE_CONTENT_PREINSTALLED;
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select verzione,source_content,producer_id  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id=?)", id);
				HelperGeneral.log("data query : " + "select verzione,source_content,producer_id  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id='" + id + "')");
				HelperGeneral.log("trace result get version : " + qr.Count.ToString() + " for id :" + id);
				if (qr.Count == 1) {
					AppContent item = qr[0];
					version = item.verzione;
					author = item.producer_id;
					sourceContent = item.source_content;
				}

			} // lockDBAccess
		}

		/// <summary>
		/// Maps each in-scope id to its version, leaving out rows whose id is "-". Dictionary.Add
		/// throws if the query returns the same id twice.
		/// </summary>
		public Dictionary<string, int> getAllContentMapVersion() {
			Dictionary<string, int> retVal = new Dictionary<string, int>();
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,verzione  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id<>'-')");
				foreach (AppContent item in qr) {
					retVal.Add(item.id, item.verzione);
				}
			} // lockDBAccess
			return retVal;
		}

		/// <summary>
		/// Records a package delivered from the market: it parses the manifest, replaces any sample
		/// of the same package with the full version, sets a rental window when the flag is on, and
		/// then updates the existing row or inserts a new one. The work runs under the lock, and
		/// getContentVersion and removeContent re-enter it.
		/// </summary>
		public void processLogicEntryContentFromMarket(string oriJSONData, string authorName, string contentVersion, int contentRentalDay = 0) {
			EduContentManifest dat = HelperContent.getEduMarketContentManifestFromJSON(oriJSONData);
			lock (accessLock) {
				// first check if this is a sample, to delete old list data record
				bool isSample = false;
				// A package whose id ends with the sample postfix is stored as a sample.
				if(dat.packageid.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX)) {
					isSample = true;
				}

				// A full package replaces its sample. When a sample row exists, it is removed with
				// its package folder, and a message-bus entry addressed by MESSAGE_BUS_ID_TO_MAIN
				// carries the sample id and its saved-data file names joined by |. Example: a.dat
				// and b.dat become "a.dat|b.dat". Those files are not deleted here.
				if (!isSample && getContentVersion(dat.packageid+HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX) > 0) {
					List<string> data_runtime_file = null;
					string source_content = "";
					if (removeContent(dat.packageid + HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX, out data_runtime_file, out source_content)) {
						string fileListRemovedData = "";
						foreach (string fn in data_runtime_file) {
							if (fileListRemovedData == "") {
								fileListRemovedData += fn;
							} else {
								fileListRemovedData += "|"+fn;
							}
						}
						HelperAndroid.removeMarketContentFileAndFolder(dat.packageid + HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX);
						HelperAndroid.sendMessageBus(this, HelperCommProtocol.MESSAGE_BUS_ID_TO_MAIN, new object[] { HelperCommProtocol.MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_AND_RES_DATA,dat.packageid + HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX, fileListRemovedData});
					}
				}

				string rental_field = "";
				long date_start = 0;
				long date_last_used = 0;
				long date_end = 0;
				// Example: contentRentalDay 30 sets start and last use to now and the end to now
				// plus 30 days, all in ticks. With 0 days the end equals the start, so the next
				// isRentalDayStillValid returns false.
				if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
					rental_field = ",rental_start,rental_acc_now,rental_end ";
					DateTime now = DateTime.Now;
					DateTime rentalEnd = now.AddDays(contentRentalDay);
					date_start = now.Ticks;
					date_last_used = date_start;
					date_end = rentalEnd.Ticks;

				}

				// The lookup matches on the market account, so a preinstalled row with the same id
				// is not found here and the code goes to the insert branch.
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,id_bound,description, cover_image,pages,root_category,verzione, content_model, is_favorite"+ rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)  and (account_bound='" + config.eduMarketID + "') ", dat.packageid);
				HelperGeneral.log("data query : " + "select id,nama_id,source_content,producer_id,producer_name,content_data,id_bound,description, cover_image,pages,root_category,verzione, content_model, is_favorite " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id='" + dat.packageid + "') and (account_bound='" + config.eduMarketID + "') ");
				HelperGeneral.log("num of content : " + qr.Count.ToString() + " for id :" + dat.packageid);

				string screenShotPattern = dat.screenshot;
				// A relative screenshot that begins with "data/" gets the combined HTTP prefix and
				// the player base path in front. Example: "data/c.png" becomes prefix + base +
				// "/data/c.png". Other values are kept as they are.
				if (screenShotPattern.IndexOf("data/") == 0) {
					screenShotPattern = HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX + HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/" + screenShotPattern;
				}

				// New rows start with root 0, sub-category "-", custom category "-" (no custom
				// category) and favorite "F". Int32.Parse throws on a non-numeric version, after
				// any sample removal above has already run.
				AppContent data = new AppContent() {
					id = dat.packageid,
					nama_id = dat.title,
					source_content = HelperContent.SOURCE_CONTENT_FENDAZA_MARKET,
					producer_id = dat.author,
					producer_name = authorName,
					content_data = (dat.packageid + HelperHTTP.EXTENSION_JSON),
					id_bound = HelperAndroid.HelperCrypto.hashSHA1(config.systemID),
					account_bound = config.eduMarketID,
					description = dat.description,
					cover_image = screenShotPattern,
					pages = dat.totalpage,
					root_category = 0,
					recm_category = "-",
					verzione = Int32.Parse(contentVersion),
					content_model = HelperContent.CONTENT_MODEL_HTML5_DEFAULT,
					is_favorite = "F",
					custom_root_category_id = "-",
					is_sample = isSample ? "T" : "F"
				};

				if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
					// Ticks from DateTime.Now are positive, so this holds whenever the flag is on.
					if (date_start > 0) {
						data.rental_start = date_start;
						data.rental_acc_now = date_last_used;
						data.rental_end = date_end;
					}
				}

				// Only the listed fields are copied onto the stored record, so its favorite flag
				// and rental times keep their stored values. Delivering a package again therefore
				// does not restart its rental.
				if (qr.Count == 1) {
					AppContent recStored = qr[0];
					recStored.nama_id = data.nama_id;
					recStored.source_content = data.source_content;
					recStored.producer_id = data.producer_id;
					recStored.producer_name = data.producer_name;
					recStored.content_data = data.content_data;
					recStored.id_bound = data.id_bound;
					recStored.account_bound = data.account_bound;
					recStored.description = data.description;
					recStored.cover_image = data.cover_image;
					recStored.pages = data.pages;
					recStored.root_category = data.root_category;
					recStored.recm_category = data.recm_category;
					recStored.verzione = data.verzione;
					recStored.content_model = data.content_model;
					maincon.Update(recStored);
					//update the backup data as well
					maincon.CreateCommand("update AppContentArchive set verzione=? where id=?", data.verzione, data.id).ExecuteNonQuery();
				} else {
					maincon.Insert(data);
					HelperGeneral.log("test data db inject data content :" + dat.packageid + " :: " + data.root_category.ToString()+" :: "+data.recm_category);
				}
			} // lockAccess
		}

		/// <summary>
		/// Returns a partly filled AppContent with only id, title, pages, producer and favorite
		/// flag set. Returns null when the id does not match exactly one in-scope row.
		/// </summary>
		public AppContent getContentInformation(string id) {
			AppContent retVal = null;
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,pages,producer_id,is_favorite  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id=?)", id);
				HelperGeneral.log("data query : " + "select id,nama_id,pages,producer_id,is_favorite  from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "'))  or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (id='" + id + "')");
				HelperGeneral.log("trace result get information : " + qr.Count.ToString() + " for id :" + id);
				if (qr.Count == 1) {
					retVal = qr[0];
				}
			} // lockDBAccess
			return retVal;
		}

		/// <summary>
		/// Empties the whole recent-view table. A failure is logged and not passed on.
		/// </summary>
		public void performRecentViewClear() {
			lock (accessLock) {
				try {
					maincon.Execute("delete from AppRecentView");
				} catch (Exception ex) {
					HelperGeneral.log("error on clear recent view :" + ex.Message);
				}
			}
		}

		/// <summary>
		/// Appends a view. The new id is the current row count plus 1, so ids start again at 1
		/// after performRecentViewClear. Example: with 4 rows the new entry gets id 5. The same
		/// content can be recorded many times; the readers select distinct content ids. An insert
		/// failure is only logged.
		/// </summary>
		public void injectRecentView(string contentId) {
			lock (accessLock) {
				int counterData = maincon.ExecuteScalar<int>("select count(id) from AppRecentView");
				AppRecentView dat = new AppRecentView();
				dat.id = counterData + 1;
				dat.content_id = contentId;
				try {
					maincon.Insert(dat);
					HelperGeneral.log("Recent view added success for content : " + contentId + "  ==> " + (counterData + 1).ToString());
				} catch (Exception e) {
					HelperGeneral.log("Recent view inject exception :" + e.Message);
				}
			}
		}

		/// <summary>
		/// Builds the home screen payload from two sections: recent views, then favorites. Each
		/// section carries a translated caption, a routing key and its items, and the rental check
		/// and cleanup run separately for each section. A section with no rows is left out
		/// entirely.
		/// </summary>
		public string getHomeData(Activity mainActivity) {
			string jsonRetVal = "";

			string itmDatas = "";
			string itmDatas_2 = "";
			string dataPart_1 = "";
			string dataPart_2 = "";

			HelperGeneral.log("executing the home data request");


			string rental_field = "";
			string rental_field_ext = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
				// Recent rows come from AppRecentView, so each rental column is pulled from
				// AppContent through its own subquery.
				rental_field_ext = ",(select rental_start from AppContent where id=AppRecentView.content_id) as rental_start,(select rental_acc_now from AppContent where id=AppRecentView.content_id) as rental_acc_now,(select rental_end from AppContent where id=AppRecentView.content_id) as rental_end ";
			}

			lock (accessLock) {
				// Returns one row per distinct content id, with each content column fetched by a
				// subquery on AppContent. The scope conditions are written with double-quoted
				// strings, which depend on allowDoubleQuotedStrings.
				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select distinct content_id as id,"+
				"(select nama_id from AppContent where id=AppRecentView.content_id) as nama_id ,"+
"(select source_content from AppContent where id=AppRecentView.content_id) as source_content ,"+
"(select producer_id from AppContent where id=AppRecentView.content_id) as producer_id ,"+
"(select PRODUCER_NAME from AppContent where id=AppRecentView.content_id) as producer_name ,"+
"(select CONTENT_DATA from AppContent where id=AppRecentView.content_id) as content_data ,"+
"(select DESCRIPTION from AppContent where id=AppRecentView.content_id) as description ,"+
"(select COVER_IMAGE from AppContent where id=AppRecentView.content_id) as cover_image ,"+
"(select PAGES from AppContent where id=AppRecentView.content_id) as pages ,"+
"(select ROOT_CATEGORY from AppContent where id=AppRecentView.content_id) as root_category ,"+
"(select RECM_CATEGORY from AppContent where id=AppRecentView.content_id) as recm_category ,"+
"(select VERZIONE from AppContent where id=AppRecentView.content_id) as verzione ,"+
"(select CONTENT_MODEL from AppContent where id=AppRecentView.content_id) as content_model ," +
"(select is_favorite from AppContent where id=AppRecentView.content_id) as is_favorite ," +
"(select (select nama from AppRootCategory where id=AppContent.ROOT_CATEGORY) from AppContent where id=AppRecentView.content_id) as category_name  ,(select is_sample from AppContent where id=AppRecentView.content_id) as is_sample " + rental_field_ext + "" +
" from AppRecentView " +

" where " +
" (content_id in (select id from AppContent where id_bound=\"" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "\") ) " +
"  and (content_id in (select id from AppContent where ((source_content=\"" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "\") and (account_bound=\"" + HelperContent.FENDAZA_AUTHOR_CODE + "\")) " +
" or ((source_content=\""+HelperContent.SOURCE_CONTENT_FENDAZA_MARKET+"\") and (account_bound=\""+config.eduMarketID+"\"))  ) ) " +
" " +
" order by id desc ");
				HelperGeneral.log("list home recent B : " + qr.Count.ToString());

				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						// Logs each cover value while it is being added.
						HelperGeneral.log("list home recent piece image : " + itmDat.cover_image);
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						// Home items always report the update flag as false.
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					// Example section: {"root":"<caption>","routing":"recent","items":[...]}, with
					// the key names taken from the home engine constants.
					dataPart_1 = "{";
					dataPart_1 += "\"" + HelperContent.JSON_HOME_ENGINE_PART_ROOT + "\":\"" + (mainActivity as MainActivity).translateLang("player.mainui.caption_recent_view") + "\",";
					dataPart_1 += "\"" + HelperContent.JSON_HOME_ENGINE_PART_ROUTING + "\":\"recent\",";
					dataPart_1 += "\"" + HelperContent.JSON_HOME_ENGINE_PART_ITEMS + "\":[" + itmDatas + "]";
					dataPart_1 += "}";

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					// Empty only when the query gave no rows. If every row had expired, the
					// section is still emitted with an empty items array.
					dataPart_1 = "";
				}
				HelperGeneral.log("data for home data level recent view : " + dataPart_1);

				// Favorites for the home screen have no paging.
				qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) and (is_favorite='T') order by nama_id ");
				HelperGeneral.log("list fav B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_2 = "{";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";

						itmData_2 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_2 += "},";
						itmDatas_2 += itmData_2;
						dataCounter++;
					}
					if (itmDatas_2.EndsWith(",")) {
						itmDatas_2 = itmDatas_2.Substring(0, itmDatas_2.Length - 1);
					}
					dataPart_2 = "{";
					dataPart_2 += "\"" + HelperContent.JSON_HOME_ENGINE_PART_ROOT + "\":\"" + (mainActivity as MainActivity).translateLang("player.mainui.caption_favorite") + "\",";
					dataPart_2 += "\"" + HelperContent.JSON_HOME_ENGINE_PART_ROUTING + "\":\"favorite\",";
					dataPart_2 += "\"" + HelperContent.JSON_HOME_ENGINE_PART_ITEMS + "\":[" + itmDatas_2 + "]";
					dataPart_2 += "}";

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_2 = "";
				}
				HelperGeneral.log("data for home data level favorite : " + dataPart_2);

				// Example result: {"status":"ok","data":[recentSection,favoriteSection]}. The
				// comma is written only when both sections exist, and with neither the data array
				// is empty.
				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"data\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
					if (dataPart_2 != "") {
						jsonRetVal += ",";
					}
				}
				if (dataPart_2 != "") {
					jsonRetVal += dataPart_2;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Returns the recent-view items on their own as {"status":"ok","items":[...]}, using the
		/// same query, rental handling and item fields as the first section of getHomeData.
		/// </summary>
		public string getRecentViewData(Activity mainActivity) {
			string jsonRetVal = "";

			string itmDatas = "";
			string dataPart_1 = "";

			HelperGeneral.log("executing the getRecentViewData data request");

			string rental_field_ext = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field_ext = ",(select rental_start from AppContent where id=AppRecentView.content_id) as rental_start,(select rental_acc_now from AppContent where id=AppRecentView.content_id) as rental_acc_now,(select rental_end from AppContent where id=AppRecentView.content_id) as rental_end ";
			}
			lock (accessLock) {
				// Same distinct recent query as getHomeData, ordered by id descending.
				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select distinct content_id as id," +
				"(select nama_id from AppContent where id=AppRecentView.content_id) as nama_id ," +
"(select source_content from AppContent where id=AppRecentView.content_id) as source_content ," +
"(select producer_id from AppContent where id=AppRecentView.content_id) as producer_id ," +
"(select PRODUCER_NAME from AppContent where id=AppRecentView.content_id) as producer_name ," +
"(select CONTENT_DATA from AppContent where id=AppRecentView.content_id) as content_data ," +
"(select DESCRIPTION from AppContent where id=AppRecentView.content_id) as description ," +
"(select COVER_IMAGE from AppContent where id=AppRecentView.content_id) as cover_image ," +
"(select PAGES from AppContent where id=AppRecentView.content_id) as pages ," +
"(select ROOT_CATEGORY from AppContent where id=AppRecentView.content_id) as root_category ," +
"(select RECM_CATEGORY from AppContent where id=AppRecentView.content_id) as recm_category ," +
"(select VERZIONE from AppContent where id=AppRecentView.content_id) as verzione ," +
"(select CONTENT_MODEL from AppContent where id=AppRecentView.content_id) as content_model ," +
"(select is_favorite from AppContent where id=AppRecentView.content_id) as is_favorite ," +
"(select (select nama from AppRootCategory where id=AppContent.ROOT_CATEGORY) from AppContent where id=AppRecentView.content_id) as category_name  ,(select is_sample from AppContent where id=AppRecentView.content_id) as is_sample " + rental_field_ext + "" +
" from AppRecentView " +

" where " +
" (content_id in (select id from AppContent where id_bound=\"" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "\") ) " +
"  and (content_id in (select id from AppContent where ((source_content=\"" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "\") and (account_bound=\"" + HelperContent.FENDAZA_AUTHOR_CODE + "\")) " +
" or ((source_content=\"" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "\") and (account_bound=\"" + config.eduMarketID + "\"))  ) ) " +
" " +
" order by id desc ");
				HelperGeneral.log("list fav B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";
						itmData_1 += "\"" +  HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}
				HelperGeneral.log("data for home data level recent view : " + dataPart_1);

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Returns favorites page by page as {"status":"ok","items":[...]}, with the same paging
		/// rule as processLogicListContent and the same rental handling.
		/// </summary>
		public string getFavoriteData(Activity mainActivity,  int start =1, int length = 0) {
			string jsonRetVal = "";
			string itmDatas = "";
			string dataPart_1 = "";
			string limit_1 = "";
			string limit_2 = "";

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				// Used only to decide the limit and offset clauses.
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) and (is_favorite='T')");
				HelperGeneral.log("list fav A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + length.ToString() + "";
					if ((start > 0) && (start <= total_all_rec_id)) {
						limit_2 += " offset " + start.ToString() ;
					}
				}

				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) and (is_favorite='T') order by nama_id " + limit_1 + " " + limit_2 + "");
				HelperGeneral.log("list fav B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {

							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Pages through every in-scope item. Each item also carries its custom category id under
		/// the label key. The custom category name is selected but not emitted.
		/// </summary>
		public string getViewAll(Activity mainActivity, int start = 1, int length = 0) {
			string jsonRetVal = "";
			string itmDatas = "";
			string dataPart_1 = "";
			string limit_1 = "";
			string limit_2 = "";

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				// Counts all in-scope items; used only for the paging clauses.
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) ");
				HelperGeneral.log("list view all A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + length.ToString() + "";
					if ((start > 0) && (start <= total_all_rec_id)) {
						limit_2 += " offset " + start.ToString();
					}
				}

				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name, custom_root_category_id, (select label from AppCustomRootCategory where id=AppContent.custom_root_category_id) as custom_root_category_name  ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  order by nama_id " + limit_1 + " " + limit_2 + "");
				HelperGeneral.log("list view all B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";
						// "-" here means the item has no custom category.
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_LABEL_ID + "\":\"" + itmDat.custom_root_category_id + "\",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Like getViewAll, but only for items whose custom category is "-", meaning those with no
		/// user category.
		/// </summary>
		public string getViewNonRoot(Activity mainActivity, int start = 1, int length = 0) {
			string jsonRetVal = "";
			string itmDatas = "";
			string dataPart_1 = "";
			string limit_1 = "";
			string limit_2 = "";

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				// The double-quoted "-" relies on allowDoubleQuotedStrings being enabled on the
				// connection.
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) " + " and (custom_root_category_id=\"-\") ");
				HelperGeneral.log("list view all A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + length.ToString() + "";
					if ((start > 0) && (start <= total_all_rec_id)) {
						limit_2 += " offset " + start.ToString();
					}
				}

				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name,  custom_root_category_id, (select label from AppCustomRootCategory where id=AppContent.custom_root_category_id) as custom_root_category_name  ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (custom_root_category_id=\"-\")  order by nama_id " + limit_1 + " " + limit_2 + "");
				HelperGeneral.log("list view all B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_LABEL_ID + "\":\"" + itmDat.custom_root_category_id + "\",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content    = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Like getViewAll, restricted to one custom category id, which is passed as a bound
		/// parameter to both the count and the list query.
		/// </summary>
		public string getViewInCategory(Activity mainActivity,string categoryID, int start = 1, int length = 0) {
			string jsonRetVal = "";
			string itmDatas = "";
			string dataPart_1 = "";
			string limit_1 = "";
			string limit_2 = "";

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) " + " and (custom_root_category_id=?) ", categoryID);
				HelperGeneral.log("list view all A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + length.ToString() + "";
					if ((start > 0) && (start <= total_all_rec_id)) {
						limit_2 += " offset " + start.ToString();
					}
				}

				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name,  custom_root_category_id, (select label from AppCustomRootCategory where id=AppContent.custom_root_category_id) as custom_root_category_name  ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (custom_root_category_id=?)  order by nama_id " + limit_1 + " " + limit_2 + "", categoryID);
				HelperGeneral.log("list view all B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_LABEL_ID + "\":\"" + itmDat.custom_root_category_id + "\",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content   = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Title search across all in-scope items. The lowercased key is wrapped in %, bound as a
		/// parameter, and paged like the other views.
		/// </summary>
		public string searchViewAllData(Activity mainActivity, string key, int start = 1, int length = 0) {
			string jsonRetVal = "";
			string itmDatas = "";
			string dataPart_1 = "";
			string limit_1 = "";
			string limit_2 = "";

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) and (lower(nama_id) like (?)) ", "%" + key.ToLower() + "%");
				HelperGeneral.log("list view all A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + length.ToString() + "";
					if ((start > 0) && (start <= total_all_rec_id)) {
						limit_2 += " offset " + start.ToString();
					}
				}

				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name,  custom_root_category_id, (select label from AppCustomRootCategory where id=AppContent.custom_root_category_id) as custom_root_category_name  ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (lower(nama_id) like (?))  order by nama_id " + limit_1 + " " + limit_2 + "", "%" + key.ToLower() + "%");
				HelperGeneral.log("list view all B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_LABEL_ID + "\":\"" + itmDat.custom_root_category_id + "\",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Title search limited to items with no custom category ("-"). The category condition is
		/// written in and the key is bound.
		/// </summary>
		public string searchViewNonRoot(Activity mainActivity, string key, int start = 1, int length = 0) {
			string jsonRetVal = "";
			string itmDatas = "";
			string dataPart_1 = "";
			string limit_1 = "";
			string limit_2 = "";

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) " + " and (custom_root_category_id=\"-\") and (lower(nama_id) like (?)) ", "%" + key.ToLower() + "%");
				HelperGeneral.log("list view all A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
 					limit_1 += " limit " + length.ToString() + "";
					if ((start > 0) && (start <= total_all_rec_id)) {
						limit_2 += " offset " + start.ToString();
					}
				}

				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name,  custom_root_category_id, (select label from AppCustomRootCategory where id=AppContent.custom_root_category_id) as custom_root_category_name  ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (custom_root_category_id=\"-\")  and (lower(nama_id) like (?))  order by nama_id " + limit_1 + " " + limit_2 + "", "%" + key.ToLower() + "%");
				HelperGeneral.log("list view all B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_LABEL_ID + "\":\"" + itmDat.custom_root_category_id + "\",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content   = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Title search inside one custom category. The category id and the key are bound in that
		/// order in both queries.
		/// </summary>
		public string searchViewInCategory(Activity mainActivity, string categoryID, string key,int start = 1, int length = 0) {
			string jsonRetVal = "";
			string itmDatas = "";
			string dataPart_1 = "";
			string limit_1 = "";
			string limit_2 = "";

			string rental_field = "";
			if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
				rental_field = ",rental_start,rental_acc_now,rental_end ";
			}

			lock (accessLock) {
				int total_all_rec_id = maincon.ExecuteScalar<int>("select count(id) from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) ) " + " and (custom_root_category_id=?)  and (lower(nama_id) like (?)) ", categoryID, "%" + key.ToLower() + "%");
				HelperGeneral.log("list view all A : " + total_all_rec_id.ToString());
				if (total_all_rec_id > 0) {
					limit_1 += " limit " + length.ToString() + "";
					if ((start > 0) && (start <= total_all_rec_id)) {
						limit_2 += " offset " + start.ToString();
					}
				}

				List<AppContentProcessList> qr = maincon.Query<AppContentProcessList>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite,(select nama from AppRootCategory where id=AppContent.root_category) as category_name,  custom_root_category_id, (select label from AppCustomRootCategory where id=AppContent.custom_root_category_id) as custom_root_category_name  ,is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) )  and (custom_root_category_id=?)  and (lower(nama_id) like (?))  order by nama_id " + limit_1 + " " + limit_2 + "", categoryID, "%" + key.ToLower() + "%");
				HelperGeneral.log("list view all B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					List<string> dataDeletion_id = new List<string>();
					List<string> dataKeepID = new List<string>();
					int dataCounter = 0;
					foreach (AppContentProcessList itmDat in qr) {
						// check day valid
						if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM && (itmDat.source_content != HelperContent.SOURCE_CONTENT_PREINSTALLED)) {
							if (!isRentalDayStillValid(itmDat.rental_start, itmDat.rental_acc_now, itmDat.rental_end)) {
								// delete this data from db system and all runtime data
								dataDeletion_id.Add(itmDat.id);
								continue;
							} else {
								dataKeepID.Add(itmDat.id);
							}
						}
						string itmData_1 = "{";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_KEY + "\":\"" + dataCounter.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_PACKAGE_ID + "\":\"" + itmDat.id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_TITLE + "\":\"" + itmDat.nama_id + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DESCRIPTION + "\":\"" + HelperGeneral.EscapeStringValue(itmDat.description) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IMAGE + "\":\"" + (itmDat.cover_image == "" ? HelperWebPattern.PATTERN_IMAGE_NOT_AVAILABLE : itmDat.cover_image) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_AUTHOR + "\":\"" + itmDat.producer_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_1 + "\":\"" + itmDat.category_name + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_CATEGORY_2 + "\":\"" + itmDat.recm_category + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_VERSION + "\":\"" + itmDat.verzione.ToString() + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISFAVORITE + "\":" + (itmDat.is_favorite == "T" ? "true" : "false") + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_DELETABLE + "\":" + (
							(
								(itmDat.producer_id.ToUpper() == HelperContent.FENDAZA_AUTHOR_CODE.ToUpper()) &&
								(itmDat.source_content.ToUpper() == HelperContent.SOURCE_CONTENT_PREINSTALLED.ToUpper())
							) ? "false" : "true"
						) + ",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE + "\":\"" + (itmDat.is_favorite == "T" ? HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE : HelperContent.JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE) + "\",";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_ISUPDATE + "\":false,";
						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_LABEL_ID + "\":\"" + itmDat.custom_root_category_id + "\",";

						itmData_1 += "\"" + HelperContent.JSON_LIST_CONTENT_IS_SAMPLE + "\":" + (itmDat.is_sample == "T" ? "true" : "false");
						itmData_1 += "},";
						itmDatas += itmData_1;
						dataCounter++;
					}
					if (itmDatas.EndsWith(",")) {
						itmDatas = itmDatas.Substring(0, itmDatas.Length - 1);
					}
					dataPart_1 = itmDatas;

					// handling invalid,outdated rental day
					if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
						if (dataDeletion_id.Count > 0) {
							foreach (string fn in dataDeletion_id) {
								List<string> data_runtime_file = null;
								string source_content   = "";
								if (removeContent(fn, out data_runtime_file, out source_content)) {
									// remove also the runtime file
									foreach (string data_fn in data_runtime_file) {
										Java.IO.File runtime_file = new Java.IO.File(mainActivity.GetExternalFilesDir(null).AbsoluteFile, HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + @"/" + data_fn);
										if (runtime_file.Exists()) {
											runtime_file.Delete();
										}
									}
									HelperGeneral.log("Need to remove expired rental data file for content deleted : " + fn);
									HelperAndroid.removeMarketContentFileAndFolder(fn);
									// remove from download thread
									(mainActivity as MainActivity).getDownloaderThread().removeDownloadFromList(fn);
									// remove from resource pooler
									(mainActivity as MainActivity).getResourceFetcherThread().clearAllQueue(fn);
								}
							}
						}

						if (dataKeepID.Count > 0) {
							foreach (string fn in dataKeepID) {
								updateRentalTimeStatus(fn);
							}
						}
					}
				} else {
					dataPart_1 = "";
				}

				jsonRetVal = "{";

				jsonRetVal += "\"status\":\"ok\",";
				jsonRetVal += "\"items\":[";
				if (dataPart_1 != "") {
					jsonRetVal += dataPart_1;
				}
				jsonRetVal += "]";

				jsonRetVal += "}";

			} // lockDBAccess

			return jsonRetVal;
		}

		/// <summary>
		/// Deletes a custom category after moving its items back to "-", with both steps in one
		/// transaction. Returns an error JSON with a translated message in brackets unless the
		/// category exists and the commit succeeds.
		/// </summary>
		public string removeCustomCategory(Activity mainActivity,string categoryID) {
			string retVal = "{\"status\":\"error\",\"message\":\"[" + ((mainActivity as MainActivity).translateLang("player.mainui.del_custom_cat_failed")) + "]\"}";
			HelperGeneral.log("custom category removal started : " + categoryID);
			lock (accessLock) {
				List<AppCustomRootCategory> qr = maincon.Query<AppCustomRootCategory>("select id from AppCustomRootCategory where (id=?) ", categoryID);
				if (qr.Count == 1) {
					maincon.BeginTransaction();
					try {
						// Items are reset before the category row is deleted, so a rollback leaves
						// both tables as they were.
						maincon.Execute("update AppContent "+
						"  set custom_root_category_id=\"-\" where (custom_root_category_id=?) ", categoryID);
						maincon.Execute("delete from AppCustomRootCategory where (id=?)", categoryID);
						maincon.Commit();
						retVal = "{\"status\":\"ok\",\"message\":\"[" + ((mainActivity as MainActivity).translateLang("player.mainui.del_custom_cat_ok")) + "]\"}";
					} catch (Exception ex) {
						HelperGeneral.log("custom category removal exception :" + ex.Message);
						maincon.Rollback();
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Creates a custom category whose id is the SHA-1 of the lowercased name, so "Science" and
		/// "science" get the same id. An existing match keeps the default error result.
		/// </summary>
		public string addCustomCategory(Activity mainActivity,string categoryName) {
			string retVal = "{\"status\":\"error\",\"message\":\"[" + ((mainActivity as MainActivity).translateLang("player.mainui.add_custom_cat_failed")) + "]\"}";
			HelperGeneral.log("custom category addition started : " + categoryName);
			lock (accessLock) {
				List<AppCustomRootCategory> qr = maincon.Query<AppCustomRootCategory>("select id from AppCustomRootCategory where (id=?)  or ( lower(label=? ) ) ", HelperAndroid.HelperCrypto.hashSHA1(categoryName.ToLower()), categoryName.ToLower());
				if (qr.Count <= 0) {
					maincon.BeginTransaction();
					try {
						AppCustomRootCategory dat = new AppCustomRootCategory() { id = HelperAndroid.HelperCrypto.hashSHA1(categoryName.ToLower()), label = categoryName };
						maincon.Insert(dat);
						maincon.Commit();
						// Example success: {"status":"ok","data":{"title":"Science","id":"<sha1 of
						// science>"}}. The title keeps the case it was entered with.
						retVal = "{\"status\":\"ok\",\"data\":{\"title\":\"" + categoryName + "\",\"id\":\"" + HelperAndroid.HelperCrypto.hashSHA1(categoryName.ToLower()) + "\"}}";
					} catch (Exception ex) {
						HelperGeneral.log("custom category insertion exception :" + ex.Message);
						maincon.Rollback();
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Moves one item into a custom category. The category id must match exactly one row in
		/// AppCustomRootCategory, so moving to "-" succeeds only when a category row with id "-"
		/// exists. The update matches the package id alone, without device scope.
		/// </summary>
		public string entryBookCustomCategory(Activity mainActivity, string packageID, string categoryIDCore) {
			string retVal = "{\"status\":\"error\",\"message\":\"[" + ((mainActivity as MainActivity).translateLang("player.mainui.move_content_to_custom_cat_failed")) + "]\"}";
			HelperGeneral.log("custom category entry started : " + categoryIDCore +" --- " + packageID);
			lock (accessLock) {
				string categoryID = categoryIDCore;
				// The no-label pattern is compared in lowercase and maps to "-", the value that
				// means no custom category.
				if (categoryID.ToLower() == HelperWebPattern.LOCAL_JALRATRA_SERVER_PATTERN_MOVE_BOOK_CATEGORY_NOLABEL) {
					categoryID = "-";
				}

				List<AppCustomRootCategory> qr = maincon.Query<AppCustomRootCategory>("select id from AppCustomRootCategory where (id=?) ", categoryID);
				if (qr.Count == 1) {
					maincon.BeginTransaction();
					try {
						maincon.Execute("update AppContent " +
						"  set CUSTOM_ROOT_CATEGORY_ID=? where (id=?) ", categoryID, packageID);
						maincon.Commit();
						retVal = "{\"status\":\"ok\",\"message\":\"[" + ((mainActivity as MainActivity).translateLang("player.mainui.move_content_to_custom_cat_ok")) + "]\"}";
					} catch (Exception ex) {
						HelperGeneral.log("custom category entry exception :" + ex.Message);
						maincon.Rollback();
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Lists user categories as {"status":"ok","items":[{"title":..,"id":..}]}. The "-" row is
		/// left out, and an empty table gives an empty items array.
		/// </summary>
		public string listAllCustomCategory(Activity mainActivity) {
			string retVal = "";
			lock (accessLock) {
				List<AppCustomRootCategory> qr = maincon.Query<AppCustomRootCategory>("select id,label from AppCustomRootCategory where (id<>\"-\") ");
				HelperGeneral.log("list data B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					int dataCounter = 0;
					foreach (AppCustomRootCategory dat in qr) {

						string itmData_1 = "";
						// The comma goes before every item except the first, so the text never
						// ends with one and the trim below never applies.
						if (dataCounter > 0) {
							itmData_1 += ",";
						}
						itmData_1 += "{";

						itmData_1 += "\"title\":\"" + dat.label + "\",";
						itmData_1 += "\"id\":\"" + dat.id + "\"";

						itmData_1 += "}";
						retVal += itmData_1;
						dataCounter++;
					}
					if (retVal.EndsWith(",")) {
						retVal = retVal.Substring(0, retVal.Length - 1);
					}
				}
			}
			return "{\"status\":\"ok\",\"items\":[" + retVal + "]}";
		}

		/// <summary>
		/// Lists saved-data records of one component of one content item. The records are returned
		/// only if the content is in scope. The returned objects carry only id, binary flag, type,
		/// description and date marker.
		/// </summary>
		public List<ContentSaveData> storageAPIListData(string contentID, string componentID, string filterType="") {
			List<ContentSaveData> retVal = null;
			string storageSQL = "select id,is_binary,data_type,description, date_marker  from ContentSaveData  where (content_id in (select id " +
				" from AppContent " +
				" where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') " +
				" and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) " +
				" or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "')) " +
				" ) " +
				" )) " +
				" and (content_id=?) and (component_id=?)";
			HelperGeneral.log("storage api db get list : " + storageSQL);
			lock (accessLock) {
				retVal = maincon.Query<ContentSaveData>(storageSQL, contentID, componentID);
			}
			HelperGeneral.log("storage api db get list DB OK");
			return retVal;
		}

		/// <summary>
		/// Returns [is_binary, data_file] for one record, or null when the id does not match
		/// exactly one record.
		/// </summary>
		public List<string> storageAPIGetDataFilename(string uid) {
			List<string> retVal = null;
			string storageSQL = "select is_binary,data_file  from ContentSaveData  where id=?";
			lock (accessLock) {
				List<ContentSaveData> qr = maincon.Query<ContentSaveData>(storageSQL, uid);
				if (qr.Count == 1) {
					retVal = new List<string>();
					retVal.Add(qr[0].is_binary);
					retVal.Add(qr[0].data_file);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Deletes one saved-data record and returns its file name for the caller to delete.
		/// Returns "" and deletes nothing when the id is unknown.
		/// </summary>
		public string storageAPIRemoveItem(string uid) {
			string retVal = "";
			string storageSQL = "select data_file  from ContentSaveData  where id=?";
			lock (accessLock) {
				List<ContentSaveData> qr = maincon.Query<ContentSaveData>(storageSQL, uid);
				if (qr.Count == 1) {
					retVal = qr[0].data_file;
					maincon.Execute("delete from ContentSaveData where (id=?)", uid);
				}
			}
			return retVal;
		}
		
		/// <summary>
		/// Stores or replaces a saved-data record for an in-scope content item. It returns [record
		/// id, date marker], or null when the content does not match exactly one in-scope row. An
		/// empty updateID inserts a record with a new random id; any other value writes a full
		/// replacement record under that id.
		/// </summary>
		public List<string> storageAPISaveItem(string file_resource, string contentID, string componentID, bool isBinary, string dataType, string description, string updateID = "") {
			List<string> retVal = null;
			string storageSQL = "select count(id)  from AppContent  where (id=?) and (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') "+
				" and ( ((source_content='" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') and (account_bound='" + HelperContent.FENDAZA_AUTHOR_CODE + "')) "+
				" or ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "'))  "+
				" )";
			HelperGeneral.log("storage db save zone : " + storageSQL);
			lock (accessLock) {
				int counterPresenceData = maincon.ExecuteScalar<int>(storageSQL, contentID);
				HelperGeneral.log("storage db save zone detect counter : " + counterPresenceData.ToString());
				// The content must be in scope exactly once; otherwise nothing is written.
				if (counterPresenceData == 1) {
					string genRandomID = HelperAndroid.genRandomID();
					string nowDate = HelperGeneral.getFormattedDateTime();
					// The binary flag is stored as "T" or "F".
					string DB_isBinary = "F";
					if (isBinary) {
						DB_isBinary = "T";
					}
					if (updateID == "") {
						// new insert
						ContentSaveData itmContent = new ContentSaveData();

						itmContent.id = genRandomID;
						itmContent.content_id = contentID;
						itmContent.is_binary = DB_isBinary;
						itmContent.component_id = componentID;
						itmContent.data_type = dataType;
						itmContent.data_file = file_resource;
						itmContent.description = description;
						itmContent.date_marker = nowDate;

						maincon.Insert(itmContent);

						retVal = new List<string>();
						retVal.Add(genRandomID);
						retVal.Add(nowDate);
					} else {
						HelperGeneral.log("storage db save zone update  : " + updateID);
						// update existing item
						ContentSaveData itmContent = new ContentSaveData();

						itmContent.id = updateID;
						itmContent.content_id = contentID;
						itmContent.is_binary = DB_isBinary;
						itmContent.component_id = componentID;
						itmContent.data_type = dataType;
						itmContent.description = description;
						itmContent.date_marker = nowDate;
						itmContent.data_file = file_resource;


						HelperGeneral.log("storage db save zone update  performed ");
						maincon.Update(itmContent);
						retVal = new List<string>();
						retVal.Add(updateID);
						retVal.Add(nowDate);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Moves this device's market content for the current market account into
		/// AppContentArchive. It then removes all non-preinstalled content for the device, moves
		/// the account's user notes into their archive table, and deletes every custom category
		/// except "-". On any exception it rolls back, logs, and throws a new Exception carrying
		/// only the message.
		/// </summary>
		public void moveAllContentFromCurrentUserToArchive() {
			try {
				HelperGeneral.log("move all content to archive : systemID=" + config.systemID+" , edumarketID = "+config.eduMarketID);
				HelperAndroid.logAndroid("move all content to archive : systemID=" + config.systemID + " , edumarketID = " + config.eduMarketID);

				// Without the PLAYER_USE_MID_VIRTUAL flag, the previous archive for this device
				// and account is cleared first, so the archive ends up holding only this move.
				if (!HelperGeneral.PLAYER_USE_MID_VIRTUAL) {
					maincon.Execute("delete from AppContentArchive where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and  ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "'))  ");
				}
				

				String rental_field = "";
				if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
					rental_field = ",rental_start,rental_acc_now,rental_end ";
				}
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,id_bound, account_bound, description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite, custom_root_category_id, is_sample " + rental_field + " from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and  ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "'))  ");
				HelperGeneral.log("list view all B : " + qr.Count.ToString());
				HelperAndroid.logAndroid("list view all B : " + qr.Count.ToString());
				if (qr.Count > 0) {
					foreach (AppContent dat in qr) {
						bool doArchiving = true;
						// With the PLAYER_USE_MID_VIRTUAL flag, items already archived are skipped
						// and their earlier copies kept.
						if (HelperGeneral.PLAYER_USE_MID_VIRTUAL) {
							if (maincon.Query<AppContentArchive>("select id  from AppContentArchive where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and  ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "'))   and (id='"+dat.id+"')").Count > 0) {
								doArchiving = false;
							}
						}
						if (doArchiving) {
							AppContentArchive data = new AppContentArchive() { id = dat.id, nama_id = dat.nama_id, source_content = dat.source_content, producer_id = dat.producer_id, producer_name = dat.producer_name, content_data = dat.content_data, id_bound = dat.id_bound, account_bound = dat.account_bound, description = dat.description, cover_image = dat.cover_image, pages = dat.pages, root_category = dat.root_category, recm_category = dat.recm_category, verzione = dat.verzione, content_model = dat.content_model, is_favorite = dat.is_favorite, is_sample = dat.is_sample };
							HelperAndroid.logAndroid("move content to archive ==> " + dat.id + " ==> data custom root : \"" + dat.custom_root_category_id + "\"");
							// The archive stores a category label instead of an id, so
							// restoreAllContentFromArchive can rebuild the category. A null or
							// blank value becomes "-", "-" stays "-", and a known id becomes its
							// label. An id with no matching category is kept as it is.
							if (dat.custom_root_category_id == null) {
								data.custom_root_category_id = "-";
							} else if (dat.custom_root_category_id == "-") {
								data.custom_root_category_id = dat.custom_root_category_id;
							} else if (dat.custom_root_category_id.Trim() == "") {
								data.custom_root_category_id = "-";
							} else {
								List<AppCustomRootCategory> qr2 = maincon.Query<AppCustomRootCategory>("select id,label  from AppCustomRootCategory where id='" + dat.custom_root_category_id + "'");
								if (qr2.Count == 1) {
									data.custom_root_category_id = qr2[0].label;
								} else {
									data.custom_root_category_id = dat.custom_root_category_id;
								}
							}
							if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
								data.rental_start = dat.rental_start;
								data.rental_acc_now = dat.rental_acc_now;
								data.rental_end = dat.rental_end;
							}

							maincon.Insert(data);
						}
					}
				}
				// Deletes every non-preinstalled row bound to this device, whatever account it was
				// bound to, not only the rows archived above.
				maincon.Execute("delete from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and  ((source_content<>'" + HelperContent.SOURCE_CONTENT_PREINSTALLED + "') )  ");
				List<UserNotes> qrTmp2 = maincon.Query<UserNotes>("select id,page_index,coord_x,coord_y,title,notes_type,notes_data,content_id,account_bound from UserNotes where  (account_bound='" + config.eduMarketID + "') ");
				HelperGeneral.log("list view all notes in archiving  : " + qrTmp2.Count.ToString());
				if (qrTmp2.Count > 0) {
					foreach(UserNotes usr in qrTmp2) {
						// Notes are matched by market account only and are copied field by field
						// into the archive table before the live rows are deleted.
						UserNotesArchive dataTmp = new UserNotesArchive() { account_bound = usr.account_bound, content_id = usr.content_id, coord_x = usr.coord_x, coord_y = usr.coord_y, id = usr.id, id_bound = usr.id, notes_data = usr.notes_data, notes_type = usr.notes_type, title = usr.title, page_index = usr.page_index };
						maincon.Insert(dataTmp);
					}
					maincon.Execute("delete from UserNotes where (account_bound='" + config.eduMarketID + "') ");
				}
				// The "-" row survives, while every user category is removed; their labels live on
				// in the archived items.
				maincon.Execute("delete from AppCustomRootCategory where id<>'-'");
				maincon.Commit();
				HelperGeneral.log("move all content to archive done");
			} catch (Exception ex) {
				maincon.Rollback();

				HelperAndroid.logAndroid("Move all content to archive error : " + ex.Message);
				HelperGeneral.log("Move all content to archive error: "+ex.Message);

				throw new Exception(ex.Message);
			}
		}

		
		/// <summary>
		/// Copies archived market content for this device and account back into AppContent inside
		/// one transaction, rebuilding custom categories from their stored labels. It also restores
		/// the account's archived notes, and then removes what was restored from the archive. Any
		/// exception rolls everything back and is only logged.
		/// </summary>
		public void restoreAllContentFromArchive(Dictionary<string,string> myContent = null) {
			maincon.BeginTransaction();
			try {
				HelperGeneral.log("restore all content from archive : systemID=" + config.systemID + " , edumarketID = " + config.eduMarketID);
				HelperAndroid.logAndroid("restore all content from archive : systemID=" + config.systemID + " , edumarketID = " + config.eduMarketID);

				// Only logs the ids that were passed in.
				if (myContent != null && myContent.Count > 0) {
					HelperGeneral.log("we have content restoration : ");
					foreach (string idx in myContent.Keys) {
						HelperGeneral.log("==>  " + idx);
					}

				}

				String rental_field = "";
				if (HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
					rental_field = ",rental_start,rental_acc_now,rental_end ";
				}

				List<AppContentArchive> qr = maincon.Query<AppContentArchive>("select id,nama_id,source_content,producer_id,producer_name,content_data,id_bound, account_bound, description, cover_image,pages,root_category,recm_category,verzione, content_model,is_favorite, custom_root_category_id, is_sample " + rental_field + " from AppContentArchive where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and  ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "'))  ");
				Dictionary<string, string> receivedContent = new Dictionary<string, string>();
				if (qr.Count > 0) {
					foreach (AppContentArchive dat in qr) {
						bool doRestoration = true;
						// With the PLAYER_USE_MID_VIRTUAL flag and a map given, only ids present
						// in the map come back, together with every sample. Without the flag,
						// every archived item is restored.
						if (HelperGeneral.PLAYER_USE_MID_VIRTUAL && myContent != null) {
							HelperGeneral.log("restoration consideration for : " + dat.id);
							HelperAndroid.logAndroid("restoration consideration for : " + dat.id);
							if (!myContent.ContainsKey(dat.id)) {
								if(!dat.id.EndsWith(HelperEduStore.DEPLOY_SAMPLE_PAGE_ID_POSTFIX)) {
									doRestoration = false;
									HelperGeneral.log("restoration consideration OK for : " + dat.id);
									HelperAndroid.logAndroid("restoration consideration OK for : " + dat.id);
								}
							}
						}
						if (doRestoration) {
							AppContent data = new AppContent() { 
								id = dat.id, 
								nama_id = dat.nama_id, 
								source_content = dat.source_content, 
								producer_id = dat.producer_id, 
								producer_name = dat.producer_name, 
								content_data = dat.content_data, 
								id_bound = dat.id_bound, 
								account_bound = dat.account_bound, 
								description = dat.description, 
								cover_image = dat.cover_image, 
								pages = dat.pages, 
								root_category = dat.root_category, 
								recm_category = dat.recm_category, 
								verzione = dat.verzione, 
								content_model = dat.content_model, 
								is_favorite = dat.is_favorite, 
								is_sample = dat.is_sample 
							};
							if (dat.custom_root_category_id == null) {
								data.custom_root_category_id = "-";
							} else if (dat.custom_root_category_id == "-") {
								data.custom_root_category_id = dat.custom_root_category_id;
							} else if (dat.custom_root_category_id.Trim() == "") {
								data.custom_root_category_id = "-";
							} else {
								// Rebuilds the category from its label, using the same id rule as
								// addCustomCategory. Example: the label "Science" creates or
								// replaces the category with id SHA-1("science") and assigns that
								// id to the item. If this step fails, the item falls back to "-".
								try {
									AppCustomRootCategory cc = new AppCustomRootCategory() { id = HelperAndroid.HelperCrypto.hashSHA1(dat.custom_root_category_id.ToLower()), label = dat.custom_root_category_id };
									maincon.InsertOrReplace(cc);
									data.custom_root_category_id = HelperAndroid.HelperCrypto.hashSHA1(dat.custom_root_category_id.ToLower()); 
								} catch (Exception ex) {
									data.custom_root_category_id = "-";
								}
							}
							if(HelperGeneral.DRATALIN_USE_DAY_OWNED_MECHANISM) {
								data.rental_start = dat.rental_start;
								data.rental_acc_now = dat.rental_acc_now;
								data.rental_end = dat.rental_end;
							}
							maincon.Insert(data);
							// Records which ids were restored, for the archive cleanup below.
							receivedContent[dat.id] = dat.id;
						}
					}
				}
				// With the PLAYER_USE_MID_VIRTUAL flag and a map given, the archive is kept whole
				// when the map is empty or nothing was restored.
				bool doRemovalFromArchive = true;
				if (HelperGeneral.PLAYER_USE_MID_VIRTUAL && myContent != null) {
					if (myContent.Count <= 0) {
						doRemovalFromArchive = false;
					} else if (receivedContent.Count <= 0) {
						doRemovalFromArchive = false;
					}
				}
				// Archived notes for the account are inserted whether or not any content was
				// restored.
				List<UserNotesArchive> qrTmp2 = maincon.Query<UserNotesArchive>("select id,page_index,coord_x,coord_y,title,notes_type,notes_data,content_id,account_bound from UserNotesArchive where  (account_bound='" + config.eduMarketID + "') ");
				HelperGeneral.log("list view all notes archive in restoration  : " + qrTmp2.Count.ToString());
				if (qrTmp2.Count > 0) {
					foreach(UserNotesArchive usr in qrTmp2) {
						UserNotes dataTmp = new UserNotes() { account_bound = usr.account_bound, content_id = usr.content_id, coord_x = usr.coord_x, coord_y = usr.coord_y, id = usr.id, notes_data = usr.notes_data, notes_type = usr.notes_type, title = usr.title, page_index = usr.page_index };
						maincon.Insert(dataTmp);
					}
				}

				if (doRemovalFromArchive) {
					string limitter = "";
					// With the PLAYER_USE_MID_VIRTUAL flag, only the restored ids leave the
					// archive. Example: restored a and b add " and (id in ('a','b'))". Without the
					// flag, the whole archive for the device and account is cleared.
					if (HelperGeneral.PLAYER_USE_MID_VIRTUAL && (receivedContent.Count > 0)) {
						string quotedIDList = "";
						foreach (string idx in receivedContent.Keys) {
							if (quotedIDList == "") {
								quotedIDList += "'" + idx + "'";
							}else {
								quotedIDList += ",'" + idx+"'";
							}
						}
						limitter = " and (id in (" + quotedIDList + "))";
					}
					HelperGeneral.log("data for removal restore from archive ==> " + limitter);
					HelperAndroid.logAndroid("data for removal restore from archive ==> " + limitter);
					maincon.Execute("delete from AppContentArchive where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "') and  ((source_content='" + HelperContent.SOURCE_CONTENT_FENDAZA_MARKET + "') and (account_bound='" + config.eduMarketID + "'))  "+ limitter);
					// The account's archived notes are cleared together with the content whenever
					// removal runs.
					maincon.Execute("delete from UserNotesArchive where (account_bound='" + config.eduMarketID + "') ");
				}
				maincon.Commit();
				HelperGeneral.log("restore all content from archive");
			} catch (Exception ex) {
				maincon.Rollback();
				HelperGeneral.log("restore content failed : "+ex.Message);
				HelperAndroid.logAndroid("restore content failed : "+ex.Message);
			}
		}

		/// <summary>
		/// Records a pending voucher purchase once per order id and account. It returns true when
		/// the insert succeeds and also when the order already exists, in which case the stored row
		/// is left unchanged. It returns false only when the insert throws.
		/// </summary>
		public bool voucherSavePendingTransaction(string accountBound, string orderID, string itemName, long point, string datetimeOrder, string finalPrice, string origin, string pureResponseData, string paymentStatus, string specialToken = "", string specialSignature = "") {
			bool ret_val = false;


			if (!voucherCheckPendingOrderIDExist(orderID, accountBound)) {
				VoucherUnconfirmed voucher = new VoucherUnconfirmed();
				voucher.account_bound = accountBound;
				voucher.id = orderID;
				voucher.label = itemName;
				voucher.nominal_poin = point;
				voucher.origin = origin;
				voucher.price_final = finalPrice;
				voucher.response_data_pure = pureResponseData;
				voucher.special_signature = specialSignature;
				voucher.special_token = specialToken;
				voucher.status_payment = paymentStatus;
				voucher.time_order = datetimeOrder;
				HelperGeneral.log("controller db save data started : " + voucher.account_bound + " , " + voucher.id + " , " + voucher.label + " , " + voucher.origin + " , " + voucher.price_final + " , " + voucher.response_data_pure + " , " + voucher.special_signature + " , " + voucher.status_payment + " , " + voucher.time_order);
				lock (accessLock) {
					try {
						maincon.Insert(voucher);
						ret_val = true;
					} catch (Exception ex) {
						HelperGeneral.log("controller db save data failed : " + ex.Message + " ==> " + ex.StackTrace);
						ret_val = false;
					}
				}
			} else {
				ret_val = true;
			}
			return ret_val;
		}

		/// <summary>
		/// Changes the payment status of an existing pending order. Returns false when the order is
		/// missing for that account or no row changed. The update itself matches the order id
		/// alone.
		/// </summary>
		public bool voucherUpdatePendingTransactionStatus(string accountBound,string orderID,string paymentStatus) {
			bool ret_val = false;
			if (voucherCheckPendingOrderIDExist(orderID, accountBound)) {
				string sql = "update VOUCHERUNCONFIRMED set STATUS_PAYMENT=? where id=?";
				object[] sqlParams = { paymentStatus, orderID };
				lock (accessLock) {
					try {
						if (maincon.Execute(sql, sqlParams) >= 1) {
							ret_val = true;
						}
					} catch (Exception e) {
						ret_val = false;
					}

				}
			}
			return ret_val;
		}

		/// <summary>
		/// True only when exactly one pending row has this order id and account.
		/// </summary>
		public bool voucherCheckPendingOrderIDExist(string orderID,string accountBound) {
			bool ret_val = false;
			lock (accessLock) {
				if (maincon.ExecuteScalar<int>("select count(id) from VOUCHERUNCONFIRMED where (account_bound=?) and (id=?)", accountBound, orderID) == 1) {
					ret_val = true;
				}
			} // lock dbAccess
			return ret_val;
		}

		/// <summary>
		/// Returns the full pending record, or null when the order and account do not match exactly
		/// one row.
		/// </summary>
		public VoucherUnconfirmed voucherGetDetailData(string orderID,string accountBound) {
			VoucherUnconfirmed ret_val = null;
			lock (accessLock) {
				List<VoucherUnconfirmed> qr = maincon.Query<VoucherUnconfirmed>("select id,label,nominal_poin,time_order,price_final,origin,RESPONSE_DATA_PURE,STATUS_PAYMENT,ACCOUNT_BOUND,SPECIAL_TOKEN,SPECIAL_SIGNATURE from VOUCHERUNCONFIRMED where (id=?) and (account_bound=?)", orderID, accountBound);
				if (qr.Count == 1) {
					ret_val = qr[0];
				}
			} // lock dbAccess
			return ret_val;
		}

		/// <summary>
		/// Deletes the pending order for that account and returns true even when no row matched.
		/// </summary>
		public bool voucherDelPendingPurchase(string orderID,string accountBound) {
			bool retVal = false;
			lock (accessLock) {
				maincon.Execute("delete from VOUCHERUNCONFIRMED where (id=?) and (account_bound=?)", orderID, accountBound);
				retVal = true;
			}
			return retVal;
		}

		/// <summary>
		/// Returns the pending vouchers of one account keyed by order id, logging each one.
		/// Dictionary.Add throws if an order id appears twice.
		/// </summary>
		public IDictionary<string,VoucherUnconfirmed> voucherGetAllData(string accountBound) {
			IDictionary<string, VoucherUnconfirmed> retVal = new Dictionary<string, VoucherUnconfirmed>();
			HelperGeneral.log("controller db : get all voucher infornmed: "+accountBound);
			lock (accessLock) {
				List<VoucherUnconfirmed> qr = maincon.Query<VoucherUnconfirmed>("select id,label,nominal_poin,time_order,price_final,origin,response_data_pure,status_payment,account_bound,special_token,special_signature from VoucherUnconfirmed where (account_bound=?)", accountBound);
				HelperGeneral.log("controller db : get all voucher infornmed counter: " + qr.Count.ToString());
				foreach (VoucherUnconfirmed dat in qr) {
					HelperGeneral.log("data all temp voucher START PIECE");
					HelperGeneral.log("data all temp voucher : id=" + dat.id);
					HelperGeneral.log("data all temp voucher : label=" + dat.label);
					HelperGeneral.log("data all temp voucher : nominal_poin=" + dat.nominal_poin);
					HelperGeneral.log("data all temp voucher : price_final=" + dat.price_final);
					HelperGeneral.log("data all temp voucher : time_order=" + dat.time_order);
					HelperGeneral.log("data all temp voucher : origin=" + dat.origin);					
					HelperGeneral.log("data all temp voucher : status_payment=" + dat.status_payment);
					HelperGeneral.log("data all temp voucher END PIECE");
					retVal.Add(dat.id, dat);
				}
			} // lock dbAccess
			HelperGeneral.log("voucher get all data OK : " + retVal.Count.ToString());
			return retVal;
		}

		/// <summary>
		/// Groups the account's notes on one content item by page into
		/// {"status":"ok","items":[{"page":n,"notes":[...]}]}, with page numbers starting at 1.
		/// hasNotes is true only when the content exists and has at least one note. Any exception
		/// yields the empty result with status ok.
		/// </summary>
		public void notesGetAllData(string contentId,out bool hasNotes, out string notesJSON) {
			hasNotes = false;
			notesJSON = "{\"status\":\"ok\",\"items\":[]}";
			int maxPage = 0;
			lock (accessLock) {
				try {
					List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", contentId);
					if (qr.Count == 1) {
						// The content's page count limits which pages are emitted below.
						maxPage = qr[0].pages;
						List<UserNotes> qrTmp = maincon.Query<UserNotes>("select id,page_index,coord_x,coord_y,title,notes_type,notes_data from UserNotes where (content_id=?)  and (account_bound='" + config.eduMarketID + "')  order by page_index ", contentId);
						if (qrTmp.Count >= 1) {
							Dictionary<string, string> notesByPage = new Dictionary<string, string>();
							string notesData = "";
							int currentPageIndex = 0;
							foreach (UserNotes usr in qrTmp) {
								int pageIndex = usr.page_index;
								// Rows arrive sorted by page_index, so a change of index closes
								// the current group. Grouping starts at index 0.
								if (pageIndex != currentPageIndex) {
									if (notesData.Trim() != "") {
										notesByPage[currentPageIndex.ToString()] = notesData;
									}
									currentPageIndex = pageIndex;
									notesData = "";
								}
								string itm = "{";
								// JsonConvert.ToString produces a quoted and escaped JSON string,
								// unlike the plain concatenation used in the content lists.
								itm += "\"id\":" + JsonConvert.ToString(usr.id) + ",";
								itm += "\"title\":" + JsonConvert.ToString(usr.title) + ",";
								itm += "\"type\":" + JsonConvert.ToString(usr.notes_type) + ",";
								itm += "\"coordinate\":{";
								itm += "\"x\":" + usr.coord_x.ToString() + ",";
								itm += "\"y\":" + usr.coord_y.ToString();
								itm += "}";
								itm += "}";

								if (notesData.Trim() == "") {
									notesData = itm;
								} else {
									notesData = notesData + "," + itm;
								}

							}
							if (notesData.Trim() != "") {
								notesByPage[currentPageIndex.ToString()] = notesData;
							}
							notesJSON = "{\"status\":\"ok\",\"items\":[";
							bool hasPreviousPage = false;
							// Pages are emitted in order from index 0 up to pages minus 1, shown
							// from 1. Notes whose index is at or beyond the page count are
							// dropped. Example: indexes 0, 0 and 2 with 3 pages give page 1 with
							// two notes and page 3 with one.
							for (int i = 0; i < maxPage; i += 1) {
								if (notesByPage.ContainsKey(i.ToString())) {
									if (hasPreviousPage) {
										notesJSON += ",";
									}
									notesJSON += "{\"page\":" + (i + 1).ToString();
									notesJSON += ",\"notes\":[";
									notesJSON += notesByPage[i.ToString()];
									notesJSON += "]}";
									hasPreviousPage = true;
								}
							}
							notesJSON += "]}";
							hasNotes = true;
						}
					}
				} catch (Exception ex) {
					hasNotes = false;
					notesJSON = "{\"status\":\"ok\",\"items\":[]}";
				}
				HelperGeneral.log("db get all user ntoes : " + notesJSON);
			} // lock dbAccessL
		}

		/// <summary>
		/// Adds a positioned note for the current market account. notesPage starts at 1 and is
		/// stored as a 0-based index, so page 1 becomes 0. Nothing is written when the content is
		/// not bound to this device. An insert failure is rethrown with a new message.
		/// </summary>
		public void notesUserAddData(string contentID, int coordX, int coordY, string notesType,int notesPage,string notesTitle,string notesData) {
			string noteID = HelperAndroid.genRandomID();
			
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", contentID);
				if (qr.Count == 1) {
					UserNotes unt = new UserNotes();

					unt.id = noteID;
					unt.content_id = contentID;
					unt.account_bound = config.eduMarketID;
					unt.page_index = notesPage-1;
					unt.coord_x = coordX;
					unt.coord_y = coordY;
					unt.title = notesTitle;
					unt.notes_type = notesType;
					unt.notes_data = notesData;

					try {
						maincon.Insert(unt);
					} catch (Exception e) {
						HelperGeneral.log("user notes insert exception :" + e.Message);
						throw new Exception("error insert note system : " + e.Message);
					}
				}
			} // lock dbAccess
			HelperGeneral.log("note added with id : " + contentID);
		}
		
		/// <summary>
		/// Returns the account's notes for one page, with pageNumber starting at 1. A missing
		/// content item, a page without notes, or an exception all give an empty notes array with
		/// status ok.
		/// </summary>
		public string notesGetDataForPage(string contentId, int pageNumber) {
			string notesJSON = "{\"status\":\"ok\",\"page\":" + pageNumber.ToString() + ",\"notes\":[]}";
			
			lock (accessLock) {
				try {
					List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", contentId);
					if (qr.Count == 1) {
						// Converts the page number to the stored 0-based index. Example: page 3
						// reads page_index 2.
						List<UserNotes> qrTmp = maincon.Query<UserNotes>("select id,page_index,coord_x,coord_y,title,notes_type,notes_data from UserNotes where (content_id=?)  and (account_bound='" + config.eduMarketID + "')  and (page_index=" + (pageNumber - 1).ToString()+") ", contentId);
						if (qrTmp.Count >= 1) {
							string notesData = "";

							foreach (UserNotes usr in qrTmp) {
							
								string itm = "{";
								itm += "\"id\":" + JsonConvert.ToString(usr.id) + ",";
								itm += "\"title\":" + JsonConvert.ToString(usr.title) + ",";
								itm += "\"type\":" + JsonConvert.ToString(usr.notes_type) + ",";
								itm += "\"coordinate\":{";
								itm += "\"x\":" + usr.coord_x.ToString() + ",";
								itm += "\"y\":" + usr.coord_y.ToString();
								itm += "}";
								itm += "}";

								if (notesData.Trim() == "") {
									notesData = itm;
								} else {
									notesData = notesData + "," + itm;
								}
							}
							notesJSON = "{\"status\":\"ok\",\"page\":" + pageNumber.ToString() + ",\"notes\":[";
							notesJSON += notesData;
							notesJSON += "]}";
						}
					}
				} catch (Exception ex) {
					notesJSON = "{\"status\":\"ok\",\"page\":" + pageNumber.ToString() + ",\"notes\":[]}";
				}
				HelperGeneral.log("db get user notes for page" + pageNumber.ToString() + " : " + notesJSON);
			} // lock dbAccessL
			return notesJSON;
		}
		
		/// <summary>
		/// Returns one note's full data. pageIndex starts at 0 here and is reported plus 1. The
		/// default is an error status carrying only the page.
		/// </summary>
		public string notesGetDataDetail(string contentId, string noteID, int pageIndex) {
			string retVal = "{\"status\":\"error\",\"page\":" + (pageIndex+1).ToString() + "}";
			
			lock (accessLock) {
				try {
					List<UserNotes> qrTmp = maincon.Query<UserNotes>("select id,page_index,coord_x,coord_y,title,notes_type,notes_data from UserNotes where (content_id=?)  and (account_bound='" + config.eduMarketID + "')  and (page_index=" + pageIndex.ToString() + ")  and (id=?) ", contentId, noteID);
					HelperGeneral.log("detail for user notes A : " + qrTmp.Count.ToString());
					if (qrTmp.Count == 1) {
						HelperGeneral.log("detail for user notes B : " + qrTmp[0].id + "/" + noteID);
						// Confirms the returned row's id matches the requested id before building
						// the result.
						if (qrTmp[0].id == noteID) {
							// The id field carries the content id, not the note id.
							retVal = "{\"status\":\"ok\",\"page\":" + (pageIndex + 1).ToString() + ",\"id\":\"" + contentId + "\"";
							retVal += ",\"title\":" + JsonConvert.ToString(qrTmp[0].title) + ",";
							retVal += "\"type\":" + JsonConvert.ToString(qrTmp[0].notes_type) + ",";
							retVal += "\"data\":" + JsonConvert.ToString(qrTmp[0].notes_data)+",";
							retVal += "\"coordinate\":{";
							retVal += "\"x\":" + qrTmp[0].coord_x.ToString() + ",";
							retVal += "\"y\":" + qrTmp[0].coord_y.ToString();
							retVal += "}";
							retVal += "}";
						}
					}

				} catch (Exception ex) {
					retVal = "{\"status\":\"error\",\"page\":" + (pageIndex + 1).ToString() + "}";
					HelperGeneral.log("error in trying to open user notes for specific content : " + ex.Message);
				}
			} // lock dbAccessL
			HelperGeneral.log("db get user notes for page index " + pageIndex.ToString() + " : " + retVal);
			return retVal;
		}

		/// <summary>
		/// Replaces a note's title, type and data and leaves its position and page as they are. The
		/// content must be bound to this device, and the note must belong to it and to the current
		/// account. An update failure is rethrown with a new message.
		/// </summary>
		public string notesUserUpdateData(string contentID, string idNote, string notesType, string notesTitle, string notesData) {
			string retVal = "{\"status\":\"error\"}";
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", contentID);
				if (qr.Count == 1) {
					List<UserNotes> qrTmp = maincon.Query<UserNotes>("select id,page_index,coord_x,coord_y,title,notes_type,notes_data,content_id,account_bound from UserNotes where (content_id=?)  and (account_bound='" + config.eduMarketID + "')  and (id=?) ", contentID, idNote);
					if (qrTmp.Count == 1) {
						UserNotes unt = qrTmp[0];
						unt.title = notesTitle;
						unt.notes_type = notesType;
						unt.notes_data = notesData;
						try {
							maincon.Update(unt);
							retVal = "{\"status\":\"ok\"}";
						} catch (Exception e) {
							HelperGeneral.log("user notes update exception :" + e.Message);
							throw new Exception("error update note system : " + e.Message);
						}
					}
				}
			} // lock dbAccess
			HelperGeneral.log("note updated  with id : " + idNote);
			return retVal;
		}

		/// <summary>
		/// Deletes a note of a content item bound to this device. It returns ok whenever the
		/// content exists, even if no note matched. The delete does not check the account.
		/// </summary>
		public string notesRemoveData(string contentID, string idNote) {
			string retVal = "{\"status\":\"error\"}";
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", contentID);
				if (qr.Count == 1) {
					maincon.Execute("delete from UserNotes where (id=?) and (content_id=?) ", idNote, contentID);
					retVal = "{\"status\":\"ok\"}";
				}
			} // lock dbAccess
			HelperGeneral.log("note deletede with id : " + idNote);
			return retVal;
		}

		/// <summary>
		/// Deletes every note of the current account on one content item and returns ok when the
		/// content is bound to this device.
		/// </summary>
		public string notesClearForContent(string contentID) {
			string retVal = "{\"status\":\"error\"}";
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", contentID);
				if (qr.Count == 1) {
					maincon.Execute("delete from UserNotes where (content_id=?)  and (account_bound='" + config.eduMarketID + "') ", contentID);
					retVal = "{\"status\":\"ok\"}";
				}
			} // lock dbAccess
			HelperGeneral.log("note deletede with content id : " + contentID);
			return retVal;
		}

		/// <summary>
		/// Moves a note to new coordinates and leaves its text and page unchanged. Returns true
		/// only when the update succeeds; a failure is logged and returns false.
		/// </summary>
		public bool notesUserUpdateCoords(string contentID, string idNote, int coordX, int coordY) {
			bool retVal = false;
			lock (accessLock) {
				List<AppContent> qr = maincon.Query<AppContent>("select id,nama_id,source_content,producer_id,producer_name,content_data,description, cover_image,pages,root_category,verzione, content_model, is_favorite from AppContent where (id_bound='" + HelperAndroid.HelperCrypto.hashSHA1(config.systemID) + "')  and (id=?)", contentID);
				if (qr.Count == 1) {
					List<UserNotes> qrTmp = maincon.Query<UserNotes>("select id,page_index,coord_x,coord_y,title,notes_type,notes_data,content_id,account_bound from UserNotes where (content_id=?)  and (account_bound='" + config.eduMarketID + "')  and (id=?) ", contentID, idNote);
					if (qrTmp.Count == 1) {
						UserNotes unt = qrTmp[0];

						unt.coord_x = coordX;
						unt.coord_y = coordY;
						try {
							maincon.Update(unt);
							retVal = true;
						} catch (Exception e) {
							HelperGeneral.log("user notes update position exception :" + e.Message);
						}
					}
				}
			} // lock dbAccess
			HelperGeneral.log("note position updated  with id : " + idNote);
			return retVal;
		}
	}
}
