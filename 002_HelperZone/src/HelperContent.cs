/*
 * Defines the JSON keys, template tokens and fixed names used for content and widget manifests,
 * and static helpers that work with them. Manifests are deserialized with Newtonsoft.Json.
 * modifyContentManifest adds favourite, deletable and scale values to one content manifest, points
 * its cover image under the player base URL, and returns any chapter map it finds. That map can
 * then go to convertChapterDictionaryToHTMLString, which fills a chapter template.
 * getComponentWidgetVersion reads a widget manifest's version as an integer.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace HelperZone
{
    /// <summary>
    /// All members are static, and the fields are not readonly, so assigning any of them changes
    /// every later lookup that uses it.
    /// </summary>
    public sealed class HelperContent
    {
        public static string SYSTEM_RESTORE_KEY_DEVICE_NAME = "name";
        public static string SYSTEM_RESTORE_KEY_RESTORED_BOOK = "book_purchase";

        /// <summary>
        /// These three tokens are searched for in the chapter template by
        /// convertChapterDictionaryToHTMLString; the last pair swaps a script call for the literal
        /// 'ios';.
        /// </summary>
        public static string CHAPTER_REPLACEMENT_KEYWORD = "<chapterlist/>";
        public static string CHAPTER_REPLACEMENT_TITLE = "{{title}}";
        public static string CHAPTER_REPLACEMENT_IOS_CONSOLE_TARGET = "getParameterByName('device');";
        public static string CHAPTER_REPLACEMENT_IOS_CONSOLE_USED = "'ios';";

        public static string EDUMARKET_RESOURCE_CONTENT_SEPARATOR = "---";

        public static String PREFIX_CACHE_COMPONENT = "cpr-";
        public static String DEPLOY_BASE_INITIAL_CONTENT_NAME = "content_start.zip";
        public static String DEPLOY_BASE_CONTENT_STARTER_NAME = "internal_manifest_content_start_zip";
        public static String DEPLOY_BASE_ENGINE_PLAYER_NAME = "engine_player.zip";
        public static String DEPLOY_BASE_BSE_PLAYER_NAME = "bse_player.zip";
        public static String CONTENT_MANIFEST_POSTFIX_PATTERN = "-manifest.json";
        public static String WIDGET_MANIFEST_NAME = "manifest.json";

        public static String FENDAZA_AUTHOR_NAME = "DrataLin";
        public static String FENDAZA_AUTHOR_CODE = "DrataLin";
        public static String DRATALIN_AUTHOR_CODE = "DrataLin";

        public static String SOURCE_CONTENT_PREINSTALLED = "I";
        public static String SOURCE_CONTENT_FENDAZA_MARKET = "E";
        public static String SOURCE_CONTENT_EXTERNAL_DIRECT = "D";

        public static Int32 CONTENT_MODEL_HTML5_DEFAULT = 1;
        public static String JSON_KEY_PACKAGE_ID = "packageid";
        public static String JSON_KEY_AUTHOR = "author";
        public static String JSON_KEY_DESCRIPTION = "description";
        public static String JSON_KEY_TITLE = "title";
        public static String JSON_KEY_COVER_IMAGE = "screenshot";
        public static String JSON_KEY_SCREENSHOT = "slider";
        public static String JSON_KEY_VERSION = "version";
        public static String JSON_KEY_PAGES = "totalpage";
        public static String JSON_KEY_CATEGORY = "categories";
        public static String JSON_SUBKEY_CATEGORY_1 = "first";
        public static String JSON_SUBKEY_CATEGORY_2 = "second";

        public static String JSON_LIST_CONTENT_KEY = "key";
        public static String JSON_LIST_CONTENT_PROJECT_ID = "projectId";
        public static String JSON_LIST_CONTENT_TITLE = "title";
        public static String JSON_LIST_CONTENT_DESCRIPTION = "desc";
        public static String JSON_LIST_CONTENT_IMAGE = "image";
        public static String JSON_LIST_CONTENT_AUTHOR = "author";
        public static String JSON_LIST_CONTENT_CATEGORY_1 = "cat1";
        public static String JSON_LIST_CONTENT_CATEGORY_2 = "cat2";
        public static String JSON_LIST_CONTENT_VERSION = "version";
        public static String JSON_LIST_CONTENT_ISFAVORITE = "isFavorite";
        public static String JSON_LIST_CONTENT_DELETABLE = "delete";
        public static String JSON_LIST_CONTENT_PLAYER_SCALE = "current_scale";
        public static String JSON_LIST_CONTENT_CHAPTER = "chapter";
        public static String JSON_LIST_CONTENT_IS_SAMPLE = "isSample";
        public static String JSON_LIST_CONTENT_PACKAGE_ID = "packageId";
        public static String JSON_LIST_CONTENT_ISUPDATE = "isUpdate";
        public static String JSON_LIST_CONTENT_LABEL_ID = "labelId";
        public static String JSON_LIST_CONTENT_LABEL_TEXT = "labelText";
        /// <summary>
        /// The two values below are Font Awesome class names for a filled star and an outline star.
        /// </summary>
        public static String JSON_LIST_CONTENT_FLAG_FAVORITE = "favoriteClass";
        public static String JSON_LIST_CONTENT_FLAG_FAVORITE_TRUE = "fa fa-star";
        public static String JSON_LIST_CONTENT_FLAG_FAVORITE_FALSE = "fa fa-star-o";

        public static String JSON_HOME_ENGINE_PART_ROOT = "title";
        public static String JSON_HOME_ENGINE_PART_ROUTING = "route";
        public static String JSON_HOME_ENGINE_PART_ITEMS = "items";

        /// <summary>
        /// Expects a JSON array; the text "null" yields null, and malformed JSON throws.
        /// </summary>
        public static List<ContentManifest> getContentManifestFromJSON(String jsonData)
        {
            return JsonConvert.DeserializeObject<List<ContentManifest>>(jsonData);
        }

        public static EduContentManifest getEduMarketContentManifestFromJSON(String jsonData)
        {
            return JsonConvert.DeserializeObject<EduContentManifest>(jsonData);
        }

        public static EduWidgetComponentManifest getEduMarketComponentManifestFromJSON(String jsonData)
        {
            return JsonConvert.DeserializeObject<EduWidgetComponentManifest>(jsonData);
        }

        /// <summary>
        /// Every key must parse as Int32 or a FormatException is thrown. Sorting the parsed
        /// integers gives numeric order: keys "2", "10", "1" produce items 1, 2, 10. Lookup uses
        /// the integer's own text, so a key like "01" is looked up as "1" and throws
        /// KeyNotFoundException if "1" is absent.
        /// </summary>
        public static String convertChapterDictionaryToHTMLString(Dictionary<String, String> chapterData, String chapterHTML, String chapterTitle)
        {
            String result = chapterHTML;
            String resultChapter = "";
            // With a null map the template comes back unchanged, placeholders included.
            if (chapterData != null)
            {
                // Reorder based on smallest first
                List<Int32> chapterDataList = new List<Int32>();
                foreach (String key in chapterData.Keys)
                {
                    chapterDataList.Add(Int32.Parse(key));
                }
                chapterDataList.Sort();

                // Create HTML Markup based on ordered value
                foreach (int key in chapterDataList)
                {
                    // Only the chapter title is HTML-encoded; the key is an integer, so it goes
                    // into the onclick call as plain digits.
                    resultChapter += "<li class=\"chapter-item\" onclick=\"gotoChapter(" + key.ToString() + ")\">" + WebUtility.HtmlEncode(chapterData[key.ToString()]) + "</li>";
                }
                // Replace swaps every occurrence of each token, not just the first.
                result = chapterHTML.Replace(CHAPTER_REPLACEMENT_KEYWORD, resultChapter);
                result = result.Replace(CHAPTER_REPLACEMENT_TITLE, WebUtility.HtmlEncode(chapterTitle));
                result = result.Replace(CHAPTER_REPLACEMENT_IOS_CONSOLE_TARGET, CHAPTER_REPLACEMENT_IOS_CONSOLE_USED);
            }
            return result;
        }

        /// <summary>
        /// jsonData must be a JSON object, or JObject.Parse throws. The chapter out-map is always
        /// created, so callers get an empty dictionary rather than null when there are no chapters.
        /// </summary>
        public static String modifyContentManifest(String jsonData, Boolean flagFavorite, Boolean flagDeletable,
            Single playerWebviewScale, out Boolean hasContentNavigation, out Dictionary<String, String> chapterData)
        {
            hasContentNavigation = false;
            chapterData = new Dictionary<string, string>();

            JObject json = JObject.Parse(jsonData);
            JToken jsonTokenChapter = json[JSON_LIST_CONTENT_CHAPTER];
            HelperGeneral.log("modify content manifest A");
            if (jsonTokenChapter != null)
            {
                HelperGeneral.log("modify content manifest B");
                // Count() counts the token's children. An object gives its property count, and a
                // plain value gives 0.
                int chapterCount = json[JSON_LIST_CONTENT_CHAPTER].Count();
                HelperGeneral.log("modify content manifest C : " + chapterCount.ToString());
                // If "chapter" is a non-empty array, the count passes but Children<JProperty>()
                // yields nothing. In that case navigation is flagged while the map stays empty.
                if (chapterCount >= 1) {
                    hasContentNavigation = true;
                    IEnumerable<JProperty> properties = json[JSON_LIST_CONTENT_CHAPTER].Children<JProperty>();
                    foreach (var prop in properties)
                    {
                        HelperGeneral.log("modify content manifest D");
                        // ToString on a string token gives its raw text; nested objects or arrays
                        // would be stored as JSON text.
                        chapterData.Add(prop.Name, json[JSON_LIST_CONTENT_CHAPTER][prop.Name].ToString());
                    }
                }
            }
            // These writes overwrite any existing values for the same keys.
            json[JSON_LIST_CONTENT_ISFAVORITE] = flagFavorite;
            json[JSON_LIST_CONTENT_DELETABLE] = flagDeletable;
            json[JSON_LIST_CONTENT_PLAYER_SCALE] = playerWebviewScale;

            String srcCoverImage = json[JSON_KEY_COVER_IMAGE]?.Value<String>();
            if (!String.IsNullOrEmpty(srcCoverImage))
            {
                int startIndexLocalPath = srcCoverImage.IndexOf("data/");
                if (startIndexLocalPath >= 1)
                    srcCoverImage = srcCoverImage.Substring(startIndexLocalPath);

                json[JSON_KEY_COVER_IMAGE] = HelperWebPattern.PATTERN_COMBINED_HTTP_PREFIX + HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/" + srcCoverImage;
            }
            // JObject.ToString returns indented JSON.
            return json.ToString();
        }

        /// <summary>
        /// Any failure gives 0: malformed JSON, a missing "version" key, or text that is not an
        /// integer. For example, "3" gives 3 and "1.2" gives 0. A numeric token such as 3 is read
        /// as the text "3" first.
        /// </summary>
        public static int getComponentWidgetVersion(String jsonManifest) {
            int componentVersion = 0;
            try
            {
                componentVersion = Int32.Parse(JObject.Parse(jsonManifest)[JSON_KEY_VERSION].Value<String>());
            }
            catch (Exception) { componentVersion = 0; }
            return componentVersion;
        }

    }
}
