/*
 * Serves a local storage API for runtime components: the request URI picks one command (list
 * items, get an item, save UTF-8 text, save text or binary, delete an item, read a widget file),
 * and performURIProcessing runs the async worker to completion and returns one StorageAPIResult.
 * Item metadata lives in the database reached through MainActivity.getBossDB(), while each item's
 * payload is a password-protected zip under the external files directory, named by the item's
 * stored filename and holding one entry whose name is a SHA-512 hash built from that filename.
 * Readers and writers derive both the entry name and the zip password from the same filename, so
 * they must stay in step. A get result hands the caller an open ZipFile in refZip together with
 * the stream read from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Java.IO;
using Newtonsoft.Json;

namespace and_eduplayer.httpops
{

    /// <summary>
    /// Part of Static DataSource to open a stream from content
    /// </summary>
    public class StorageAPIStaticDataSource : IStaticDataSource, IDisposable
    {
        /// <summary>
        /// Returns whatever stream was last set; it is null until SetStream or SetStreamFromText
        /// has been called.
        /// </summary>
        public Stream GetSource() { return _stream; }

        /// <summary>
        /// Set stream from an opened stream object
        /// </summary>
        /// <param name="inputStream"></param>
        public void SetStream(Stream inputStream)
        {
            _stream = inputStream;
            // Rewinds so the zip reader sees the whole content from the start; a stream that
            // cannot seek throws here.
            _stream.Position = 0;
        }

        /// <summary>
        /// set zip stream from string
        /// </summary>
        /// <param name="text"></param>
        public void SetStreamFromText(string text)
        {
            // Encodes the text as UTF-8 into a new MemoryStream at position zero; fromString
            // records that this object built the stream itself.
            fromString = true;
            byte[] byteArray = Encoding.UTF8.GetBytes(text);
            _stream = new MemoryStream(byteArray);
            _stream.Position = 0;
        }

        public void Dispose()
        {
            // Closes and disposes the held stream whether it came from SetStream or from text, so
            // a stream passed to SetStream must not be used once this source is disposed.
            if (_stream != null)
            {
                _stream.Close();
                _stream.Dispose();
            }
        }

        /// -------
        /// private part
        /// -------

        private Stream _stream;
        private bool fromString;

        public StorageAPIStaticDataSource() { fromString = false; }
    }

    /// <summary>
    /// API call result
    /// </summary>
    public class StorageAPIResult
    {
        /// <summary>
        /// MIME type the caller should send; the delete command leaves it empty.
        /// </summary>
        public string mimeType;
        public string textResult;
        /// <summary>
        /// Set only by the get-item command; when it is non-null the caller sends this stream
        /// instead of textResult.
        /// </summary>
        public Stream streamResult;
        /// <summary>
        /// refZip stays open because streamResult reads through it, so the caller must finish the
        /// stream before closing the zip; streamSize is the entry's uncompressed size.
        /// </summary>
        public ZipFile refZip; public long streamSize;

        /// <summary>
        /// True only when a stream was attached, which tells a text response apart from a file
        /// response.
        /// </summary>
        public bool resultIsStream { get { return streamResult != null; } }

        /// <summary>
        /// Defaults describe an empty text result with no stream and no zip.
        /// </summary>
        public StorageAPIResult()
        {
            mimeType = "";
            textResult = "";
            streamResult = null;
            refZip = null;
            streamSize = 0;
        }
    }

    /// <summary>
    /// Processor for storage API content or JSON
    /// </summary>
    public class HTTPComponentStorageAPI : IDisposable
    {
        public static string STORAGE_API_TYPE_UTF8 = "utf8";
        public static string STORAGE_API_TYPE_BINARY = "binary";

        /// <summary>
        /// Keys of each JSON object returned by the list and save commands.
        /// </summary>
        public static string STORAGE_API_JSON_KEY_UID = "uid";
        public static string STORAGE_API_JSON_KEY_BIN = "binary";
        public static string STORAGE_API_JSON_KEY_DATA_TYPE = "type";
        public static string STORAGE_API_JSON_KEY_INFO = "info";
        public static string STORAGE_API_JSON_KEY_DATE = "date";

        /// <summary>
        /// Mixed into every zip password and internal entry name; changing it makes all existing
        /// data files unreadable.
        /// </summary>
        public static string RUNTIME_COMPONENT_BASE_PASSWORD = "RUNTIME_COMPONENT_BASE_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Folder inside the player package that holds widget storage bags; the prefix below names
        /// the temp copies made while reading them.
        /// </summary>
        public static string PATH_TO_STORAGE_WIDGET = "str";
        public static string STORAGE_WIDGET_TEMP_PATTERN_PREFIX = "TMPWS_";

        private Activity mainActivity;
        private string originalURI;
        private Dictionary<string, string> postParam;
        /// <summary>
        /// Used only by the binary-capable save, which reads a multipart body from its input
        /// stream.
        /// </summary>
        private HttpListenerRequest requestContent;

        /// <summary>
        /// Processor for storage API
        /// </summary>
        /// <param name="refActivity">Activity as of layer </param>
        /// <param name="URI">URI requested</param>
        /// <param name="param">POST method request param (if any) : mostly with UTF-8 formatted data</param>
        /// <param name="originalRequestData">For POST of file, use the req.content.content for stream access</param>
        public HTTPComponentStorageAPI(Activity refActivity, string URI, Dictionary<string, string> param, HttpListenerRequest originalRequestData) {
            // Only stores the inputs; no work runs until performURIProcessing is called.
            mainActivity = refActivity;
            originalURI = URI;
            postParam = param;
            requestContent = originalRequestData;
        }

        /// <summary>
        /// Holds nothing to release; any ZipFile in a returned result belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Public pass this method to get pass password for component runtime resource
        /// </summary>
        /// <param name="fileDBName"></param>
        /// <returns></returns>
        public static string getPasswordForComponentRuntimeResource(string fileDBName)
        {
            // Combines the three pieces from the private helper into the zip password used for
            // data files and widget bags.
            string prefixHash = "";
            string uniquePiece = "";
            int counterPart = 0;
            getInternalPasswordForComponentRuntimeResource(fileDBName, out prefixHash, out counterPart, out uniquePiece);
            // Password is SHA1 of (MD5 of the unique piece + SHA1 of the base secret) followed by
            // the square of the byte sum in decimal; for the name "abc" the sum is 294, so the
            // suffix is 86436.
            return HelperAndroid.HelperCrypto.hashSHA1(HelperAndroid.HelperCrypto.hashMD5(uniquePiece) + HelperAndroid.HelperCrypto.hashSHA1(prefixHash))+ (counterPart*counterPart).ToString();
        }

        /// <summary>
        /// Resource component password ops
        /// </summary>
        /// <param name="fileDBName"></param>
        /// <param name="prefixHash"></param>
        /// <param name="counterPart"></param>
        /// <param name="uniquePiece"></param>
        private static void getInternalPasswordForComponentRuntimeResource(string fileDBName, out string prefixHash, out int counterPart, out string uniquePiece)
        {
            // The byte sum of the UTF-8 name gives counterPart, and its first decimal digit picks
            // how many characters to take: an even digit takes that many leading characters, an
            // odd digit takes that many trailing characters reversed. Example: "ab" sums to 195,
            // digit 1 is odd, piece "b"; "abc" sums to 294, digit 2 is even, piece "ab". An empty
            // name sums to 0 and gives an empty piece; a name with fewer characters than the digit
            // makes Substring throw.
            prefixHash = RUNTIME_COMPONENT_BASE_PASSWORD;
            var fnAsBytes = Encoding.UTF8.GetBytes(fileDBName);
            counterPart = 0;
            foreach (var xByte in fnAsBytes){ counterPart = counterPart + xByte; }

            var coreCount = int.Parse(counterPart.ToString().Substring(0, 1));
            if (coreCount % 2 == 0)
            {
                uniquePiece = fileDBName.Substring(0, coreCount);
            }
            else
            {
                uniquePiece = HelperZone.HelperGeneral.Reverse(fileDBName.Substring(fileDBName.Length - coreCount));
            }
        }

        /// <summary>
        /// Performing action and return
        /// </summary>
        public StorageAPIResult performURIProcessing()
        {
            // Blocks the calling thread until the worker finishes; an exception thrown by the
            // worker, such as an unknown command, comes out of Wait wrapped in an
            // AggregateException.
            var fetchProcess = performInternalURIProcessing();
            fetchProcess.Wait(); // this must be finished
            var result = fetchProcess.Result;

            // Each command catches its own errors and returns null, so every failure, and a get or
            // widget request that found nothing, ends in this exception.
            if (result == null)
            { throw new Exception("Data processing error (No data) !"); }

            return result;
        }

        /// <summary>
        /// Tests the URI against the command patterns in order with IndexOf, so the first pattern
        /// found anywhere in the URI wins; a pattern containing a later one must stay earlier. The
        /// method has no await, so it runs to completion on the calling thread before its Task is
        /// returned.
        /// </summary>
        private async Task<StorageAPIResult> performInternalURIProcessing()
        {
            StorageAPIResult finalResult = null;

            HelperZone.HelperGeneral.log("storage api exec start");

            if (originalURI.IndexOf(HelperZone.HelperWebPattern.STORAGE_API_COMPONENT_FETCH_LIST) >= 0)
            {
                try
                {
                    // A missing "component_id" or "filter" parameter throws KeyNotFoundException,
                    // which is caught below and turns into a null result.
                    var component_id = postParam["component_id"];
                    var filtered = postParam["filter"];
                    // Items are keyed by player ID plus accountAttrId@component_id, the same owner
                    // key the save commands write, so a list shows only what this component saved
                    // for this account.
                    var datas = (mainActivity as MainActivity).getBossDB().storageAPIListData(
                        (mainActivity as MainActivity).getConfigData().openedPlayerID,
                        (mainActivity as MainActivity).getConfigData().edumarketConfig.accountAttrId + "@" + component_id,
                        filtered
                        );
                    if (datas.Count > 0)
                    {
                        // JSON is built by string concatenation; type, description and date are
                        // escaped before they go into the output.
                        var jsonText = "[";
                        foreach (var item in datas)
                        {
                            var binaryValue = "false";
                            // The database stores the binary flag as "T"; any other value is
                            // reported as false.
                            if (item.is_binary == "T") { binaryValue = "true"; }

                            jsonText = jsonText + "{";
                            jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_UID + "\":\"" + item.id + "\",";
                            jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_BIN + "\":" + binaryValue + ",";
                            // JsonConvert.ToString quotes and escapes these text values; the uid
                            // above is inserted as it stands.
                            jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_DATA_TYPE + "\":" + JsonConvert.ToString(item.data_type ?? "") + ",";
                            jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_INFO + "\":" + JsonConvert.ToString(item.description ?? "") + ",";
                            jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_DATE + "\":" + JsonConvert.ToString(item.date_marker ?? "");
                            jsonText = jsonText + "},";
                        }
                        // Drops the comma after the last object: "[{a},{b}," becomes "[{a},{b}"
                        // before the closing bracket.
                        if (jsonText.EndsWith(","))
                        {
                            jsonText = jsonText.Substring(0, jsonText.Length - 1);
                        }
                        jsonText = jsonText + "]";

                        finalResult = new StorageAPIResult();
                        finalResult.mimeType = HelperZone.HelperHTTP.MIME_JSON;
                        finalResult.textResult = jsonText;
                    }
                    else
                    {
                        // An empty list is still a valid JSON response, "[]", not an error.
                        finalResult = new StorageAPIResult();
                        finalResult.mimeType = HelperZone.HelperHTTP.MIME_JSON;
                        finalResult.textResult = "[]";
                    }
                }
                catch (Exception ex)
                {
                    HelperZone.HelperGeneral.log("storage api exec get list error : " + ex.Message);
                    finalResult = null;
                }
            }else if(originalURI.IndexOf(HelperZone.HelperWebPattern.STORAGE_API_COMPONENT_GET_ITEM) >= 0)
            {
                try
                {
                    var uid = postParam["uid"];
                    var fname = (mainActivity as MainActivity).getBossDB().storageAPIGetDataFilename(uid);
                    // Only a two-element result is used, with the data file name at index 1; any
                    // other count or a missing file leaves the result null.
                    if (fname.Count == 2)
                    {
                        var refFile = new Java.IO.File((mainActivity as MainActivity).GetExternalFilesDir(null).AbsoluteFile,
                            HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + fname[1]);
                        if (refFile.Exists())
                        {
                            finalResult = new StorageAPIResult();
                            // The zip is left open in the result because the returned stream reads
                            // from it.
                            finalResult.refZip = new ZipFile(refFile.AbsolutePath);
                            finalResult.refZip.Password = getPasswordForComponentRuntimeResource(fname[1]);

                            // Entry name is SHA-512 of the file name plus SHA1 of the reversed
                            // base secret, the same formula the save commands apply to the uid
                            // that becomes this file name.
                            var idInternalZip = HelperAndroid.HelperCrypto.hashSHA512(fname[1] + HelperAndroid.HelperCrypto.hashSHA1(HelperZone.HelperGeneral.Reverse(RUNTIME_COMPONENT_BASE_PASSWORD)));

                            // Entry lookup ignores case; when the entry is absent the zip is
                            // closed and a non-null result with no stream and empty text is
                            // returned, so no exception follows.
                            if (finalResult.refZip.FindEntry(idInternalZip, true) >= 0)
                            {
                                var refZipEntry = finalResult.refZip.GetEntry(idInternalZip);
                                finalResult.streamSize = refZipEntry.Size;
                                finalResult.streamResult = finalResult.refZip.GetInputStream(refZipEntry);
                            }
                            else
                            {
                                finalResult.refZip.Close();
                                finalResult.refZip = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    HelperZone.HelperGeneral.log("storage api exec get item error : " + ex.Message);
                    finalResult = null;
                }
            }
            else if(originalURI.IndexOf(HelperZone.HelperWebPattern.STORAGE_API_COMPONENT_SAVE_ITEM_UTF) >= 0)
            {
                Java.IO.File dataFile = null;
                try
                {
                    var component_id = postParam["component_id"];
                    // This command only stores text, so the binary flag is fixed to false.
                    var isBinary = "false";
                    var type = postParam["type"];
                    var info = postParam["info"];
                    // update_uid is trimmed; a non-blank value means overwrite an existing item
                    // instead of creating one.
                    var update = postParam["update_uid"].Trim();
                    var coreData = postParam["core_data"];

                    HelperZone.HelperGeneral.log("storage api exec saveutf8 with detail : cid=" + 
                        component_id + " , isbin=" + isBinary + ", type=" + type + " , info:" + info + " , update=" + update + ", core data=" + coreData);

                    // A new item gets a random ID; for an update the stored file name replaces it,
                    // so the new zip overwrites the old file in place and keeps its password and
                    // entry name.
                    var uid = HelperAndroid.genRandomID();
                    if (update != "")
                    {
                        var dataForOverwrite = (mainActivity as MainActivity).getBossDB().storageAPIGetDataFilename(update);
                        // Exactly two fields must come back for the update ID, otherwise the save
                        // stops before any file is touched.
                        if (dataForOverwrite.Count != 2) { throw new Exception("storage API saveutf8 data error on DB ops - cross check overwrite ID failed"); }
                        HelperZone.HelperGeneral.log("storage api saveutf8 update file data : " + dataForOverwrite[1]);
                        uid = dataForOverwrite[1];
                    }
                    var idInternalZip = HelperAndroid.HelperCrypto.hashSHA512(uid + HelperAndroid.HelperCrypto.hashSHA1(HelperZone.HelperGeneral.Reverse(RUNTIME_COMPONENT_BASE_PASSWORD)));


                    dataFile = new Java.IO.File(
                        (mainActivity as MainActivity).GetExternalFilesDir(null).AbsoluteFile,
                        HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + uid);

                    HelperZone.HelperGeneral.log("storage api saveutf8 to file : " + dataFile.AbsolutePath);

                    // File.Create truncates an existing file; the password is set before
                    // PutNextEntry so it applies to the single entry.
                    using (var zipStream = new ZipOutputStream(System.IO.File.Create(dataFile.AbsolutePath)))
                    {
                        zipStream.Password = getPasswordForComponentRuntimeResource(uid);
                        var newEntry = new ZipEntry(idInternalZip);
                        zipStream.PutNextEntry(newEntry);

                        var dataByte = Encoding.UTF8.GetBytes(coreData);
                        zipStream.Write(dataByte, 0, dataByte.Length);

                        // Finish writes the zip directory; without it the file cannot be opened
                        // later by the get command.
                        zipStream.Finish();
                        zipStream.Close();
                    }

                    HelperZone.HelperGeneral.log("storage api saveutf8 to file completed");

                    // The database row is written after the file, so if this call throws the new
                    // zip file remains on disk.
                    var doSaveDB = (mainActivity as MainActivity).getBossDB().storageAPISaveItem(
                        uid,
                        (mainActivity as MainActivity).getConfigData().openedPlayerID,
                        (mainActivity as MainActivity).getConfigData().edumarketConfig.accountAttrId + "@" + component_id,
                        isBinary == "true",
                        type,
                        info,
                        update
                        );

                    HelperZone.HelperGeneral.log("storage api saveutf8 to file passed DB ops");

                    // The save returns the stored uid at index 0 and a date at index 1; any other
                    // count leaves the result null and the caller throws even though the file was
                    // written.
                    if (doSaveDB.Count == 2)
                    {
                        var jsonText = "[";
                        var binaryValue = "false";

                        jsonText = jsonText + "{";
                        // Uid and date go in as they stand, while type and info are quoted and
                        // escaped by JsonConvert.ToString.
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_UID + "\":\"" + doSaveDB[0] + "\",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_BIN + "\":" + binaryValue + ",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_DATA_TYPE + "\":" + JsonConvert.ToString(type ?? "") + ",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_INFO + "\":" + JsonConvert.ToString(info ?? "") + ",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_DATE + "\":\"" + doSaveDB[1] + "\"";
                        jsonText = jsonText + "}";
                        jsonText = jsonText + "]";

                        finalResult = new StorageAPIResult();
                        finalResult.mimeType = HelperZone.HelperHTTP.MIME_JSON;
                        finalResult.textResult = jsonText;
                    };
                    
                }
                catch (Exception ex)
                {
                    HelperZone.HelperGeneral.log("storage api exec saveutf8 item error : " + ex.Message);

                    finalResult = null;
                }
            }
            else if (originalURI.IndexOf(HelperZone.HelperWebPattern.STORAGE_API_COMPONENT_SAVE_ITEM) >= 0)
            {
                Java.IO.File dataFile = null;
                Stream coreDataRaw = null;
                try
                {
                    // A multipart body carries the fields as parts of their own, beside the file.
                    HTTPFormParserAdvance.MultipartFormDataParser parser = null;
                    // A null ContentType counts as empty; multipart fields overwrite postParam
                    // entries of the same name, so they win over values parsed earlier.
                    if ((requestContent.ContentType ?? "").StartsWith("multipart/form-data"))
                    {
                        parser = new HTTPFormParserAdvance.MultipartFormDataParser(requestContent.InputStream);
                        foreach (var field in parser.Parameters) { postParam[field.Name] = field.Data; }
                    }
                    var component_id = postParam["component_id"];
                    // Only the exact lowercase string "true" selects binary handling.
                    var isBinary = postParam["is_binary"];
                    var type = postParam["type"];
                    var info = postParam["info"];
                    // Unlike the UTF-8 save this value is not trimmed, so whitespace alone counts
                    // as an update ID and fails the lookup below.
                    var update = postParam["update_uid"];
                    var coreData = "";

                    if (isBinary == "true")
                    {
                        // For binary posts the body is multipart and only the first file part is
                        // stored; no file part (or no multipart body) makes this throw.
                        coreDataRaw = parser.Files.First().Data;
                    }
                    else
                    {
                        // Text posts carry their payload in the core_data field.
                        coreData = postParam["core_data"];
                    }

                    HelperZone.HelperGeneral.log("storage api exec save with detail : cid=" + 
                        component_id + " , isbin=" + isBinary + ", type=" + type + " , info:" + info + " , update=" + update + ", core data=" + coreData);

                    // Same uid rule as the UTF-8 save: random for new items, the stored file name
                    // for updates.
                    var uid = HelperAndroid.genRandomID();
                    if (update != "")
                    {
                        var dataForOverwrite = (mainActivity as MainActivity).getBossDB().storageAPIGetDataFilename(update);
                        if (dataForOverwrite.Count != 2) { throw new Exception("storage API save data error on DB ops - cross check overwrite ID failed"); }
                        uid = dataForOverwrite[1];
                    }
                    var idInternalZip = HelperAndroid.HelperCrypto.hashSHA512(uid + HelperAndroid.HelperCrypto.hashSHA1(HelperZone.HelperGeneral.Reverse(RUNTIME_COMPONENT_BASE_PASSWORD)));


                    dataFile = new Java.IO.File(
                        (mainActivity as MainActivity).GetExternalFilesDir(null).AbsoluteFile,
                        HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + uid);

                    HelperZone.HelperGeneral.log("storage api save to file : " + dataFile.AbsolutePath);

                    // One password-protected entry per file, named and keyed exactly as the get
                    // command expects.
                    using (var zipStream = new ZipOutputStream( System.IO.File.Create(dataFile.AbsolutePath) ) )
                    {
                        zipStream.Password = getPasswordForComponentRuntimeResource(uid);
                        var newEntry = new ZipEntry(idInternalZip);
                        zipStream.PutNextEntry(newEntry);

                        // An empty text value counts as binary, so the raw stream is read; for a
                        // non-binary post with empty core_data coreDataRaw is null and nothing
                        // is written.
                        if (coreData != "")
                        {
                            //utf8 data
                            var dataByte = Encoding.UTF8.GetBytes(coreData);
                            zipStream.Write(dataByte, 0, dataByte.Length);
                        }
                        else if (coreDataRaw != null)
                        {
                            // Copies the upload in BUFFER_SIZE_OPERATION chunks until Read returns
                            // 0; that last pass writes zero bytes.
                            int byteCounter = 0;
                            byte[] buffer = new byte[HelperZone.HelperStreamByte.BUFFER_SIZE_OPERATION];
                            do
                            {
                                byteCounter = coreDataRaw.Read(buffer, 0, buffer.Length);
                                zipStream.Write(buffer, 0, byteCounter);
                            }
                            while (byteCounter > 0);
                        }
                        zipStream.Finish();
                        zipStream.Close();
                    }

                    HelperZone.HelperGeneral.log("storage api save to file completed");

                    // The binary flag stored here is what the list command later reports as
                    // is_binary "T" or not.
                    var doSaveDB = (mainActivity as MainActivity).getBossDB().storageAPISaveItem(
                        uid,
                        (mainActivity as MainActivity).getConfigData().openedPlayerID,
                        (mainActivity as MainActivity).getConfigData().edumarketConfig.accountAttrId + "@" + component_id,
                        isBinary == "true",
                        type,
                        info,
                        update
                        );

                    HelperZone.HelperGeneral.log("storage api save to file passed DB ops");

                    if (doSaveDB.Count == 2)
                    {
                        var jsonText = "[";
                        var binaryValue = "false";
                        // The response echoes the binary flag that was sent.
                        if (isBinary == "true") { binaryValue = "true"; }

                        jsonText = jsonText + "{";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_UID + "\":\"" + doSaveDB[0] + "\",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_BIN + "\":" + binaryValue + ",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_DATA_TYPE + "\":" + JsonConvert.ToString(type ?? "") + ",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_INFO + "\":" + JsonConvert.ToString(info ?? "") + ",";
                        jsonText = jsonText + "\"" + STORAGE_API_JSON_KEY_DATE + "\":\"" + doSaveDB[1] + "\"";
                        jsonText = jsonText + "}";
                        jsonText = jsonText + "]";

                        finalResult = new StorageAPIResult();
                        finalResult.mimeType = HelperZone.HelperHTTP.MIME_JSON;
                        finalResult.textResult = jsonText;
                    };

                }
                catch(Exception ex)
                {
                    HelperZone.HelperGeneral.log("storage api exec save item error : " + ex.Message);

                    finalResult = null;
                }
            }
            else if (originalURI.IndexOf(HelperZone.HelperWebPattern.STORAGE_API_COMPONENT_DEL_ITEM) >= 0)
            {
                try
                {
                    var uid = postParam["uid"];
                    // The database call returns the removed item's file name, or empty when
                    // nothing matched; the file is deleted only for a non-empty name that exists.
                    var result = (mainActivity as MainActivity).getBossDB().storageAPIRemoveItem(uid);

                    if (result != "")
                    {
                        var refFile = new Java.IO.File((mainActivity as MainActivity).GetExternalFilesDir(null).AbsoluteFile,
                            HelperAndroid.FENDAZA_RUNTIME_COMPONENT_DATA_FILES + "/" + result);
                        if (refFile.Exists())
                        {
                            refFile.Delete();
                        }
                    }

                    // Delete answers "OK" with an empty MIME type even when no item matched the
                    // uid.
                    finalResult = new StorageAPIResult();
                    finalResult.textResult = "OK";
                }
                catch (Exception ex)
                {
                    HelperZone.HelperGeneral.log("storage api exec del item error : " + ex.Message);
                    finalResult = null;
                }
            }
            else if (originalURI.IndexOf(HelperZone.HelperWebPattern.PATTERN_COMBINED_WIDGET_STORAGE) >= 0)
            {
                // Reads a text file shipped with a widget: an outer package zip holds, under a
                // hashed name, an inner password-protected zip whose single entry is the file. The
                // variables live outside the try so the catch can release whatever was opened.
                ZipFile z = null;
                ZipEntry zE = null; Stream zStr = null; FileOutputStream fOut = null; Java.IO.File tmpFile = null; byte[] finalByte = null;
                try
                {
                    var componentID = postParam["id"].Trim();
                    var fileTarget = postParam["filename"].Trim();

                    HelperZone.HelperGeneral.log("performing widget storage getter : id=" + componentID + " -- fn=" + fileTarget);

                    // A blank id or filename skips the work and leaves the result null, which
                    // makes the caller throw.
                    if (componentID != "" && fileTarget != "")
                    {
                        var refPKG = HelperAndroid.getPackageFromStore((mainActivity as MainActivity).getConfigData().openedPlayerID);
                        // bagID (SHA1 of id + filename) sets the inner zip's password and entry
                        // name, while idFileBag (MD5 of filename + id + reversed base secret)
                        // names the bag inside the outer package.
                        var bagID = HelperAndroid.HelperCrypto.hashSHA1(componentID + fileTarget);
                        var idInternalZip = HelperAndroid.HelperCrypto.hashSHA512(bagID + HelperAndroid.HelperCrypto.hashSHA1(HelperZone.HelperGeneral.Reverse(RUNTIME_COMPONENT_BASE_PASSWORD)));
                        var idFileBag = HelperAndroid.HelperCrypto.hashMD5(fileTarget + componentID + HelperZone.HelperGeneral.Reverse(RUNTIME_COMPONENT_BASE_PASSWORD));

                        // The Guid suffix keeps concurrent requests from sharing a temp file.
                        tmpFile = new Java.IO.File(HelperAndroid.getActionDirInTemp(mainActivity), STORAGE_WIDGET_TEMP_PATTERN_PREFIX + Guid.NewGuid().ToString());

                        // An installed package from the store takes priority; otherwise the
                        // content is read from the OBB file with its own password and a longer
                        // path prefix.
                        if (refPKG.Exists())
                        {
                            z = new ZipFile(refPKG.AbsolutePath);
                            z.Password = HelperAndroid.getPasswordForStoreContent((mainActivity as MainActivity).getConfigData().openedPlayerID);
                            zE = z.GetEntry((mainActivity as MainActivity).getConfigData().openedPlayerID + "/" + PATH_TO_STORAGE_WIDGET + "/" + idFileBag);
                            zStr = z.GetInputStream(zE);
                        }
                        else
                        {
                            z = new ZipFile(HelperAndroid.getObbFileObject(mainActivity).AbsolutePath);
                            z.Password = HelperAndroid.DEPLOY_OBB_PASSWORD;
                            var pathPKG = HelperZone.HelperWebPattern.PATTERN_BASE_BSE_PLAYER + "/" + HelperZone.HelperWebPattern.PATTERN_BASE_BSE_CONTENT + "/" + (mainActivity as MainActivity).getConfigData().openedPlayerID + "/" + PATH_TO_STORAGE_WIDGET + "/" + idFileBag;
                            zE = z.GetEntry(pathPKG);
                            zStr = z.GetInputStream(zE);
                        }

                        // The inner zip is opened from a file path, so the bag entry is first
                        // copied out to the temp file.
                        fOut = new FileOutputStream(tmpFile);
                        byte[] buffer = new byte[HelperZone.HelperStreamByte.BUFFER_SIZE_OPERATION];
                        int byteCounter = 0;
                        do
                        {
                            byteCounter = zStr.Read(buffer, 0, buffer.Length);
                            // Stops on a zero or negative count so no empty write reaches the
                            // output.
                            if (byteCounter <= 0) { break; }
                            fOut.Write(buffer, 0, byteCounter);
                        }
                        while (byteCounter > 0);
                        // Each handle is nulled after closing so the catch block does not close it
                        // again.
                        fOut.Flush(); fOut.Close(); fOut = null;
                        zStr.Close(); zStr = null;
                        z.Close(); z = null;

                        z = new ZipFile(tmpFile.AbsolutePath);
                        // Inner password uses the same derivation as item data files, with bagID
                        // as the name.
                        z.Password = getPasswordForComponentRuntimeResource(bagID);
                        zE = z.GetEntry(idInternalZip);
                        zStr = z.GetInputStream(zE);
                        finalByte = HelperZone.HelperStreamByte.convertStreamToByte(zStr);

                        finalResult = new StorageAPIResult();
                        finalResult.mimeType = HelperZone.HelperHTTP.MIME_TXT;
                        // The entry's bytes are decoded as UTF-8 and sent as plain text.
                        finalResult.textResult = Encoding.UTF8.GetString(finalByte);

                        zStr.Close(); zStr = null;
                        z.Close(); z = null;

                        // The temp copy is removed once the text has been read into memory.
                        if (tmpFile.Exists()){ tmpFile.Delete(); }
                    }
                }
                catch (Exception ex)
                {
                    HelperZone.HelperGeneral.log("widget storage api exec get item error : " + ex.Message);

                    // Closes any handle still open and removes the temp file so a failed read
                    // leaves nothing behind.
                    if (fOut != null) { fOut.Close(); }
                    if (zStr != null) { zStr.Close(); }
                    if (z != null) { z.Close(); }
                    if (tmpFile != null && tmpFile.Exists()) { tmpFile.Delete(); }

                    finalResult = null;
                }
            }
            else
            {
                // Thrown from inside the async method, so it reaches performURIProcessing through
                // Wait rather than becoming a null result.
                throw new Exception("Unknown API command model");
            }
            
            return finalResult;
        }
    }
}
