// Stand-in for the store server: its side of the crypt the app speaks (PHP mcrypt RJ256, the plain HTTP protocol, the word encoding).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using HelperZone;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace StoreServer
{
	public static class StoreProtocol
	{
		public static string md5(string data) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(data))).ToLowerInvariant(); }
		public static string sha1(string data) { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(data))).ToLowerInvariant(); }

		/* mcrypt_encrypt(MCRYPT_RIJNDAEL_256, key, text, MCRYPT_MODE_CBC, iv) : zero padded blocks, key and iv zero padded to mcrypt sizes */
		private static byte[] fit(byte[] data, int size)
		{
			byte[] result = new byte[size];
			Buffer.BlockCopy(data, 0, result, 0, Math.Min(size, data.Length));
			return result;
		}

		private static byte[] rj256(bool encrypt, string key, byte[] data)
		{
			byte[] k = Encoding.UTF8.GetBytes(key);
			k = fit(k, k.Length <= 16 ? 16 : (k.Length <= 24 ? 24 : 32));
			BufferedBlockCipher cipher = new BufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(256)));
			cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(k), fit(Encoding.UTF8.GetBytes(HelperEduStore.PHP_CRYPT_BASE_IV), 32)));
			return cipher.DoFinal(data);
		}

		public static string encrypt(string key, string text)
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(rj256(true, key, fit(plain, Math.Max(1, (plain.Length + 31) / 32) * 32)));
		}

		public static string decrypt(string key, string base64)
		{
			byte[] plain = rj256(false, key, Convert.FromBase64String(base64));
			int length = plain.Length;
			while (length > 0 && plain[length - 1] == 0)
				length--;
			return Encoding.UTF8.GetString(plain, 0, length);
		}

		/* the plain HTTP protocol : a request is signed with sign = sha1(protocol + nonce + time + secret); the nonce of
		 * a signed request, or null */
		public static string checkRequest(int protocol, IDictionary<string, string> fields)
		{
			string nonce, time, sign;
			if (!fields.TryGetValue(HelperGeneral.DRATALIN_NON_HTTPS_PARAM_NONCE, out nonce) || !fields.TryGetValue(HelperGeneral.DRATALIN_NON_HTTPS_PARAM_TIME, out time)
				|| !fields.TryGetValue(HelperGeneral.DRATALIN_NON_HTTPS_PARAM_SIGN, out sign))
				return null;
			return sign == sha1(protocol.ToString() + nonce + time + HelperGeneral.DRATALIN_NON_HTTPS_SECRET_KEY) ? nonce : null;
		}

		/* reply header of a signed request */
		public static string replyHeader(int protocol, string nonce)
		{
			return sha1(HelperGeneral.DRATALIN_NON_HTTPS_SECRET_KEY + nonce + protocol.ToString());
		}

		/* reply body of a signed POST */
		public static string replyBody(string nonce, string text)
		{
			return encrypt(md5(HelperGeneral.DRATALIN_NON_HTTPS_SECRET_KEY + nonce), text);
		}
	}
}
