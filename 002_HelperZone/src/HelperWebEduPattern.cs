namespace HelperZone
{
    public sealed class HelperWebEduPattern
    {
        /// <summary>
        /// Returns the socket host plus "/bseloader/identify/", or "/bseloader/identify2/" when the
        /// flag is set. On "ios" only PLAYER_IOS_FOLLOW_MID_VIRTUAL is read. On any other value,
        /// including the Android default, only PLAYER_USE_MID_VIRTUAL is read.
        /// </summary>
        public static string FENDAZA_MARKET_PROTOCOL_V1_STEP1()
        {
            string v = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/identify/";

            // C# == on strings compares contents, so any "ios" string assigned to PLATFORM_CURRENT
            // matches, not only the PLATFORM_IOS instance itself.
            if (HelperPlatform.PLATFORM_CURRENT == HelperPlatform.PLATFORM_IOS)
            {
                if (HelperGeneral.PLAYER_IOS_FOLLOW_MID_VIRTUAL)
                    v = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/identify2/";
            }
            else
            {
                if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                    v = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/identify2/";
            }

            return v;
        }

        /// <summary>
        /// Makes the same platform-based choice as FENDAZA_MARKET_PROTOCOL_V1_STEP1, between
        /// "identified/" and "identified2/". Both steps read the same flags, so if the flags don't
        /// change between the calls, the two steps pick matching variants. For example, on Android
        /// with PLAYER_USE_MID_VIRTUAL true, the results are identify2 and then identified2.
        /// </summary>
        public static string FENDAZA_MARKET_PROTOCOL_V1_STEP2()
        {
            string v = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/identified/";

            if (HelperPlatform.PLATFORM_CURRENT == HelperPlatform.PLATFORM_IOS)
            {
                if (HelperGeneral.PLAYER_IOS_FOLLOW_MID_VIRTUAL)
                    v = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/identified2/";
            }
            else
            {
                if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                    v = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/identified2/";
            }

            return v;
        }

        /// <summary>
        /// Makes the same choice again, but builds on FENDAZA_MARKET_SOCKET_SECURE_NAME_API. The
        /// result is "&lt;socket host&gt;/api/user/login" or "/user/login2", with no trailing
        /// slash.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_LOGIN_PATTERN_ADAPTER()
        {
            string v = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/login";

            if (HelperPlatform.PLATFORM_CURRENT == HelperPlatform.PLATFORM_IOS)
            {
                if (HelperGeneral.PLAYER_IOS_FOLLOW_MID_VIRTUAL)
                    v = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/login2";
            }
            else
            {
                if (HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                    v = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/login2";
            }
            return v;
        }

        /// <summary>
        /// Unlike the three methods above, this ignores the platform and takes the "2" path when
        /// either flag is true. For example, on Android with only PLAYER_IOS_FOLLOW_MID_VIRTUAL
        /// set, this returns remove_acc2 while the login method returns plain login. The two
        /// methods below follow the same rule.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_ACC_REMOVAL_PATTERN_ADAPTER()
        {
            if (HelperGeneral.PLAYER_IOS_FOLLOW_MID_VIRTUAL || HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                return FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/remove_acc2";
            else
                return FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/remove_acc";
        }

        public static string ONLINE_JALRATRA_SERVER_ACC_RECHECK_PATTERN_ADAPTER()
        {
            if (HelperGeneral.PLAYER_IOS_FOLLOW_MID_VIRTUAL || HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                return FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/check_acc2";
            else
                return FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/check_acc";
        }

        public static string ONLINE_JALRATRA_SERVER_ACC_DEAUTHORIZE_PATTERN_ADAPTER()
        {
            if (HelperGeneral.PLAYER_IOS_FOLLOW_MID_VIRTUAL || HelperGeneral.PLAYER_USE_MID_VIRTUAL)
                return FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/machineout2";
            else
                return FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/machineout";
        }

        /// <summary>
        /// Only the HTTP header names are defined here, not their values.
        /// </summary>
        public static string HTTP_HEADER_EDU_ACCOUT_NAME = "eduname";
        public static string HTTP_HEADER_EDU_VERSION_CONTROL = "eduver";
        public static string HTTP_HEADER_EDU_RENTAL_LIMIT_DAY = "edulimit";

        /// <summary>
        /// These are request parameter names, not URLs.
        /// </summary>
        public static string DRATALIN_TOKEN_PARAM = "token";
        public static string DRATALIN_TOKEN_LANGUAGE = "lang";

        /// <summary>
        /// Base for the site addresses below. Fields built from it are computed once, so
        /// reassigning it later leaves them unchanged.
        /// </summary>
        public static string FENDAZA_MARKET_GENERAL_NAME = "https://bookmarket.example";
        /// <summary>
        /// The two bseloader methods above read this on every call. The other methods and all
        /// fields use values built from it at type initialization, so reassigning it later changes
        /// only those two methods' results.
        /// </summary>
        public static string FENDAZA_MARKET_SOCKET_SECURE_NAME_ = "https://socket.bookmarket.example";
        /// <summary>
        /// Must stay below FENDAZA_MARKET_SOCKET_SECURE_NAME_. If moved above it, the base would
        /// still be null at initialization, and string concatenation treats null as empty, so this
        /// would become just "/api".
        /// </summary>
        public static string FENDAZA_MARKET_SOCKET_SECURE_NAME_API = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/api";
        /// <summary>
        /// Both download prefixes end with "/", so a key can be appended without adding a
        /// separator.
        /// </summary>
        public static string FENDAZA_MARKET_DOWNLOAD_ITEM = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/webstore_http_download/";
        public static string FENDAZA_MARKET_DOWNLOAD_WIDGET_RESOURCE = FENDAZA_MARKET_SOCKET_SECURE_NAME_ + "/bseloader/comp_http_download/";

        public static string FENDAZA_MARKET_PROTOCOL_V1_LOGIN = FENDAZA_MARKET_GENERAL_NAME + "/auth/login/";
        public static string FENDAZA_MARKET_UPLOAD_CONFIRMATION_PREFIX = FENDAZA_MARKET_GENERAL_NAME + "/cloader/webstore_upload/";
        public static string FENDAZA_MARKET_UPLOAD_MANAGE_AREA = FENDAZA_MARKET_GENERAL_NAME + "/etalase/upload";
        public static string FENDAZA_MARKET_ETALASE_LOGGED_IN = FENDAZA_MARKET_GENERAL_NAME + "/etalase";
        /// <summary>
        /// Both content-detail prefixes end with "/", so a further segment can be appended
        /// directly.
        /// </summary>
        public static string FENDAZA_MARKET_CONTENT_DETAIL = FENDAZA_MARKET_GENERAL_NAME + "/main/content_detail/";
        public static string FENDAZA_MARKET_CONTENT_DETAIL_REDIRECTED = FENDAZA_MARKET_GENERAL_NAME + "/main/c_detail/";

        /// <summary>
        /// Common prefix of the relative patterns below. They repeat it in full rather than
        /// concatenating this field, so changing it alone moves none of them.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_BASE_PATTERN = "pages/ajax/online/";

        /// <summary>
        /// Relative patterns carry no host, so a caller must join them to a base. Those ending in
        /// "?", such as the get-type and search patterns, expect a query string appended directly.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_PRIMARY_CATEGORY_PATTERN = "pages/ajax/online/primary_category.php";
        /// <summary>
        /// Each "_ADAPTER" field is the absolute counterpart of the relative pattern above it,
        /// under the "/api" path.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_PRIMARY_CATEGORY_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/primary_category";

        public static string ONLINE_JALRATRA_SERVER_SECONDARY_CATEGORY_PATTERN = "pages/ajax/online/second_category.php";
        public static string ONLINE_JALRATRA_SERVER_SECONDARY_CATEGORY_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/second_category";

        public static string ONLINE_JALRATRA_SERVER_HOME_PATTERN = "pages/ajax/online/home.php";
        public static string ONLINE_JALRATRA_SERVER_HOME_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/home";


        public static string ONLINE_JALRATRA_SERVER_GET_TYPE_PATTERN = "pages/ajax/online/gettype.php?";
        public static string ONLINE_JALRATRA_SERVER_GET_TYPE_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/getbytype";

        public static string ONLINE_JALRATRA_SERVER_SEARCH_PATTERN = "pages/ajax/online/search.php?";
        public static string ONLINE_JALRATRA_SERVER_SEARCH_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/search";

        public static string ONLINE_JALRATRA_SERVER_GET_BY_CATEGORY_PATTERN = "pages/ajax/online/getbycategory.php?";
        public static string ONLINE_JALRATRA_SERVER_GET_BY_CATEGORY_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/getbycategory";

        public static string ONLINE_JALRATRA_SERVER_CONTENT_DETAIL_PATTERN = "pages/ajax/online/detail.php?";
        public static string ONLINE_JALRATRA_SERVER_CONTENT_DETAIL_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/book/getbyid";
        
        public static string ONLINE_JALRATRA_SERVER_PURCHASE_PATTERN = "pages/ajax/online/buy.php";
        public static string ONLINE_JALRATRA_SERVER_PURCHASE_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/buy";

        public static string ONLINE_JALRATRA_SERVER_COMMENT_PATTERN = "pages/ajax/online/comment.php?";
        public static string ONLINE_JALRATRA_SERVER_COMMENT_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/comment";

        public static string ONLINE_JALRATRA_SERVER_SUBMIT_COMMENT_PATTERN = "pages/ajax/online/submitcomment.php";
        public static string ONLINE_JALRATRA_SERVER_SUBMIT_COMMENT_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/comment/submit";

        public static string ONLINE_JALRATRA_SERVER_LOGIN_PATTERN = "pages/ajax/online/login.php";
        /// <summary>
        /// Absolute URL despite lacking the "_ADAPTER" suffix. The relative login pattern above has
        /// its absolute form only through ONLINE_JALRATRA_SERVER_LOGIN_PATTERN_ADAPTER().
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_GET_OWNED_CONTENT = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/content";

        public static string ONLINE_JALRATRA_SERVER_REGISTER_PATTERN = "pages/ajax/online/register.php";
        public static string ONLINE_JALRATRA_SERVER_REGISTER_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/register";
        public static string ONLINE_JALRATRA_SERVER_FORGOT_PWD_PATTERN = "pages/ajax/online/forgot_password.php";
        public static string ONLINE_JALRATRA_SERVER_FORGOT_PWD_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/forgot";
        public static string ONLINE_JALRATRA_SERVER_ACC_ACTIVATION_PATTERN = "pages/ajax/online/activate.php";
        public static string ONLINE_JALRATRA_SERVER_ACC_ACTIVATION_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/user/activate";
        /// <summary>
        /// These two relative patterns have no "_ADAPTER" field. Their absolute forms come from the
        /// deauthorize and removal methods, which can also pick the "2" variant.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_ACC_DEAUTHORIZE_PATTERN = "pages/ajax/online/deotorisasi.php";
        public static string ONLINE_JALRATRA_SERVER_ACC_REMOVAL = "pages/ajax/online/remove_acc.php";

        public static string ONLINE_JALRATRA_SERVER_CHANNEL_GET_DATA_PATTERN = "pages/ajax/online/getchanel.php";
        /// <summary>
        /// Ends with "/", unlike the book-on-channel URL below, so a further segment can be
        /// appended.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_CHANNEL_GET_DATA_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/chanel/";
        public static string ONLINE_JALRATRA_SERVER_CHANNEL_GET_BOOK_ON_CHANNEL_PATTERN = "pages/ajax/online/getbychanel.php";
        public static string ONLINE_JALRATRA_SERVER_CHANNEL_GET_BOOK_ON_CHANNEL_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/chanel/book";

        public static string ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_VOUCHER_PATTERN = "pages/ajax/online/get_voucher.php";
        public static string ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_VOUCHER_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_voucher";

        public static string ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_BANK_PATTERN = "pages/ajax/online/get_bank.php";
        public static string ONLINE_JALRATRA_SERVER_VT_GET_AVAILABLE_BANK_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_bank";

        public static string ONLINE_JALRATRA_SERVER_VT_BUY_VOUCHER_PATTERN = "pages/ajax/online/buy_voucher.php";
        public static string ONLINE_JALRATRA_SERVER_VT_BUY_VOUCHER_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/buy_voucher";

        public static string ONLINE_JALRATRA_SERVER_VT_CONFIRM_PAYMENT_PATTERN = "pages/ajax/online/confirm.php";
        public static string ONLINE_JALRATRA_SERVER_VT_CONFIRM_PAYMENT_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/confirm";

        public static string ONLINE_JALRATRA_SERVER_VT_REMOVE_TRANSACTION_PATTERN = "pages/ajax/online/del_transaction.php";
        public static string ONLINE_JALRATRA_SERVER_VT_REMOVE_TRANSACTION_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/del_transaction";

        public static string ONLINE_JALRATRA_SERVER_VT_GET_ALL_TRANSACTION_PATTERN = "pages/ajax/online/get_transaction.php";
        public static string ONLINE_JALRATRA_SERVER_VT_GET_ALL_TRANSACTION_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_transaction";
        /// <summary>
        /// A plain literal rather than a path under ONLINE_JALRATRA_SERVER_BASE_PATTERN. Only the
        /// adapter field beside it is a URL.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_CT_GET_TRANSACTION_HISTORY_PATTERN = "REVOKED-HISTORY-VOUCHER";
        public static string ONLINE_JALRATRA_SERVER_CT_GET_TRANSACTION_HISTORY_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/get_history";

        public static string ONLINE_JALRATRA_SERVER_CT_INPUT_VOUCHER_DIRECTLY_PATTERN = "pages/ajax/online/inject_voucher.php";
        public static string ONLINE_JALRATRA_SERVER_CT_INPUT_VOUCHER_DIRECTLY_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/topup/isi";

        /// <summary>
        /// This pattern and the two unsynced-purchase patterns below exist only in relative form,
        /// with no "_ADAPTER" counterpart.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_CT_DEVICE_OS_GET_VOUCHER_LIST_PATTERN = "pages/ajax/online/get_local_voucher.php";

        public static string ONLINE_JALRATRA_SERVER_CT_DEVICE_GET_UNSYNCED_DRATALIN_PURCHASE = "pages/ajax/online/get_unsync_voucher.php";
        public static string ONLINE_JALRATRA_SERVER_CT_DEVICE_SUBMIT_ALL_UNSYNCED_DRATALIN_PURCHASE = "pages/ajax/online/submit_unsync_voucher.php";

        /// <summary>
        /// Store-specific check URLs, one for Google and one for Apple. Nothing in this class
        /// chooses between them by PLATFORM_CURRENT.
        /// </summary>
        public static string ONLINE_JALRATRA_SERVER_CT_GOOGLE_CHECK_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/check_topup/googlev2";

        public static string ONLINE_JALRATRA_SERVER_CT_APPLE_CHECK_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/check_topup/apple";

        /// <summary>
        /// Restoration entries follow the same relative and adapter pairing, though their names
        /// lack the ONLINE_JALRATRA_SERVER_ prefix.
        /// </summary>
        public static string RESTORATION_GET_LIST_PATTERN = "pages/ajax/online/getrestorelist.php";
        public static string RESTORATION_GET_LIST_PATTERN_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/getbyuserinactive";
        public static string RESTORATION_EXECUTE_RESTORE = "pages/ajax/online/restoresys.php";
        public static string RESTORATION_EXECUTE_RESTORE_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/restore";
        public static string RESTORATION_CHANGE_DEVICE_NAME = "pages/ajax/online/changedevicename.php";
        public static string RESTORATION_CHANGE_DEVICE_NAME_ADAPTER = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/device/changedevicename";

        /// <summary>
        /// These payment-gateway URLs exist only in absolute form, and all four share the
        /// "/api/midtrans" path on the socket host.
        /// </summary>
        public static string DRATALIN_VOUCHER_INIT_PAYMENT_GATEWAY_MIDTRANS = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/init";
        public static string DRATALIN_VOUCHER_VERIFY_PAYMENT_GATEWAY_MIDTRANS = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/confirm";
        public static string DRATALIN_VOUCHER_SYNC_BULK = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/sync";
        public static string DRATALIN_VOUCHER_GET_LOCAL_PRODUCT = FENDAZA_MARKET_SOCKET_SECURE_NAME_API + "/midtrans/voucher";
    }
}
