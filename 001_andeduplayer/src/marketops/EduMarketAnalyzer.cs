/*
 * Recognises market web addresses and records market navigation in the activity's edumarket
 * configuration. For a content-detail address it rewrites the address into a redirected one. The
 * redirected address carries three values encrypted with keys derived from the row id, the dynamic
 * server id and the account data. analyzeURL is the only entry point. It reads and writes the
 * activity's shared config, and it reads the content version from the activity's database manager.
 */
using HelperZone;

using static and_eduplayer.HelperAndroid;
using System;
using System.Linq;

namespace and_eduplayer.marketops
{
    public class EduMarketAnalyzer
    {
        /// <summary>
        /// Returns true for a market address that is not a content detail, and false for a content
        /// detail or a non-market address. newUrl is "" unless a content-detail address was
        /// rewritten successfully.
        /// </summary>
        public static bool analyzeURL(MarketActivity act, string url, out string newUrl)
        {
            bool retVal = false;
            newUrl = "";
            // IndexOf(...) == 0 is a prefix test on the lowercased URL. Both the state updates and
            // the nested branches apply only to market addresses.
            if (url.ToLower().IndexOf(HelperWebEduPattern.FENDAZA_MARKET_GENERAL_NAME) == 0)
            {
                retVal = true;
                act.getConfigData().edumarketConfig.inMarketView = true;
                act.getConfigData().edumarketConfig.lastEduURL = url;
                if (url.ToLower().IndexOf(HelperWebEduPattern.FENDAZA_MARKET_ETALASE_LOGGED_IN) == 0)
                {
                    act.getConfigData().edumarketConfig.hasEnterMarket = true;
                }
                else if (url.ToLower().IndexOf(HelperWebEduPattern.FENDAZA_MARKET_CONTENT_DETAIL) == 0)
                {
                    // A content-detail address always returns false, whether or not newUrl gets
                    // built.
                    retVal = false;
                    
                    try
                    {
                        string[] prefixes;
                        // The text after the detail prefix is split on '@' with empty pieces
                        // dropped. It must give exactly two parts, CCID and row id, or newUrl
                        // stays "". For example, "ABC@21" gives CCID "ABC" and row id "21", while
                        // "ABC@21@x" gives three parts and nothing is built.
                        prefixes = url.Substring(HelperWebEduPattern.FENDAZA_MARKET_CONTENT_DETAIL.Length).Split(
                                new Char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
                        if (prefixes.Length == 2)
                        {
                            string _CCID = "";
                            string _rowid = "";
                            int _rowid_cek = 0;
                            _CCID = prefixes[0];
                            _rowid = prefixes[1];
                            // The row id must be an integer, or Int32.Parse throws into the catch
                            // below. For row id "21", _rowid_cek is 42, and its reversed text "24"
                            // goes into key_1.
                            _rowid_cek = Int32.Parse(_rowid) * 2;
                            string dummy_midedu = act.getConfigData().midEdu;
                            string dummy_accedu = act.getConfigData().accountEdu;
                            string dummy_contentVersion = act.getDBManager().getContentVersion(_CCID).ToString();
                            // Each key mixes different inputs, so the three encrypted values below
                            // each use their own key. The inputs are static keys, the dynamic
                            // server id, the row id and its doubled value, and the mid and account
                            // values.
                            string key_1 = HelperCrypto.hashMD5(HelperEduStore.CLIENT_STATIC_KEY + HelperEduStore.SERVER_STATIC_KEY + HelperGeneral.Reverse(_rowid_cek.ToString()));
                            string key_2 = HelperGeneral.Reverse(HelperCrypto.hashMD5(HelperCrypto.hashMD5(act.getConfigData().edumarketConfig.dynamicServerID + _rowid)
                                + HelperCrypto.hashMD5(HelperGeneral.Reverse(dummy_midedu + _rowid_cek.ToString()))));
                            string key_3 = HelperCrypto.hashMD5(HelperCrypto.hashMD5(HelperGeneral.Reverse(act.getConfigData().edumarketConfig.dynamicServerID + dummy_midedu + dummy_accedu)) + _rowid + _rowid_cek.ToString());

                            // All three encryptions share the same base IV and differ only in key.
                            // Changing any key input means the receiving side must derive the same
                            // key.
                            CryptoPHP c1 = new CryptoPHP(key_1, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                            string enc1 = c1.EncryptRJ256(dummy_midedu);
                            CryptoPHP c2 = new CryptoPHP(key_2, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                            string enc2 = c2.EncryptRJ256(dummy_accedu);
                            CryptoPHP c3 = new CryptoPHP(key_3, HelperEduStore.PHP_CRYPT_BASE_IV, true);
                            string enc3 = c3.EncryptRJ256(dummy_contentVersion);

                            
                            // The result has the form prefix + CCID/rowid/enc1/enc2/enc3/appType.
                            // Each ciphertext is HTTP-encoded, so its characters cannot break the
                            // slash-separated path.
                            newUrl = HelperWebEduPattern.FENDAZA_MARKET_CONTENT_DETAIL_REDIRECTED 
                                + _CCID + "/" + _rowid + "/"
                                + HelperHTTP.encodeHTTPRequest(enc1) + "/"
                                + HelperHTTP.encodeHTTPRequest(enc2) + "/"
                                + HelperHTTP.encodeHTTPRequest(enc3) + "/"
                                + HelperEduStore.MARKET_APP_TYPE_MOBILE;
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Any failure, such as a bad row id, a content-version lookup error or an
                        // encryption error, leaves newUrl empty and the result false.
                        retVal = false;
                        newUrl = "";
                    }
                    
                }
            }
            return retVal;
        }
    }
}
