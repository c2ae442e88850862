/*
 * Holds the named string values the program uses for message-bus IDs, console command names, reply
 * tags, separators and script names, with no logic of its own. The values fall into families by
 * name prefix: MESSAGE_BUS_ for bus IDs and data tags, BROWSER_CONSOLE_ for commands that mostly
 * begin with "edu_", CB_ for upper-case tags, and JS_SCRIPT_ for script names. The separator
 * fields hold "||" and "--||--" in the array forms that String.Split takes. Every value is a
 * public static field that is neither const nor readonly, so an assignment anywhere changes it for
 * every user.
 */
using System;

namespace HelperZone
{
	/// <summary>
	/// Sealed, with only static members. The public constructor creates an instance that carries no
	/// state, so callers reach the fields through the type name.
	/// </summary>
	public sealed class HelperCommProtocol{
		/// <summary>
		/// A bare identifier, unlike most later JS_SCRIPT_ values, which are dotted paths such as
		/// "chPlayer.setSource".
		/// </summary>
		public static string 	JS_SCRIPT_SHOW_RESTORE_MODEL 							= "prepareRestore";

		/* 2015-11-25 : MESSAGE_BUS IDS */
		public static string 	MESSAGE_BUS_ID_TO_MAIN 						= "39978235";
		/// <summary>
		/// The MESSAGE_BUS_ID_ values are digit strings kept as strings. Parsing them to int would
		/// drop the leading zero of "08735952", so compare them as text.
		/// </summary>
		public static string 	MESSAGE_BUS_ID_TO_PLAYER 					= "08735952";
		public static string 	MESSAGE_BUS_ID_TO_MARKET 					= "19478235";
		public static string	MESSAGE_BUS_ID_TO_NOTES_LIST				= "82306912";

		/// <summary>
		/// Every MESSAGE_BUS_DATA_ value begins with "MB_". A constant's name and its value do not
		/// always match word for word (EULA_AGREED holds "MB_EULA_MARKET_AGREED"), so trace a
		/// message by its value.
		/// </summary>
		public static string 	MESSAGE_BUS_DATA_POST_DOWNLOAD_JOB			= "MB_POST_DOWNLOAD_JOB";
		public static string 	MESSAGE_BUS_DATA_POST_DOWNLOAD_PROGRESS		= "MB_INFO_DOWNLOAD_PROGRESS";
		public static string	MESSAGE_BUS_DATA_RESOURCE_READY				= "MB_RESOURCE_READY";
		public static string	MESSAGE_BUS_DATA_RESOURCE_PROGRESS			= "MB_RESOURCE_PROGRESS";
		public static string	MESSAGE_BUS_DATA_ADAPT_RESOURCE_THREAD		= "MB_ADAPT_RESOURCE_THREAD";
		public static string	MESSAGE_BUS_DATA_SEND_RESOURCE_DOWNLOAD_JOB	= "MB_SEND_RESOURCE_DOWNLOAD_JOB";
		public static string 	MESSAGE_BUS_DATA_EULA_AGREED				= "MB_EULA_MARKET_AGREED";
		public static string 	MESSAGE_BUS_DATA_HAS_VISITED_MARKET			= "MB_SYSTEM_ALREADY_IN_THE MARKET";
		public static string 	MESSAGE_BUS_DATA_SEND_LAST_EDU_URL			= "MB_SEND_LAST_EDU_URL";
		public static string 	MESSAGE_BUS_DATA_RETRY_DOWNLOAD_FROM_MARKET = "MB_RETRY_MARKET_DOWNLOAD";
		public static string	MESSAGE_BUS_DATA_SEND_DYNAMIC_ID			= "MB_SEND_DYNAMIC_ID_AND_TABLE_ID";
		public static string	MESSAGE_BUS_DATA_SEND_EDU_ACCOUNT_ID		= "MB_SEND_EDU_ACCOUNT";
		public static string    MESSAGE_BUS_DATA_SEND_RANDOM_ROOT_DATA      = "MB_SEND_RANDOM_ROOT";
		public static string    MESSAGE_BUS_DATA_RELOAD_STATE               = "MB_RELOAD_STATE_STRUCTURE";
        public static string    MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_DATA = "MB_SEND_DELETED_CONTENT_ID_DATA";
        public static string    MESSAGE_BUS_DATA_SEND_DELETED_CONTENT_ID_AND_RES_DATA = "MB_SEND_DELETED_CONTENT_ID_RES_DATA";

	    public static string	MESSAGE_BUS_DATA_SEND_OPENED_CONTENT_ID	= "MB_SEND_OPENED_CONTENT_ID";
	    public static string	MESSAGE_BUS_DATA_SEND_CONTENT_NAV_PLAYER_AVAILABILITY	= "MB_NOTIFY_PLAYER_FOR_CONTENT_NAVIGATION";
	    public static string	MESSAGE_BUS_DATA_SEND_PAGE_INDEX_OPENED_CONTENT			= "MB_SEND_PAGE_INDEX_OPENED_CONTENT";

	    public static string	MESSAGE_BUS_DATA_NOTIFY_EDITING_USER_NOTES			= "MB_NOTIFY_EDITING_USER_NOTES";

		public static string	BROWSER_CONSOLE_TAP_DOWN					= "edu_on_mouse_down";
		public static string	BROWSER_CONSOLE_TAP_UP						= "edu_on_mouse_up";

		/// <summary>
		/// Despite its name, this is a one-element string array, the form String.Split(string[],
		/// StringSplitOptions) takes; splitting "a||b" with it gives "a" and "b".
		/// </summary>
		public static string[]	PRIVATE_KEY_SEPARATOR_CHAR					= new string[] {"||"};
		public static string	JS_SCRIPT_SECURE_PRIVATE_KEY_APPS			= "setprivateapp";
		public static string 	BROWSER_CONSOLE_SEND_SECURE_PRIVATE_KEY_HTML_ENGINE						= "edu_private_html_engine";
		public static string 	BROWSER_CONSOLE_SEND_SECURE_PRIVATE_KEY_HTML_PLAYER						= "edu_private_html_player";
		public static string 	BROWSER_CONSOLE_SEND_SECURE_PRIVATE_KEY_HTML_DESIGNER					= "edu_private_html_designer";

		/// <summary>
		/// Most BROWSER_CONSOLE_ values start with this prefix, but BROWSER_CONSOLE_EXIT_COMMAND is
		/// "exit", so a test on the prefix alone will not catch it.
		/// </summary>
		public static string	BROWSER_CONSOLE_PREFIX						= "edu_";
		/// <summary>
		/// The same "||" appears as a string, a string array and a char array. Splitting
		/// "edu_add_note||x" with the array form gives two parts, while the char '|' gives three,
		/// "edu_add_note", "" and "x", unless empty entries are removed.
		/// SPECIAL_CONSOLE_MESSAGE_SEPARATOR "--||--" contains "||", so split on it first;
		/// splitting "a--||--b" on "||" leaves "a--" and "--b".
		/// </summary>
		public static string 	BROWSER_CONSOLE_MESSAGE_SEPARATOR			= "||";
		public static string[]	BROWSER_CONSOLE_MESSAGE_SEPARATOR_ARRAY		= new string[] { "||" };
		public static char[]	BROWSER_CONSOLE_MESSAGE_CHAR				= new char[] { '|' };
		/// <summary>
		/// Each of these six commands has a CB_ twin below whose value is the text after "edu_" in
		/// upper case, for example "edu_remove_project" and "REMOVE_PROJECT".
		/// </summary>
		public static string 	BROWSER_CONSOLE_ADD_FAVORITE				= "edu_add_favorite";
		public static string 	BROWSER_CONSOLE_REMOVE_FAVORITE				= "edu_remove_favorite";
		public static string 	BROWSER_CONSOLE_DEL_CONTENT					= "edu_remove_project";
		/// <summary>
		/// Not the same as BROWSER_CONSOLE_NOTES_ADD ("edu_note_add") further down. The word order
		/// differs, so the two strings never match each other.
		/// </summary>
		public static string 	BROWSER_CONSOLE_NOTE_ADD					= "edu_add_note";
		public static string 	BROWSER_CONSOLE_NOTE_EDIT					= "edu_update_note";
		public static string 	BROWSER_CONSOLE_NOTE_DELETE					= "edu_remove_note";

		public static string BROWSER_CONSOLE_PLAYER_CHANGE_LANGUAGE			= "edu_player_change_language";
		public static string BROWSER_CONSOLE_PLAYER_INIT_OPEN				= "edu_player_init";
		public static string BROWSER_CONSOLE_PLAYER_SWITCH_PAGE				= "edu_player_switch_page";
		public static string BROWSER_CONSOLE_PLAYER_BACK_TO_ENGINE			= "edu_player_goto_engine";
		/* 2016-03-01 : UPDATE FILTER TO MULTI LANGUAGE */
		public static 	string[]	SPECIAL_CONSOLE_MESSAGE_SEPARATOR		= new string[] { "--||--" };

		/// <summary>
		/// ToUpper runs once, when the class is first initialised, and uses the current culture at
		/// that moment; under an invariant or English culture, "add_favorite" becomes
		/// "ADD_FAVORITE".
		/// </summary>
		public static string	CB_BROWSER_CONSOLE_ADD_FAVORITE				= 		("add_favorite").ToUpper()   ;
		public static string	CB_BROWSER_CONSOLE_REMOVE_FAVORITE			= 		("remove_favorite").ToUpper();
		public static string 	CB_BROWSER_CONSOLE_DEL_CONTENT				= 		("remove_project").ToUpper();
		public static string 	CB_BROWSER_CONSOLE_NOTE_ADD					= 		("add_note").ToUpper();
		public static string 	CB_BROWSER_CONSOLE_NOTE_EDIT				= 		("update_note").ToUpper();
		public static string 	CB_BROWSER_CONSOLE_NOTE_DELETE				= 		("remove_note").ToUpper();

		/// <summary>
		/// The values in this group are dotted names. ALERT_MESSAGE and ALERT_MESSAGE_IOS hold two
		/// different names, "fendaza.alert" and "eduAlert", and callers choose between them.
		/// </summary>
		public static string	JS_SCRIPT_SET_DATA							= 		("fendaza.set");
		public static string	JS_SCRIPT_INFO_MESSAGE						= 		("fendaza.message");
		public static string	JS_SCRIPT_ALERT_MESSAGE						= 		("fendaza.alert");
		public static string	JS_SCRIPT_ALERT_MESSAGE_IOS					= 		("eduAlert");
		public static string	JS_SCRIPT_SHOW_TOAST						= 		("fendaza.toast");
		public static string	JS_SCRIPT_SHOW_ACCOUNT_AUTH					= 		("fendaza.auth");
		public static string	JS_SCRIPT_RELOAD_SYSTEM_SMOOTH				= 		("fendaza.menuCtrl.reloadState");

		public static string	BROWSER_CONSOLE_PLAYER_DOWNLOAD_INFO		=		"edu_widget_download_info";
		public static string	JS_SCRIPT_SET_DOWNLOAD_INFO					= 		"setDownloadInfo";

		public static string	BROWSER_CONSOLE_EM_GOTO_MARKET				= 		"edu_goto_market";
		public static string	BROWSER_CONSOLE_EM_BACKTO_PLAYER			= 		"edu_market_close";
		public static string	BROWSER_CONSOLE_EM_ACCEPT_EULA				= 		"edu_market_eula_accept";
		public static string	BROWSER_CONSOLE_EM_PRELOADER_SHOWN			= 		"edu_preloader_start";
		public static string	BROWSER_CONSOLE_EM_PRELOADER_ENDED			= 		"edu_preloader_end";
		public static string	BROWSER_CONSOLE_EM_DEAUTHORIZE_DEVICE		= 		"edu_signout";
		/// <summary>
		/// Single and bulk variants are separate values. "edu_download_cancel" is a prefix of
		/// "edu_download_cancel_all", and the same holds for retry, so match whole strings rather
		/// than using StartsWith.
		/// </summary>
		public static string	BROWSER_CONSOLE_EM_DL_CONTENT				= 		"edu_download_start";
		public static string	BROWSER_CONSOLE_EM_DL_CONTENT_SAMPLE		= 		"edu_download_start_sample";
		public static string	BROWSER_CONSOLE_EM_DL_CANCEL				= 		"edu_download_cancel";
		public static string    BROWSER_CONSOLE_EM_DL_CANCEL_ALL			= 		"edu_download_cancel_all";
		public static string	BROWSER_CONSOLE_EM_DL_RETRY					= 		"edu_download_retry";
		public static string	BROWSER_CONSOLE_EM_DL_RETRY_ALL				= 		"edu_download_retry_all";
		public static string	BROWSER_CONSOLE_EM_DL_REMOVE_FROM_LIST		= 		"edu_download_clear_from_list";

        public static string    BROWSER_CONSOLE_EM_ON_CDETAIL_COMPLETE      =       "edu_on_cdetail_complete";


		/* 2016-03-30 : from early 2016 (February) fendaza SDK support EM runs on single instace */
		public static string	BROWSER_CONSOLE_EM_DL_RETRY_MARKET			= 		"edu_market_download_retry";

		public static string	JS_SCRIPT_SET_MARKET_PROGRESS_DATA			= 		"fendaza.downloadCtrl.add";
		public static string	JS_SCRIPT_SET_MARKET_REMOVE_DATA			= 		"fendaza.downloadCtrl.remove";

		/// <summary>
		/// All four CDETAIL constants hold the same script name, so the value sent is the same
		/// whichever of them a caller uses.
		/// </summary>
		public static string	JS_SCRIPT_CDETAIL_ACTIVATE					= 		"storeDetailCtrlFn.progress";
		public static string	JS_SCRIPT_CDETAIL_PROGRESS					= 		"storeDetailCtrlFn.progress";
		public static string	JS_SCRIPT_CDETAIL_ERROR						= 		"storeDetailCtrlFn.progress";
		public static string	JS_SCRIPT_CCOMPLETE							= 		"storeDetailCtrlFn.progress";

		public static string	JS_SCRIPT_RESOURCE_READY					= 		"chPlayer.setSource";
		public static string	JS_SCRIPT_NOTIFY_ROTATION					= 		"chPlayer.onDeviceRotate";

		public static string	BROWSER_CONSOLE_CHAPTER_NAVIGATE			= 		"edu_goto_chapter";
		public static string	BROWSER_CONSOLE_CHAPTER_CLOSE				= 		"edu_close_chapter";

		// IOS 09092015 : mp4 cannot played, fallback to m4v
		public static string	BROWSER_CONSOLE_PLAY_MP4					= 		"edu_ios_play_mp4";

		// PLEASE DO NOT RENAME BECAUSE HELPERZONE.CS & KANTIN.CS USING THIS DEFINITION
		public static string 	BROWSER_CONSOLE_EXIT_COMMAND				= 		"exit";

		/// <summary>
		/// One purchase command sits beside four outcome script names (SUCCESS, PENDING, FAILED and
		/// CANCEL) and a START and END pair.
		/// </summary>
		public static string	BROWSER_CONSOLE_TOPUP_VOUCHER_DEVICE_SPECIFIC	= 		"edu_voucher_buy";
		public static string	JS_SCRIPT_TOPUP_DEVICE_SPEC_SUCCESS				= 		"fendaza.voucherCtrl.onPurchaseSuccess";
		public static string	JS_SCRIPT_TOPUP_DEVICE_SPEC_PENDING				= 		"fendaza.voucherCtrl.onPurchasePending";
		public static string	JS_SCRIPT_TOPUP_DEVICE_SPEC_FAILED				= 		"fendaza.voucherCtrl.onPurchaseFailed";
		public static string	JS_SCRIPT_TOPUP_DEVICE_SPEC_CANCEL				=		"fendaza.voucherCtrl.onPurchaseCancel";
		/// <summary>
		/// Unlike the dotted names above, these two are bare identifiers, "openLoading" and
		/// "closeLoading".
		/// </summary>
		public static string	JS_SCRIPT_TOPUP_DEVICE_VALIDATE_DRATALIN_START	=		"openLoading";
		public static string	JS_SCRIPT_TOPUP_DEVICE_VALIDATE_DRATALIN_END	=		"closeLoading";

		public static string	BROWSER_CONSOLE_LOCAL_SERVER_SELECT				=		"edu_set_ip_server";
		public static string	BROWSER_CONSOLE_OPEN_URL_FOR_VOUCHER_PAYMENT	=		"FILL_THIS_LATER";


		// 2016-03-30 : FOR MIDTRANS
		public static string	BROWSER_CONSOLE_MIDTRANS_NOTIFICATION_SUCCESS	=		"edu_midtrans_pay_success";
		/// <summary>
		/// The three outcome commands share a common prefix, so each must be matched in full.
		/// </summary>
		public static string	BROWSER_CONSOLE_MIDTRANS_NOTIFICATION_PENDING	=		"edu_midtrans_pay_pending";
		public static string	BROWSER_CONSOLE_MIDTRANS_NOTIFICATION_ERROR		=		"edu_midtrans_pay_error";

		public static string	JS_SCRIPT_SHOW_MIDTRANS_NOTIFICATION			=		"fendaza.onMidtransPurchase";

		// 2016-05-28 : FOR ANNOTATIONS
		public static string	BROWSER_CONSOLE_NOTES_ADD			=		"edu_note_add";
		/// <summary>
		/// The notes commands use the edu_note_ word order. NOTES_CLOSE and NOTES_CLOSE_CANCEL hold
		/// unrelated values, "edu_note_close" and "edu_note_form_cancel".
		/// </summary>
		public static string	BROWSER_CONSOLE_NOTES_CLOSE			=		"edu_note_close";
		public static string	BROWSER_CONSOLE_NOTES_DETAIL		=		"edu_note_detail";
		public static string	BROWSER_CONSOLE_NOTES_EDIT			=		"edu_note_edit";
		public static string	BROWSER_CONSOLE_NOTES_VIEW_PLAYER	=		"edu_note_view_player";
		public static string	BROWSER_CONSOLE_NOTES_CLOSE_CANCEL	=		"edu_note_form_cancel";
		public static string	BROWSER_CONSOLE_NOTES_UPDATE_POSITION	=		"edu_note_update";
		/// <summary>
		/// An on and off pair of script names; nothing here records which mode is currently active.
		/// </summary>
		public static string	JS_SCRIPT_NOTES_MODE_ON = "chNotes.enable";
		public static string	JS_SCRIPT_NOTES_MODE_OFF = "chNotes.disable";


		/// <summary>
		/// This group mixes one console command with script names. JS_SCRIPT_DRAWING_MODE is a
		/// single toggle name, not an on and off pair.
		/// </summary>
		public static string	JS_SCRIPT_INCOMING_BLUE_DATA			=		"Bluetooth.push";
		public static string	BROWSER_CONSOLE_DRAWING_REQUEST_IMAGE	=		"edu_canvas_request_image";
		public static string	JS_SCRIPT_DRAWING_MODE					=		"chWhiteBoard.toggle";
		public static string	JS_SCRIPT_IMAGE_CONFIRMATION			=		"chWhiteBoard.setImage";

		/// <summary>
		/// Empty: it sets nothing, because every field is static and is initialised with the type.
		/// </summary>
		public HelperCommProtocol() {
		}
	}
}
