/*
 * Loads language packs from JSON and looks up translated phrases. GetLanguageDataStructure
 * deserializes a pack into six zone dictionaries. getLangPack merges the chosen zones into one
 * flat map with lower-cased keys, and getLangPhrase reads that map with a lower-cased key, so keys
 * match only when both are used together. A separate in-code table, SPECIAL_MAP_DATA, supplies a
 * few fixed messages per language through getSpecialLang, and getLangFilename turns a supported
 * language code into a pack file name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace HelperZone
{
	/// <summary>
	/// Target type for Newtonsoft.Json: each property is filled from the JSON key of the same name,
	/// and a zone absent from the JSON stays null.
	/// </summary>
	public class LanguageDataStructure
	{
		public IDictionary<string, string> zone_general { get; set; }

		public IDictionary<string, string> zone_main { get; set; }

		public IDictionary<string, string> zone_designer { get; set; }

		public IDictionary<string, string> zone_publisher { get; set; }

		public IDictionary<string, string> zone_market { get; set; }

		public IDictionary<string, string> zone_player { get; set; }

	}

	public class HelperLangpack
	{
		public static string LANGUAGE_CODE_ID = "lang";

		public static string LANGUAGE_SYSTEM_INDONESIAN = "ID";
		public static string LANGUAGE_SYSTEM_ENGLISH = "ENG";

		public static string LANGUAGE_SYSTEM_INDONESIAN_STRING = "Bahasa Indonesia";
		public static string LANGUAGE_SYSTEM_ENGLISH_STRING = "English Language";

		public static string LANGUAGE_DEFAULT = LANGUAGE_SYSTEM_INDONESIAN;

		/// <summary>
		/// Keys are upper-case codes under the default case-sensitive comparer, which is why
		/// getLangFilename upper-cases its input before the lookup.
		/// </summary>
		public static Dictionary<string, string> MAP_LANGUAGE = new Dictionary<string, string> {
			{LANGUAGE_SYSTEM_INDONESIAN, LANGUAGE_SYSTEM_INDONESIAN_STRING},
			{LANGUAGE_SYSTEM_ENGLISH, LANGUAGE_SYSTEM_ENGLISH_STRING}
		};

		// New Line characters (CHAR 13 and CHAR 10)
		public static string NEW_LINE_CHARS = "#13#10";

		public static string LANGSPEC_INFO_PERMIT = "langpec.init_permit";
		public static string LANGSPEC_PERMIT_NOTIFICATION = "langpec.permit_notification";
		public static string LANGSPEC_PERMIT_WARNING_NOT_APPROVED = "langpec.permit_warning";
		public static string LANGSPEC_INIT_APP = "langpec.init_app";
		public static string LANGSPEC_INIT_APP_FAILED = "langpec.init_app_failed";
		public static string LANGSPEC_SYSTEM_REQ_NOT_COMPLETE = "langpec.system_req_incomplete";
		public static string LANGSPEC_ERROR_TITLE = "langpec.error_title";
		public static string LANGSPEC_MIN_ANDROID_NOT_SATISFIED = "langpec.android_min_not_satisfied";

		/// <summary>
		/// Outer keys are the upper-case language codes and inner keys the lower-case LANGSPEC
		/// constants, matching the case conversions in getSpecialLang. These phrases live in code
		/// rather than in a lang_*.json file.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> SPECIAL_MAP_DATA =
		new Dictionary<string, Dictionary<string, string>> { 

			{ LANGUAGE_SYSTEM_INDONESIAN, new Dictionary<string, string>{

					{LANGSPEC_INFO_PERMIT, "Informasi Perizinan"},
					{LANGSPEC_PERMIT_NOTIFICATION, "Aplikasi membutuhkan akses ke sistem android. Mohon berikan izin.\n"},
					{LANGSPEC_PERMIT_WARNING_NOT_APPROVED, "Aplikasi tidak dapat dijalankan tanpa izin akses.\n"},
					{LANGSPEC_INIT_APP, "Melakukan inisialisasi sistem . . ."},
					{LANGSPEC_SYSTEM_REQ_NOT_COMPLETE, "Data kelengkapan sistem tidak lengkap !\n"},
					{LANGSPEC_ERROR_TITLE, "Kesalahan Sistem"},
					{LANGSPEC_MIN_ANDROID_NOT_SATISFIED, "Aplikasi ini membutuhkan sistem Android minimum 4.3 !\n"},
					{LANGSPEC_INIT_APP_FAILED, "Inisialisasi aplikasi gagal dilakukan !\n"}
					}
			},
			{ LANGUAGE_SYSTEM_ENGLISH, new Dictionary<string, string>{

					{LANGSPEC_INFO_PERMIT, "Permission Information"},
					{LANGSPEC_PERMIT_NOTIFICATION, "The application requires access to several android system. Please provide access.\n"},
					{LANGSPEC_PERMIT_WARNING_NOT_APPROVED, "This application requires permit access to run properly.\n"},
					{LANGSPEC_INIT_APP, "Initializing system data . . ."},
					{LANGSPEC_SYSTEM_REQ_NOT_COMPLETE, "System data has some missing element !\n"},
					{LANGSPEC_ERROR_TITLE, "System Error"},
					{LANGSPEC_MIN_ANDROID_NOT_SATISFIED, "This application requires Android 4.3 or later !\n"},
					{LANGSPEC_INIT_APP_FAILED, "The system failed to perform initialization !\n"}
					}
			}
		};

		/// <summary>
		/// Returns the deserialized pack. Invalid JSON makes JsonConvert throw a JsonException, and
		/// a null string throws ArgumentNullException.
		/// </summary>
		public static LanguageDataStructure GetLanguageDataStructure(string jsonData) {
			return JsonConvert.DeserializeObject<LanguageDataStructure>(jsonData);
		}

		/// <summary>
		/// Gets the lang pack based on selective zones.
		/// </summary>
		/// <returns>The lang pack.</returns>
		/// <param name="data">Data.</param>
		/// <param name="zoneGeneral">If set to <c>true</c> zone general.</param>
		/// <param name="zoneMain">If set to <c>true</c> zone main.</param>
		/// <param name="zoneDesigner">If set to <c>true</c> zone designer.</param>
		/// <param name="zonePublisher">If set to <c>true</c> zone publisher.</param>
		/// <param name="zoneMarket">If set to <c>true</c> zone market.</param>
		/// <param name="zonePlayer">If set to <c>true</c> zone player.</param>
		public static Dictionary<string, string> getLangPack(LanguageDataStructure data, bool zoneGeneral = true, bool zoneMain = true, bool zoneDesigner = false, bool zonePublisher = false, bool zoneMarket = true, bool zonePlayer = true) {
			// Zones are copied in a fixed order: general, main, designer, publisher, market,
			// player. A later zone overwrites an earlier one on the same lower-cased key: if
			// zone_main has "Title" = "A" and zone_player has "title" = "B", the result holds
			// "title" = "B". A selected zone that is null throws NullReferenceException.
			Dictionary<string, string> rsData = new Dictionary<string, string>();

			if (zoneGeneral) {
				foreach (var key in data.zone_general.Keys) {
					rsData [key.ToLower()] = data.zone_general [key];
				}
			}

			if (zoneMain) {
				foreach (var key in data.zone_main.Keys) {
					rsData [key.ToLower()] = data.zone_main [key];
				}
			}

			if (zoneDesigner) {
				foreach (var key in data.zone_designer.Keys) {
					rsData [key.ToLower()] = data.zone_designer [key];
				}
			}

			if (zonePublisher) {
				foreach (var key in data.zone_publisher.Keys) {
					rsData [key.ToLower()] = data.zone_publisher [key];
				}
			}

			if (zoneMarket) {
				foreach (var key in data.zone_market.Keys) {
					rsData [key.ToLower()] = data.zone_market [key];
				}
			}

			if (zonePlayer) {
				foreach (var key in data.zone_player.Keys) {
					rsData [key.ToLower()] = data.zone_player [key];
				}
			}

			return rsData;
		}

		/// <summary>
		/// Lower-cases the key to match the keys written by getLangPack and returns an empty string
		/// when the key is absent. Each #13#10 marker becomes &lt;br&gt;, so "Line1#13#10Line2"
		/// gives "Line1&lt;br&gt;Line2".
		/// </summary>
		public static string getLangPhrase(IDictionary<string, string> langPack, string key) {
			string rs = "";
			string tempKey = key.ToLower();

			if (langPack.ContainsKey(tempKey)) {
				rs = langPack [tempKey];

				rs = rs.Replace(NEW_LINE_CHARS, "<br>");
			}

			return rs;
		}

		/// <summary>
		/// Accepts only codes found in MAP_LANGUAGE, in any letter case. For example, "eng" gives
		/// "lang_eng.json", and an unknown code gives an empty string.
		/// </summary>
		public static string getLangFilename(string langId) {
			if (MAP_LANGUAGE.ContainsKey(langId.ToUpper())) {
				return "lang_" + langId.ToLower() + ".json";
			}
			return "";
		}

		/// <summary>
		/// Any failure, such as an unknown language, a missing key or a null argument, is caught
		/// and returned as an empty string. Example: ("eng", "LANGPEC.ERROR_TITLE") looks up
		/// ["ENG"]["langpec.error_title"] and returns "System Error".
		/// </summary>
		public static string getSpecialLang(string langId, string key) {
			string rs = "";

			try {
				rs = SPECIAL_MAP_DATA [langId.ToUpper()] [key.ToLower()];
			} catch (Exception) {
				rs = "";
			}

			return rs;
		}
	}
}
