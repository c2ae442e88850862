/*
 * Holds the shared HTTP settings for the server side of the program: port, status codes, URL path
 * prefixes, MIME types keyed by file extension, method names, user-agent strings, socket timeouts
 * and thread counts. Every value is a public static field that is not readonly, so any code may
 * reassign it at runtime and every reader sees the change. Besides these tables, the class sorts a
 * file name into a media category, escapes text for JavaScript or HTML, and swaps URL-sensitive
 * characters for word tokens and back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace HelperZone
{
	public sealed class HelperHTTP
	{
		public static int HTTP_SERVER_PORT = 13131;

		public static int HTTP_CODE_OK = 200;
		/// <summary>
		/// Status for a byte-range response, used together with the Range header constants further
		/// down.
		/// </summary>
		public static int HTTP_CODE_PARTIAL_CONTENT = 206;
		public static int HTTP_CODE_BAD_REQUEST = 400;
		public static int HTTP_CODE_UNAUTHORIZED = 401;
		public static int HTTP_CODE_FORBIDDEN = 403;
		public static int HTTP_CODE_NOT_FOUND = 404;
		public static int HTTP_CODE_INTERNAL_SERVER_ERROR = 500;

		public static int HTTP_CODE_SERVICE_NOT_AVAILABLE = 503;

		public static string PATTERN_TEST = "/tst/";
		public static string PATTERN_ASSETS = "/ast/";
		public static string PATTERN_ASSETS_TEST_ZIP = "/azip/";

		public static string MIME_TXT = "text/plain";
		public static string MIME_HTML = "text/html";
		public static string MIME_PNG = "image/png";
		public static string MIME_JPEG = "image/jpeg";
		public static string MIME_JPG = "image/jpeg";
		public static string MIME_BMP = "image/bmp";
		public static string MIME_GIF = "image/gif";
		public static string MIME_WEBM = "video/webm";
		public static string MIME_JS = "application/x-javascript";
		public static string MIME_XML = "text/xml";
		public static string MIME_HTM = "text/html";
		public static string MIME_ICO = "image/x-icon";
		public static string MIME_OGG = "audio/ogg";
		public static string MIME_ZIP = "application/zip";
		public static string MIME_JSON = "application/json";
		public static string MIME_CSS = "text/css";
		/// <summary>
		/// mimeMap holds no entry that yields this type.
		/// </summary>
		public static string MIME_UNKNOWN = "application/octet-stream";
		public static string MIME_SVG = "image/svg+xml";
		public static string MIME_TTF = "application/x-font-truetype";
		public static string MIME_OTF = "application/x-font-opentype";
		public static string MIME_WOFF = "application/font-woff";
		public static string MIME_WOFF2 = "application/font-woff2";
		public static string MIME_EOT = "application/vnd.ms-fontobject";
		public static string MIME_SFNT = "application/font-sfnt";
		public static string MIME_MP3 = "audio/mp3";
		public static string MIME_MP4 = "video/mp4";

		public static string EXTENSION_TXT = ".txt";
		public static string EXTENSION_HTML = ".html";
		public static string EXTENSION_PNG = ".png";
		public static string EXTENSION_JPG = ".jpg";
		public static string EXTENSION_JPEG = ".jpeg";
		public static string EXTENSION_BMP = ".bmp";
		public static string EXTENSION_GIF = ".gif";
		public static string EXTENSION_WEBM = ".webm";
		public static string EXTENSION_JS = ".js";
		public static string EXTENSION_XML = ".xml";
		public static string EXTENSION_HTM = ".htm";
		public static string EXTENSION_ICO = ".ico";
		public static string EXTENSION_OGG = ".ogg";
		public static string EXTENSION_ZIP = ".zip";
		public static string EXTENSION_JSON = ".json";
		public static string EXTENSION_CSS = ".css";
		public static string EXTENSION_SVG = ".svg";
		public static string EXTENSION_TTF = ".ttf";
		public static string EXTENSION_OTF = ".otf";
		public static string EXTENSION_WOFF = ".woff";
		public static string EXTENSION_WOFF2 = ".woff2";
		public static string EXTENSION_EOT = ".eot";
		public static string EXTENSION_SFNT = ".sfnt";
		public static string EXTENSION_MP3 = ".mp3";
		public static string EXTENSION_MP4 = ".mp4";

		/// <summary>
		/// Category labels returned by getMimeCategory, which falls back to MIME_ZONE_OTHERS.
		/// </summary>
		public static string MIME_ZONE_AUDIO = "MIME_AUDIO";
		public static string MIME_ZONE_VIDEO = "MIME_VIDEO";
		public static string MIME_ZONE_IMAGE = "MIME_IMAGE";
		public static string MIME_ZONE_OTHERS = "MIME_OTHERS";

		/// <summary>
		/// Maps a dot-prefixed extension to its MIME type, compared case-insensitively under the
		/// current culture, so ".PNG" and ".png" find the same entry. Both .jpg and .jpeg give
		/// image/jpeg. An unlisted extension has no key, so the indexer throws KeyNotFoundException
		/// while TryGetValue returns false.
		/// </summary>
		public static IDictionary<string, string> mimeMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) {
		{EXTENSION_TXT, MIME_TXT}, {EXTENSION_HTML, MIME_HTML}, {EXTENSION_PNG, MIME_PNG},
		{EXTENSION_JPEG, MIME_JPEG}, {EXTENSION_JPG, MIME_JPG}, {EXTENSION_BMP, MIME_BMP},
		{EXTENSION_GIF, MIME_GIF},{EXTENSION_WEBM, MIME_WEBM},{EXTENSION_JS, MIME_JS},
		{EXTENSION_XML, MIME_XML},{EXTENSION_HTM, MIME_HTM}, {EXTENSION_ICO, MIME_ICO},
		{EXTENSION_OGG, MIME_OGG},{EXTENSION_ZIP, MIME_ZIP}, {EXTENSION_JSON, MIME_JSON},
		{EXTENSION_CSS, MIME_CSS}, {EXTENSION_SVG, MIME_SVG}, {EXTENSION_TTF, MIME_TTF},
		{EXTENSION_OTF, MIME_OTF}, {EXTENSION_WOFF, MIME_WOFF}, {EXTENSION_WOFF2, MIME_WOFF2},
		{EXTENSION_EOT, MIME_EOT}, {EXTENSION_SFNT, MIME_SFNT}, {EXTENSION_MP3, MIME_MP3},
		{EXTENSION_MP4, MIME_MP4}};

		public static string METHOD_HTTP_GET = "GET";
		public static string METHOD_HTTP_POST = "POST";
		public static string METHOD_HTTP_OPTIONS = "OPTIONS";

		public static string FENDAZA_SERVER_USER_AGENT = "FendaZa/2016.02";
		public static string DRATALIN_SERVER_USER_AGENT = "Dratalin/2016.02";

		public static bool HTTP_SERVER_USE_PURE_SOCKET = false;
		
		/// <summary>
		/// Each timeout is written as seconds times 1000; this one is 5000.
		/// </summary>
		public static int FENDAZA_SERVER_TIMEOUT_SOCKET_SUPER_SHORT = 5 * 1000;	// super short for idle wait period
		
		public static int FENDAZA_SERVER_TIMEOUT_SOCKET = 30 * 1000;	// 30 detik
		
		public static int FENDAZA_SERVER_TIMEOUT_SOCKET_LONG = 120 * 1000;	// 120 detik, 2 menit

		/// <summary>
		/// The header name is lower case. The unit prefix begins a standard Range value such as
		/// bytes=0-499, with the offsets following the prefix.
		/// </summary>
		public static string HTTP_HEADER_RANGE_REQUEST = "range";
		public static string HTTP_HEADER_RANGE_UNIT = "bytes=";

		public static int MAX_THREAD_CLIENT = 10;
		public static int MIN_THREAD_CLIENT = 6;

		/// <summary>
		/// Lower-cases the extension from HelperGeneral.getRealFileExtension and checks it against
		/// the dot-prefixed constants, so it matches only when that helper returns the dot. Image
		/// types, .webm and .ogg get a specific category. Every other extension, .mp3 and .mp4
		/// included, stays MIME_ZONE_OTHERS. Example: ".GIF" becomes ".gif" and yields
		/// MIME_ZONE_IMAGE.
		/// </summary>
		public static string getMimeCategory(string oriTarget) {
			string mimeCat = MIME_ZONE_OTHERS;

			string ext = HelperGeneral.getRealFileExtension(oriTarget).ToLower();
			if (ext == EXTENSION_PNG) {
				mimeCat = MIME_ZONE_IMAGE;
			} else if (ext == EXTENSION_JPG) {
				mimeCat = MIME_ZONE_IMAGE;
			} else if (ext == EXTENSION_JPEG) {
				mimeCat = MIME_ZONE_IMAGE;
			} else if (ext == EXTENSION_BMP) {
				mimeCat = MIME_ZONE_IMAGE;
			} else if (ext == EXTENSION_GIF) {
				mimeCat = MIME_ZONE_IMAGE;
			} else if (ext == EXTENSION_WEBM) {
				mimeCat = MIME_ZONE_VIDEO;
			} else if (ext == EXTENSION_ICO) {
				mimeCat = MIME_ZONE_IMAGE;
			} else if (ext == EXTENSION_OGG) {
				mimeCat = MIME_ZONE_AUDIO;
			}

			return mimeCat;
		}

		/// <summary>
		/// Swaps each single quote for the entity &amp;#39; and each platform newline for
		/// &lt;br/&gt;. Environment.NewLine is "\r\n" on Windows, so there a lone "\n" is left
		/// unchanged. A null argument throws NullReferenceException.
		/// </summary>
		public static string encodeStringForJS(string data) {
			return data.Replace("'", "&#39;").Replace(Environment.NewLine, "<br/>");
		}

		/// <summary>
		/// Turns each word token produced by encodeHTTPRequest back into its character, applying
		/// the tokens in the same order as the encoder.
		/// </summary>
		public static string decodeHTTPRequest(string data){
			return data.Replace("plusplus", "+").Replace("petiksatu", "'").Replace("petikdua", "\"").Replace("lebihkecil", "<").Replace("lebihbesar", ">").Replace("ampersander", "&").Replace("samadengan", "=").Replace("slashnormal", "/").Replace("slashunnormal", "\\").Replace("separator", "|").Replace("spasi", " ");
		}

		/// <summary>
		/// Replaces each of + ' " &lt; &gt; &amp; = / \ | and space with a letters-only word token,
		/// so the result contains none of these characters. No token contains a replaced character,
		/// so a later replacement never alters an earlier token. For example, "a+b" becomes
		/// "aplusplusb".
		/// </summary>
		public static string encodeHTTPRequest(string data){
			return data.Replace("+", "plusplus").Replace("'", "petiksatu").Replace("\"", "petikdua").Replace("<", "lebihkecil").Replace(">", "lebihbesar").Replace("&", "ampersander").Replace("=", "samadengan").Replace("/", "slashnormal").Replace("\\", "slashunnormal").Replace("|", "separator").Replace(" ", "spasi");
		}
	}
}
