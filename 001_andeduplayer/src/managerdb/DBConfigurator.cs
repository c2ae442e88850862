/*
 * Brings the app's SQLite database up to HelperDB.DB_CURRENT_VERSION and, when the system id
 * stored in the database differs from the configured one, injects the starter content catalog. The
 * constructor takes the stored version and system id and runs execInit immediately unless ref_only
 * is set. execInit picks which performStruct_vN steps run, in ascending order; each step creates
 * or alters tables and rewrites the AppInfo version marker. execInit then calls
 * performDatainjectionDefault. getCurrentDBVersion reports the target version the constructor
 * settled on.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SQLite;

using HelperZone;

namespace and_eduplayer.managerdb
{
    class DBConfigurator
    {
        /// <summary>
        /// The connection is passed in by the caller and never closed here; every step issues its
        /// statements on it directly.
        /// </summary>
        private SQLiteConnection maincon;
        /// <summary>
        /// This is the schema version stored before this run. At exactly 0, execInit runs
        /// performStruct_v1 and every later step; below 0 it runs the later steps but not v1.
        /// </summary>
        private int existingDBVersion;
        /// <summary>
        /// The system id read from the database, compared with configSystemID to decide whether to
        /// inject data. When it is empty the mapper row is inserted rather than updated.
        /// </summary>
        private string existingDBSystemID;
        private string configSystemID;
        private int targetDBVersion;
        /// <summary>
        /// Used only to open the packaged starter data file.
        /// </summary>
        private Context mainActivity;

        
        /// <summary>
        /// With ref_only, the object only computes the next version for getCurrentDBVersion and
        /// touches no tables. Otherwise the whole upgrade and injection run synchronously inside
        /// the constructor, so a failing statement that is not caught can throw out of
        /// construction.
        /// </summary>
        public DBConfigurator(Context refActivity, SQLiteConnection maincon,int dbVersion, string dbSystemID, string configSystemID, bool ref_only=false)
        {
            this.maincon = maincon;
            this.existingDBSystemID = dbSystemID;
            this.existingDBVersion = dbVersion;
            this.configSystemID = configSystemID;
            this.mainActivity = refActivity;
            
            if (ref_only)
            {
                this.targetDBVersion = existingDBVersion + 1;  
            }
            else
            {
                execInit();
            }
           
        }

        private void execInit()
        {
            // The version after the stored one is the first step to apply; for example, stored 2
            // gives target 3.
            targetDBVersion = existingDBVersion + 1;
            HelperZone.HelperGeneral.log("DB configurator target db version=" + targetDBVersion);
            // A database already at or beyond DB_CURRENT_VERSION gets no structural step, though
            // the data injection below can still run.
            if (targetDBVersion <= HelperDB.DB_CURRENT_VERSION)
            {
                // Only a stored version of exactly 0 reaches v1, which creates the base tables and
                // inserts the first marker row.
                if (targetDBVersion == 1)
                {
                    performStruct_v1();
                }
                // For a fresh database the target jumps to the current version, and the
                // existingDBVersion <= 0 clauses below force every later step. getCurrentDBVersion
                // then returns DB_CURRENT_VERSION instead of 1.
                if (existingDBVersion <= 0) { targetDBVersion = HelperDB.DB_CURRENT_VERSION; }
                // Each condition holds for the target's own step and every later one, so steps
                // cascade upward once the outer check passes. Stored 1 (target 2) runs v2, v3 and
                // v4; stored 2 runs v3 and v4; stored 3 runs only v4.
                if ((targetDBVersion <= 2) || existingDBVersion <= 0)
                {
                    performStruct_v2();
                }

                if ((targetDBVersion <= 3)|| existingDBVersion <= 0)
                {
                    performStruct_v3();
                }
                
                if ((targetDBVersion <= 4) || existingDBVersion <= 0)
                {
                    performStruct_v4();
                }

                
            }
            
            // This check is independent of the version check, so a changed system id injects
            // content even on an up-to-date schema.
            if (existingDBSystemID != configSystemID)
            {
                performDatainjectionDefault();
            }
        }

        /// <summary>
        /// Adds the three rental columns to AppContent and AppContentArchive, creates the two
        /// user-note tables, and then sets the version marker to DB_CURRENT_VERSION.
        /// </summary>
        private void performStruct_v4()
        {
            HelperGeneral.log("perform DB struct 4 system start");
            // Each ALTER has its own empty catch because SQLite rejects adding a column that
            // already exists. On a fresh database, CreateTable<AppContent> in v1 has already made
            // these columns from the model's rental properties, so this ALTER fails and is skipped
            // while the next ones still run. NOT NULL is paired with DEFAULT (0) so existing rows
            // receive 0.
            SQLiteCommand sql = maincon.CreateCommand(@"ALTER TABLE AppContent ADD COLUMN rental_start INTEGER NOT NULL " +
                " ON CONFLICT FAIL " +
                " DEFAULT (0)");
            try
            {
                sql.ExecuteNonQuery();
            }
            catch (Exception) { }

            sql = maincon.CreateCommand(@"ALTER TABLE AppContent ADD COLUMN rental_acc_now INTEGER NOT NULL " +
                " ON CONFLICT FAIL " +
                " DEFAULT (0)");
            try
            {
                sql.ExecuteNonQuery();
            }
            catch (Exception) { }

            sql = maincon.CreateCommand(@"ALTER TABLE AppContent ADD COLUMN rental_end INTEGER NOT NULL " +
                " ON CONFLICT FAIL " +
                " DEFAULT (0)");
            try
            {
                sql.ExecuteNonQuery();
            }
            catch (Exception) { }

            // AppContentArchive is created by raw SQL in v2 without rental columns, so these three
            // ALTERs are what add them there.
            sql = maincon.CreateCommand(@"ALTER TABLE AppContentArchive ADD COLUMN rental_start INTEGER NOT NULL " +
                " ON CONFLICT FAIL " +
                " DEFAULT (0) ");
            try
            {
                sql.ExecuteNonQuery();
            }
            catch (Exception) { }

            sql = maincon.CreateCommand(@"ALTER TABLE AppContentArchive ADD COLUMN rental_acc_now INTEGER NOT NULL " +
                " ON CONFLICT FAIL " +
                " DEFAULT (0)");
            try
            {
                sql.ExecuteNonQuery();
            }
            catch (Exception) { }

            sql = maincon.CreateCommand(@"ALTER TABLE AppContentArchive ADD COLUMN rental_end INTEGER NOT NULL " +
                " ON CONFLICT FAIL " +
                " DEFAULT (0)");
            try
            {
                sql.ExecuteNonQuery();
            }
            catch (Exception) { }

            // "if not exists" lets this CREATE run without a try: a table left from an earlier run
            // is kept instead of raising. Notes are keyed by (id, content_id).
            sql = maincon.CreateCommand("CREATE TABLE if not exists UserNotes (" +
"   id varchar(100) NOT NULL ON CONFLICT FAIL " +
" , content_id varchar(100) NOT NULL ON CONFLICT FAIL " +
" , account_bound varchar(200) NOT NULL ON CONFLICT FAIL  " +
"  , page_index integer NOT NULL ON CONFLICT FAIL  " +
" , coord_x integer NOT NULL ON CONFLICT FAIL  " +
"  , coord_y integer NOT NULL ON CONFLICT FAIL  " +
"  , title varchar(100) NOT NULL ON CONFLICT FAIL " +
" , notes_type varchar(100) NOT NULL ON CONFLICT FAIL " +
" , notes_data text NOT NULL ON CONFLICT FAIL DEFAULT ('') " +
" , CONSTRAINT [sqlite_autoindex_USER_NOTES_1] " +
" PRIMARY KEY (id,content_id) ON CONFLICT FAIL)");
                sql.ExecuteNonQuery();

            // The archive variant adds id_bound to the key, so one note id can exist once for each
            // id_bound and content_id pair.
            sql = maincon.CreateCommand("CREATE TABLE if not exists UserNotesArchive (" +
" id varchar(100) NOT NULL ON CONFLICT FAIL " +
" ,id_bound varchar(100) NOT NULL ON CONFLICT FAIL " +
" ,  content_id varchar(100) NOT NULL ON CONFLICT FAIL " +
" ,account_bound varchar(200) NOT NULL ON CONFLICT FAIL  " +
"  , page_index integer NOT NULL ON CONFLICT FAIL  " +
" , coord_x integer NOT NULL ON CONFLICT FAIL  " +
"  , coord_y integer NOT NULL ON CONFLICT FAIL  " +
"  , title varchar(100) NOT NULL ON CONFLICT FAIL" +
" , notes_type varchar(100) NOT NULL ON CONFLICT FAIL" +
" , notes_data text NOT NULL ON CONFLICT FAIL DEFAULT ('') " +
" , CONSTRAINT [sqlite_autoindex_USER_NOTES_ARCHIVE_1] " +
" PRIMARY KEY (id,id_bound,content_id) ON CONFLICT FAIL)");
                sql.ExecuteNonQuery();

            // Update finds the AppInfo row by its key primary key and writes DB_CURRENT_VERSION
            // rather than 4. It changes nothing if no marker row exists; on a fresh database v1
            // inserts that row first.
            AppInfo key_db = new AppInfo()
            {
                key = HelperDB.DB_MARKER_VERSION,
                value_data = HelperDB.DB_CURRENT_VERSION.ToString()
            };
            maincon.Update(key_db);
            HelperGeneral.log("perform DB struct 4 system end");
        }

        /// <summary>
        /// Creates the VoucherUnconfirmed table keyed by id, then rewrites the version marker. All
        /// eleven columns are NOT NULL with no defaults, so every insert must supply each value.
        /// </summary>
        private void performStruct_v3()
        {
            HelperGeneral.log("perform DB struct 3 system start");
            SQLiteCommand sql = maincon.CreateCommand(@"CREATE TABLE if not exists VoucherUnconfirmed (" +
                "id VARCHAR(100) NOT NULL ON CONFLICT FAIL, " +
                "label VARCHAR(100) NOT NULL ON CONFLICT FAIL, " +
                "nominal_poin INTEGER NOT NULL ON CONFLICT FAIL, " +
                "time_order VARCHAR(50) NOT NULL ON CONFLICT FAIL," +
                "price_final VARCHAR(50) NOT NULL ON CONFLICT FAIL," +
                "origin VARCHAR(20) NOT NULL ON CONFLICT FAIL," +
                "response_data_pure text NOT NULL ON CONFLICT FAIL ," +
                "status_payment VARCHAR(20) NOT NULL ON CONFLICT FAIL , " +
                "account_bound VARCHAR(50) NOT NULL ON CONFLICT FAIL , " +
                "special_token text NOT NULL ON CONFLICT FAIL ," +
                "special_signature text NOT NULL ON CONFLICT FAIL ," +
                "constraint [sqlite_autoindex_VoucherUnconfirmed_1] " +
                "PRIMARY KEY (ID) ON CONFLICT FAIL)");
                sql.ExecuteNonQuery();
            //kunci baru
            AppInfo key_db = new AppInfo()
            {
                key = HelperDB.DB_MARKER_VERSION,
                value_data = HelperDB.DB_CURRENT_VERSION.ToString()
            };
            maincon.Update(key_db);
            HelperGeneral.log("perform DB struct 3 system end");
        }

        /// <summary>
        /// Adds is_sample to AppContent and creates AppContentArchive. Its primary key (id,
        /// id_bound, account_bound) lets one content id be stored once for each id_bound and
        /// account_bound pair.
        /// </summary>
        private void performStruct_v2()
        {
            HelperGeneral.log("perform DB struct 2 system start");
            // Same swallow-if-present pattern as v4: a fresh database already has is_sample from
            // the model, whose backing field defaults to "F" to match DEFAULT ('F').
            SQLiteCommand sql = maincon.CreateCommand(@"ALTER TABLE AppContent ADD COLUMN is_sample char(1) NOT NULL " +
                " ON CONFLICT FAIL " +
                " DEFAULT ('F') ");
            try
            {
                sql.ExecuteNonQuery();
            }
            catch (Exception) { }

            // There is no "if not exists" and no try, so this relies on AppContentArchive not
            // existing yet, which holds on the stored-0 and stored-1 paths that reach it. If it
            // throws, the marker update below is skipped.
            sql = maincon.CreateCommand("CREATE TABLE AppContentArchive (" +
                "id varchar(100) NOT NULL ON CONFLICT FAIL ," +
                "id_bound varchar(40) NOT NULL ON CONFLICT FAIL ," +
                "account_bound varchar(200) NOT NULL ON CONFLICT FAIL  ," +
                "nama_id varchar(100) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') ," +
                "source_content varchar(1) NOT NULL ON CONFLICT FAIL ," +
                "producer_id varchar(100) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') , " +
                "producer_name varchar(100) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') , " +
                "content_data varchar(100) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') , " +
                "description text NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') , " +
                "cover_image text NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') ," +
                "pages integer NOT NULL ON CONFLICT FAIL" +
                " DEFAULT (0) ," +
                "root_category text NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') ," +
                "recm_category varchar(100) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') , " +
                "verzione integer NOT NULL ON CONFLICT FAIL" +
                " DEFAULT (0) , " +
                "content_model integer NOT NULL ON CONFLICT FAIL " +
                " , " +
                "is_favorite varchar(1) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('F') ," +
                "custom_root_category_id varchar(100) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('') ," +
                "is_sample varchar(1) NOT NULL ON CONFLICT FAIL" +
                " DEFAULT ('F') ," +
                "CONSTRAINT [sqlite_autoindex_APP_CONTENT_ARCHIVE_1] " +
                "PRIMARY KEY (id,id_bound,account_bound) ON CONFLICT FAIL)");
            sql.ExecuteNonQuery();
            //kunci baru
            AppInfo key_db = new AppInfo()
            {
                key = HelperDB.DB_MARKER_VERSION,
                value_data = HelperDB.DB_CURRENT_VERSION.ToString()
            };
            maincon.Update(key_db);
            HelperGeneral.log("perform DB struct 2 system end");
        }

        /// <summary>
        /// Creates the six model tables through sqlite-net, which builds columns from each class's
        /// public properties. It then writes the marker, the placeholder rows and the fixed root
        /// category list.
        /// </summary>
        private void performStruct_v1 ()
        {

            // CreateTable turns MaxLength into varchar lengths and PrimaryKey into the key, so
            // AppContent's table already has is_sample and the rental columns.
            maincon.CreateTable<AppCustomRootCategory>();
            maincon.CreateTable<AppContent>();
            maincon.CreateTable<AppRootCategory>();
            maincon.CreateTable<ContentNotes>();
            maincon.CreateTable<AppRecentView>();
            maincon.CreateTable<ContentSaveData>();

            // The marker gets targetDBVersion, which is 1 on this path; later steps overwrite it
            // with DB_CURRENT_VERSION.
            AppInfo key_db = new AppInfo()
            {
                key = HelperDB.DB_MARKER_VERSION,
                value_data = targetDBVersion.ToString()
            };
            // execInit calls this method only when targetDBVersion is 1, so the insert branch is
            // the one taken there. Insert throws on a duplicate key if a marker row already
            // exists.
            if (targetDBVersion == 1)
            {
                maincon.Insert(key_db);

                // The "-" row matches the custom_root_category_id "-" written into every
                // AppContent row this class creates, and root category 0 matches the placeholder
                // row's root_category.
                AppCustomRootCategory acrc = new AppCustomRootCategory()
                {
                    id = "-",
                    label = ""
                };
                maincon.Insert(acrc);
                //root category id
                AppRootCategory rc = new AppRootCategory()
                {
                    id = 0,
                    nama = "-"
                };
                // Ids are grouped by hundreds: 1100, 1200, 1300 and 1400 head groups whose grades
                // follow just above them (1101 to 1106, 1201 to 1203, and so on), while 1001
                // stands alone.
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1001,//taman kanak-kanak
                    nama = "Taman Kanak-kanak"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1100,// sekolah dasar
                    nama = "Sekolah Dasar"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1101,//kelas 1 sekolah dasar
                    nama = "Kelas I"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1102,//kelas 2 sekolah dasar
                    nama = "Kelas II"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1103,//kelas 3 sekolah dasar
                    nama = "Kelas III"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1104,//kelas 4 sekolah dasar
                    nama = "Kelas IV"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1105,//kelas 5 sekolah dasar
                    nama = "Kelas V"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1106,//kelas 6 sekolah dasar
                    nama = "Kelas VI"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1200,//sekolah menengah pertama
                    nama = "Sekolah Menengah Pertama"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1201,//kelas 7 smp
                    nama = "Kelas VII"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1202,//kelas 8 smp
                    nama = "Kelas VIII"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1203,//kelas 9 smp
                    nama = "Kelas IX"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1300 ,//SMA
                    nama = "Sekolah Menengah Atas"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1301,//kelas 10 SMA
                    nama = "Kelas X"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1302,//kelas 11 SMA
                    nama = "Kelas XI"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1303,//kelas 12 SMA
                    nama = "Kelas XII"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1400,//SMK
                    nama = "Sekolah Menengah Kejuruan"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1401,//kelas 10 SMK
                    nama = "SMK Kelas X"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1402,//kelas 11 SMk
                    nama = "SMK Kelas XI"
                };
                maincon.Insert(rc);
                rc = new AppRootCategory()
                {
                    id = 1403,//kelas 12 smk
                    nama = "SMK Kelas XII"
                };
                maincon.Insert(rc);

                //data content

                AppContent ac = new AppContent()
                {
                    
                    id = "-",
                    nama_id = "-",
                    source_content = HelperContent.SOURCE_CONTENT_PREINSTALLED,
                    producer_id = "-",
                    producer_name = "-",
                    content_data = "-",
                    id_bound = "-",
                    account_bound = "-",
                    description = "-",
                    cover_image = "",
                    pages = 0,
                    root_category = 0,
                    recm_category = "-",
                    verzione = 0,
                    content_model = HelperContent.CONTENT_MODEL_HTML5_DEFAULT,
                    is_favorite = "F",
                    custom_root_category_id="-"
                };
                // The placeholder row's id "-" is a primary key, so an injected manifest with
                // package id "-" would fail on insert.
                maincon.Insert(ac);
            }
            else
            {
                // Rewrites the existing marker row instead of inserting when v1 runs with any
                // other target.
                maincon.Update(key_db);
            }
            HelperGeneral.log("DB configurator success performing struct V1");
        }

        /// <summary>
        /// Loads the starter manifest JSON from the app's OBB package and inserts one preinstalled
        /// AppContent row per manifest entry in a single transaction. It then records
        /// configSystemID in AppInfo.
        /// </summary>
        private void performDatainjectionDefault()
        {
            // The file name inside the resource folder is the SHA-1 hash of the starter name
            // constant, so the packaged file must be stored under that hashed name.
            byte[] tmp = HelperAndroid.getFileInOBBPackage(HelperWebPattern.PATTERN_BASE_RESOURCE_DATA + "/" + HelperAndroid.HelperCrypto.hashSHA1(HelperContent.DEPLOY_BASE_CONTENT_STARTER_NAME),this.mainActivity);
            HelperGeneral.log("JSON data injection prepare size : " + tmp.Length);
            // An empty file skips all inserts but still falls through to record the system id
            // below.
            if (tmp.Length > 0)
            {
                List<ContentManifest> mfList;
                try
                {
                    HelperGeneral.log("test data db inject default JSON : " + System.Text.UTF8Encoding.UTF8.GetString(tmp));
                    mfList = HelperContent.getContentManifestFromJSON(System.Text.UTF8Encoding.UTF8.GetString(tmp));
                    if (mfList != null && mfList.Count > 0)
                    {
                        // RunInTransaction commits all rows together. An exception from any row,
                        // such as a duplicate package id or a non-numeric category, rolls the
                        // whole batch back and reaches the catch below, so either every entry is
                        // inserted or none is.
                        maincon.RunInTransaction(() =>
                        {
                            foreach (ContentManifest cm in mfList)
                            {
                                string screenshot = cm.screenshot;
                                // Only a path starting with "data/" is made absolute: "data/a.png"
                                // becomes the HTTP prefix plus the player base plus "/data/a.png".
                                // Other values are stored as given.
                                if (screenshot.IndexOf("data/") == 0)
                                {
                                    screenshot = HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX + HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/" + screenshot;
                                }
                                // id_bound holds the SHA-1 of configSystemID, and content_data is
                                // the package id plus the JSON extension. root_category must parse
                                // as an integer, or Convert.ToInt32 throws and the transaction
                                // rolls back.
                                AppContent ac = new AppContent()
                                {
                                    
                                    id = cm.packageid,
                                    nama_id = cm.title,
                                    source_content = HelperContent.SOURCE_CONTENT_PREINSTALLED,
                                    producer_id = HelperContent.FENDAZA_AUTHOR_CODE,
                                    producer_name = HelperContent.FENDAZA_AUTHOR_NAME,
                                    content_data = cm.packageid + HelperHTTP.EXTENSION_JSON,
                                    id_bound = HelperAndroid.HelperCrypto.hashSHA1(this.configSystemID),
                                    account_bound = HelperContent.FENDAZA_AUTHOR_CODE,
                                    description = cm.description,
                                    cover_image = screenshot,
                                    pages = cm.totalpage,
                                    root_category = System.Convert.ToInt32(cm.categories[HelperContent.JSON_SUBKEY_CATEGORY_1]),
                                    recm_category = cm.categories[HelperContent.JSON_SUBKEY_CATEGORY_2],
                                    verzione = cm.version,
                                    content_model = HelperContent.CONTENT_MODEL_HTML5_DEFAULT,
                                    is_favorite = "F",
                                    custom_root_category_id="-"
                                };
                                maincon.Insert(ac);
                                HelperGeneral.log("test data db inject data content :" + cm.packageid + " :: " + ac.root_category + " :: " + ac.recm_category);
                            }

                        });
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the system id below is still recorded
                    // even when no content was inserted.
                    HelperGeneral.log("JSON manifest parsing error : " + ex.Message + " --> " + ex.StackTrace);
                }
            }
            // The mapper row is inserted when the stored id is empty and updated when it differs.
            // When called from execInit, this method runs only when the two ids differ.
            AppInfo system_id_db = new AppInfo()
            {
                key = HelperDB.DB_MARKER_SYSTEM_ID_MAPPER,
                value_data = configSystemID
            };
            if (this.existingDBSystemID == "")
            {
                maincon.Insert(system_id_db);
            }
            else if (this.existingDBSystemID != this.configSystemID)
            {
                maincon.Update(system_id_db);
            }
            HelperGeneral.log("DB configurator success performing default injection");
        }

        /// <summary>
        /// Returns the stored version plus 1 after ref_only or an upgrade, and DB_CURRENT_VERSION
        /// after a fresh setup, because execInit overwrites the target only in that case.
        /// </summary>
        public int getCurrentDBVersion()
        {
            return this.targetDBVersion;
        }

    }
}
