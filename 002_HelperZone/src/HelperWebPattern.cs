/*
 * Holds the string building blocks for the app's URLs, file paths, user-agent tokens and request
 * routes, all as public static fields. No methods act on them. Most values are literals. Some are
 * joined from fields declared above them, and C# runs those initializers once, top to bottom, when
 * the class is first used. A combined field therefore keeps the text its parts had at that moment.
 * Because none of the fields are const or readonly, any code can overwrite them later, and doing
 * so does not rebuild the fields that were combined from them.
 */
namespace HelperZone
{
    public sealed class HelperWebPattern
    {
        public HelperWebPattern() { }

        /* SECURITY */
        public static string JALRATRA_SECURITY_USER_AGENT = "";
        /// <summary>
        /// The agent tokens are all lowercase, so a case-sensitive search finds them only in text
        /// that is also lowercase.
        /// </summary>
        public static string JALRATRA_SECURITY_ANDROID_AGENT = "android";
        public static string JALRATRA_SECURITY_LINUX_AGENT = "linux";
        public static string JALRATRA_SECURITY_SAFARI_IOS_AGENT_CORE = "applewebkit";
        public static string JALRATRA_SECURITY_SAFARI_IOS_AGENT_IPAD = "ipad";
        public static string JALRATRA_SECURITY_SAFARI_IOS_AGENT_IPHONE = "iphone";
        public static string JALRATRA_SECURITY_SAFARI_IOS_AGENT_IPOD = "ipod";

        /* HTTP MAPPING PATTERN */
        public static string PATTERN_BASE_RESOURCE_DATA = "resourx";
        /// <summary>
        /// These are bare path segments with no slashes. The combined patterns further down add the
        /// "/" separators around them.
        /// </summary>
        public static string PATTERN_BASE_BSE_PLAYER = "bse-player";
        public static string PATTERN_BASE_BSE_CONTENT = "data";
        public static string PATTERN_BASE_LOCAL_RESOURCE = "res";
        public static string PATTERN_BASE_WIDGET_STORAGE = "get-local-storage";

        /// <summary>
        /// Unlike the bare segments above, these already carry their leading and trailing slashes,
        /// so they can be joined directly to other paths.
        /// </summary>
        public static string PATTERN_BASE_UI_ENGINE_CORE = "/fendaza/";
        public static string PATTERN_BASE_CONTENT_VIDEO = "video";
        public static string PATTERN_BASE_CONTENT_AUDIO = "audio";
        public static string PATTERN_BASE_CONTENT_IMAGE = "image";
        public static string PATTERN_BASE_CONTENT_COMPONENT = "component";
        public static string PATTERN_BASE_CONTENT_COMPONENT_WIDGETS = "widgets";
        public static string PATTERN_BASE_ENGINE_PAGES = "/pages/";
        public static string PATTERN_BASE_ENGINE_LOCALE = "/locale/";
        public static string PATTERN_BASE_ENGINE_FILES = "/files/";

        /* ENGINE | PATH and ACCESS*/
        public static string PATTERN_COMBINED_ENGINE_SECURITY = "";
        /// <summary>
        /// Each iOS entry is a path relative to the app bundle, with no scheme. Its _LOCAL twin
        /// swaps the "fendaza" folder for "edulocal". The trailing "?" expects a query string to be
        /// appended.
        /// </summary>
        public static string PATTERN_COMBINED_ENGINE_ACCESS_BASE_IOS = "Content/fendaza/index.html?";
        public static string PATTERN_COMBINED_ENGINE_ACCESS_BASE_IOS_LOCAL = "Content/edulocal/index.html?";

        /// <summary>
        /// These are the same folders as the access bases above, without "index.html?" and without
        /// a trailing slash.
        /// </summary>
        public static string PATTERN_COMBINED_ENGINE_FOLDER_BASE_IOS = "Content/fendaza";
        public static string PATTERN_COMBINED_ENGINE_FOLDER_BASE_IOS_LOCAL = "Content/edulocal";

        public static string PATTERN_COMBINED_PLAYER_CHAPTER_NAVIGATION_FILE_IOS = "Content/fendaza/bse-player/chapter.html";
        public static string PATTERN_COMBINED_PLAYER_CHAPTER_NAVIGATION_FILE_IOS_LOCAL = "Content/edulocal/bse-player/chapter.html";

        public static string PATTERN_COMBINED_PLAYER_CHAPTER_NAVIGATION_FILE_ANDROID = "fendaza/bse-player/chapter.html";
        public static string PATTERN_COMBINED_PLAYER_CHAPTER_NAVIGATION_FILE_ANDROID_LOCAL = "edulocal/bse-player/chapter.html";

        /// <summary>
        /// These are absolute asset URIs for Android. The base form ends in "?" so that a query can
        /// follow.
        /// </summary>
        public static string PATTERN_COMBINED_ENGINE_ACCESS_BASE = "file:///android_asset/fendaza/index.html?";
        public static string PATTERN_COMBINED_ENGINE_ACCESS_BASE_LOCAL = "file:///android_asset/edulocal/index.html?";

        /// <summary>
        /// This one ends in "#/" rather than "?", so text appended to it lands in the URL fragment
        /// instead of the query.
        /// </summary>
        public static string PATTERN_COMBINED_ENGINE_ACCESS = "file:///android_asset/fendaza/index.html#/";

        /// <summary>
        /// The "&amp;" form suits a URL that already holds a "?". The _SINGLE form opens the query
        /// on a URL that has none.
        /// </summary>
        public static string WEBSERVER_PLAYER_PARAM = "&curut=";
        public static string WEBSERVER_PLAYER_PARAM_SINGLE = "?curut=";

        /* CONTENT BASE PATH AND HTTP REQUEST */
        public static string PATTERN_COMBINED_HTTP_PREFIX = "http://localhost:" + HelperHTTP.HTTP_SERVER_PORT + "/";
        public static string PATTERN_COMBINED_CONTENT_ACCESS = PATTERN_COMBINED_HTTP_PREFIX + PATTERN_BASE_BSE_PLAYER + "/" + PATTERN_BASE_BSE_CONTENT + "/";
        /// <summary>
        /// Evaluates to "/bse-player/get-local-storage", a root-relative path with no host.
        /// </summary>
        public static string PATTERN_COMBINED_WIDGET_STORAGE = "/" + PATTERN_BASE_BSE_PLAYER + "/" + PATTERN_BASE_WIDGET_STORAGE;

        /* BSEPLAYER PATH AND ACCESS */
        public static string PATTERN_COMBINED_PLAYER_ACCESS_IOS = "Content/fendaza/bse-player/index.html?load=";
        public static string PATTERN_COMBINED_PLAYER_ACCESS_IOS_LOCAL = "Content/edulocal/bse-player/index.html?load=";

        public static string PATTERN_COMBINED_PLAYER_FOLDER_BASE_IOS = "Content/fendaza/bse-player";
        public static string PATTERN_COMBINED_PLAYER_FOLDER_BASE_IOS_LOCAL = "Content/edulocal/bse-player";

        /// <summary>
        /// The Android player URLs end in "load=", so the value to load is appended directly after
        /// them.
        /// </summary>
        public static string PATTERN_COMBINED_PLAYER_ACCESS = "file:///android_asset/fendaza/bse-player/index.html?load=";
        public static string PATTERN_COMBINED_PLAYER_ACCESS_LOCAL = "file:///android_asset/edulocal/bse-player/index.html?load=";

        /* SPECIAL - GENERIC PATH ACCESS */
        public static string PATTERN_ACCESS_ENGINE_GENERIC = "file:///android_asset/fendaza";
        public static string PATTERN_ACCESS_ENGINE_GENERIC_LOCAL = "file:///android_asset/edulocal";

        /* CUSTOM COMBINED PATTERN */
        public static string PATTERN_COMBINED_URL_DATA = "/" + PATTERN_BASE_BSE_PLAYER + "/" + PATTERN_BASE_BSE_CONTENT + "/";

        /* LOCAL RESOURCE ACCESS */
        public static string PATTERN_COMBINED_LOCAL_RESOURCE_ACCESS = "/" + PATTERN_BASE_LOCAL_RESOURCE + "/";
        /// <summary>
        /// Evaluates to "/bse-player/save-image". PATTERN_COMBINED_LOCAL_RESOURCE_ACCESS just above
        /// it gives "/res/".
        /// </summary>
        public static string PATTERN_PLAYER_SAVE_WIDGET_IMAGE = "/" + PATTERN_BASE_BSE_PLAYER + "/save-image";

        #region ------ STORAGE API COMPONENT PATTERN ------
        /// <summary>
        /// Each storage route below is this flag plus a suffix. For example, FETCH_LIST becomes
        /// "storagesys/getlist". None of them has a leading slash.
        /// </summary>
        public static string STORAGE_API_COMPONENT_FLAG = "storagesys";
        public static string STORAGE_API_COMPONENT_FLAG_PATTERN = STORAGE_API_COMPONENT_FLAG + "/";
        public static string STORAGE_API_COMPONENT_FETCH_LIST = STORAGE_API_COMPONENT_FLAG + "/getlist";
        public static string STORAGE_API_COMPONENT_GET_ITEM = STORAGE_API_COMPONENT_FLAG + "/getitem";
        public static string STORAGE_API_COMPONENT_SAVE_ITEM = STORAGE_API_COMPONENT_FLAG + "/saveitem";
        public static string STORAGE_API_COMPONENT_SAVE_ITEM_UTF = STORAGE_API_COMPONENT_FLAG + "/utfsaveitem";
        public static string STORAGE_API_COMPONENT_DEL_ITEM = STORAGE_API_COMPONENT_FLAG + "/delitem";
        #endregion ------------------------------------------------

        #region ------ VOUCHER PATTERN ------
        /// <summary>
        /// The voucher routes begin with "/", which sets them apart from the local-server routes
        /// further down that start at "pages/".
        /// </summary>
        public static string VOUCHER_PURCHASE_ACTION_GET_ALL_PENDING_PAYMENT = "/pages/ajax/online/get_unsync_voucher.php";
        public static string VOUCHER_PURCHASE_ACTION_ASSIST_PAY_PENDING_PAYMENT = "FILLED_LATER_HERE";
        public static string VOUCHER_PURCHASE_ACTION_CANCEL_PENDING_PAYMENT = "FILLED_LATER_HERE";
        public static string VOUCHER_PURCHASE_ACTION_PERFORM_PURCHASE = "/pages/ajax/online/midtrans_init.php";
        public static string VOUCHER_PURCHASE_ACTION_SYNC_ALL_PENDING_PAYMENT = "/pages/ajax/online/submit_unsync_voucher.php";
        public static string VOUCHER_PURCHASE_NOTIFY_MIDTRANS_SNAP_SUCCESS_PAYMENT = "/pages/ajax/online/midtrans_confirm.php";
        public static string VOUCHER_PURCHASE_INIT_GET_PRODUCT_DATA = "/pages/ajax/online/get_midtrans_voucher.php";
        #endregion ------------------------------

        #region ------ BLUETOOTH PATTERN ------
        /// <summary>
        /// Each operation has an _ENGINE form, a .php path under "pages/ajax/local/", and a
        /// _DESIGNER form, a short "bluetooth/..." route. Prepare, unprepare and execute exist only
        /// in the short form.
        /// </summary>
        public static string BROWSER_CONSOLE_BLUE_REQUEST_LIST_ENGINE = "pages/ajax/local/bluetooth-list.php";
        public static string BROWSER_CONSOLE_BLUE_REQUEST_LIST_DESIGNER = "bluetooth/list";

        public static string BROWSER_CONSOLE_BLUE_REQUEST_PAIRING_DESIGNER = "bluetooth/connect";
        public static string BROWSER_CONSOLE_BLUE_REQUEST_PAIRING_ENGINE = "pages/ajax/local/bluetooth-connect.php";

        public static string BROWSER_CONSOLE_BLUE_REQUEST_UNPAIRING_ENGINE = "pages/ajax/local/bluetooth-disconnect.php";
        public static string BROWSER_CONSOLE_BLUE_REQUEST_UNPAIRING_DESIGNER = "bluetooth/disconnect";

        public static string BROWSER_CONSOLE_BLUE_REQUEST_PREPARING_LAB_ACTIVITY = "bluetooth/prepare";
        public static string BROWSER_CONSOLE_BLUE_REQUEST_STOPPING_LAB_ACTIVITY = "bluetooth/unprepare";

        public static string BROWSER_CONSOLE_BLUE_SEND_DATA_TO_HARDWARE = "bluetooth/execute";
        #endregion ------ BLUETOOTH PATTERN ------

        #region ------ LOCAL SERVER (BROWSER/DESKTOP) PATTERN ------
        /// <summary>
        /// Several entries below begin with this same prefix, but they are written out in full
        /// rather than built from this field, so changing it does not move them.
        /// </summary>
        public static string LOCAL_JALRATRA_SERVER_BASE_PATTERN = "pages/ajax/local/";
        #endregion -------------------------------------

        #region ------ LOCAL SERVER (ANDROID, IOS, MACOS) PATTERN ------
        /// <summary>
        /// Entries that end in "?" expect query parameters to be appended. Home, recent, the
        /// category actions and account info end without one.
        /// </summary>
        public static string LOCAL_JALRATRA_SERVER_PATTERN_HOME = "pages/ajax/local/home.php";
        public static string LOCAL_JALRATRA_SERVER_PATTERN_RECENT_VIEW = "pages/ajax/local/recent.php";
        public static string LOCAL_JALRATRA_SERVER_PATTERN_FAVORITE_VIEW = "pages/ajax/local/favorite.php?";

        public static string LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_ALLBOOK = "pages/ajax/local/collection.getallbook.php?";
        public static string LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_NONGROUP = "pages/ajax/local/collection.unlabel.php?";
        public static string LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_SPEC_GROUP = "pages/ajax/local/collection.getbookbyid.php?";
        /// <summary>
        /// Begins with "&amp;", so it fits after one of the collection filter patterns above that
        /// already ends in "?" and carries at least one parameter.
        /// </summary>
        public static string LOCAL_JALRATRA_SERVER_PATTERN_FILTER_VIEW_SEARCH = "&s=";

        public static string LOCAL_JALRATRA_SERVER_PATTERN_DEL_CATEGORY = "pages/ajax/local/collection.delete.php";
        public static string LOCAL_JALRATRA_SERVER_PATTERN_NEW_CATEGORY = "pages/ajax/local/collection.addlabel.php";
        public static string LOCAL_JALRATRA_SERVER_PATTERN_MOVE_BOOK_CATEGORY = "pages/ajax/local/collection.move.php";
        /// <summary>
        /// This is a bare token, not a path, unlike its neighbours in this group.
        /// </summary>
        public static string LOCAL_JALRATRA_SERVER_PATTERN_MOVE_BOOK_CATEGORY_NOLABEL = "delete-label";
        public static string LOCAL_JALRATRA_SERVER_PATTERN_LIST_CATEGORY = "pages/ajax/local/collection.label.php";
        
        public static string LOCAL_JALRATRA_SERVER_PATTERN_ACCOUNT_INFO = "pages/ajax/local/account.php";

        public static string LOCAL_JALRATRA_SERVER_PATTERN_REMOVE_CONTENT = "pages/ajax/local/deletebook.php?";
        #endregion -------------------------------------

        #region ------ HTTP DATA REQUEST ------
        /// <summary>
        /// Except for the two category routes, each data route ends in an open query parameter such
        /// as "cat1=" or "s=", and its value is appended directly.
        /// </summary>
        public static string PATTERN_DATA_LIST_CONTENT = "pages/ajax/list_content.json?cat1=";
        public static string PATTERN_DATA_LIST_FAVORITE = "pages/ajax/favorite_content.json?start=";
        public static string PATTERN_DATA_DETAIL_CONTENT = "pages/ajax/detail_content.json?c=";
        public static string PATTERN_DATA_SEARCH_CONTENT = "pages/ajax/search_content.json?s=";
        public static string PATTERN_LIST_ALL_CATEGORY = "pages/ajax/category.json";
        public static string PATTERN_LIST_SUBCATEGORY = "pages/ajax/category_content.json";
        public static string PATTERN_LIST_ALL_NOTES = "pages/ajax/load_notes.json?id=";

        /// <summary>
        /// The "&amp;" and "?" forms follow the same pairing as the curut parameter: use "?" when
        /// the URL has no query yet.
        /// </summary>
        public static string PATTERN_IGNORED = "&_=";
        public static string PATTERN_IGNORED_ALTERNATIVE = "?_=";
        #endregion ------------------------------

        #region ------ JALRATRA SYSTEM VARIABELS - GENERIC ------
        /// <summary>
        /// Relative path with no leading slash, so it resolves against whatever base the caller
        /// joins it to.
        /// </summary>
        public static string PATTERN_IMAGE_NOT_AVAILABLE = "assets/img/puzzle_icon.png";
        #endregion -----------------------------------------

        /// <summary>
        /// An Android asset URI to an HTML file under the "edumarket" folder, outside both the
        /// fendaza and edulocal trees.
        /// </summary>
        public static string PATTERN_EDUMARKET_EULA = "file:///android_asset/edumarket/market_eula_id.html";

        #region ------ NOTES PATTERN ------
        /// <summary>
        /// The notes page paths evaluate to "/bse-player/notes/&lt;name&gt;.html".
        /// </summary>
        public static string DRATALIN_PATTERN_NOTES_LIST = "/" + PATTERN_BASE_BSE_PLAYER + "/notes/list.html";
        public static string DRATALIN_PATTERN_NOTES_TYPE = "/" + PATTERN_BASE_BSE_PLAYER + "/notes/type.html";
        public static string DRATALIN_PATTERN_NOTES_VIEW = "/" + PATTERN_BASE_BSE_PLAYER + "/notes/view.html";
        public static string DRATALIN_PATTERN_NOTES_EDIT = "/" + PATTERN_BASE_BSE_PLAYER + "/notes/form.html";
        /// <summary>
        /// This base has no trailing slash, so each action below adds its own "/" before the file
        /// name. For example, LIST_ALL becomes "/bse-player/notes/all.php".
        /// </summary>
        public static string DRATALIN_PATTERN_ACTION_NOTES = "/" + PATTERN_BASE_BSE_PLAYER + "/notes";
        public static string DRATALIN_PATTERN_ACTION_NOTES_LIST_ALL = DRATALIN_PATTERN_ACTION_NOTES + "/all.php";
        public static string DRATALIN_PATTERN_ACTION_NOTES_DETAIL = DRATALIN_PATTERN_ACTION_NOTES + "/detail.php";
        public static string DRATALIN_PATTERN_ACTION_NOTES_PAGE_LIST = DRATALIN_PATTERN_ACTION_NOTES + "/page.php";
        public static string DRATALIN_PATTERN_ACTION_NOTES_INSERT_NEW = DRATALIN_PATTERN_ACTION_NOTES + "/insert.php";
        public static string DRATALIN_PATTERN_ACTION_NOTES_UPDATE = DRATALIN_PATTERN_ACTION_NOTES + "/update.php";
        public static string DRATALIN_PATTERN_ACTION_NOTES_DELETE = DRATALIN_PATTERN_ACTION_NOTES + "/delete.php";
        public static string DRATALIN_PATTERN_ACTION_NOTES_DELETE_ALL = DRATALIN_PATTERN_ACTION_NOTES + "/delete-all.php";
        /// <summary>
        /// This route sits under "/bse-player/drawing" rather than under the notes base, although
        /// it is grouped with the notes patterns.
        /// </summary>
        public static string DRATALIN_PATTERN_ACTION_LOAD_IMG_DRAWING = "/" + PATTERN_BASE_BSE_PLAYER + "/drawing/img";
        #endregion ------------------------------
    }
}
