// Replacement for Rebex.Security.XtsStream (a paid library, not served by any package registry), written from
// the app's calls: new XtsStream(Stream, string password) used as a sequential writer
// (marketops/EduMarketResourceFetcher.cs) and as a seekable reader with Length (httpops/HTTPRequestHandler.cs).
// It reads only what this replacement writes; it does not claim to read files written by Rebex.
//
// Cipher: XTS-AES-256 (IEEE 1619) over the inner stream, data units of 512 bytes, unit number j = offset / 512
// as the tweak (128-bit little-endian). The output has the length of the input.
// Keys: PBKDF2-HMAC-SHA256 of the UTF-8 password, salt = ASCII "Rebex.Security.XtsStream replacement",
// 1000 iterations (the reader opens a new stream for each HTTP range request), 64 bytes:
// bytes 0-31 = data key K1, bytes 32-63 = tweak key K2.
// A last data unit whose length is not a multiple of 16 uses ciphertext stealing (IEEE 1619 5.3.2).
// A last data unit shorter than 16 bytes (XTS cannot take it) is XORed with E_K1(E_K2(j)).
// Writing is sequential from where the stream stands (a new file: offset 0); the last partial data unit is
// written when the stream is disposed. Disposing also disposes the inner stream.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Rebex.Security
{
	public class XtsStream : Stream
	{
		private const int UNIT_SIZE = 512;
		private static readonly byte[] KEY_SALT = Encoding.ASCII.GetBytes("Rebex.Security.XtsStream replacement");
		private const int KEY_ITERATIONS = 1000;

		private readonly Stream inner;
		private readonly Aes dataKey;
		private readonly Aes tweakKey;
		private readonly byte[] unit = new byte[UNIT_SIZE];
		private long unitNo = -1;      // data unit held decrypted in `unit` (reading)
		private int unitLen = 0;
		private long position = 0;
		private bool writing = false;
		private int pending = 0;       // plaintext bytes in `unit` not yet written (writing)

		public XtsStream(Stream stream, string password)
		{
			inner = stream;
			byte[] keys = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), KEY_SALT, KEY_ITERATIONS, HashAlgorithmName.SHA256, 64);
			dataKey = Aes.Create();
			dataKey.Key = keys[..32];
			tweakKey = Aes.Create();
			tweakKey.Key = keys[32..];
			position = inner.CanSeek ? inner.Position : 0;
		}

		public override bool CanRead => inner.CanRead;
		public override bool CanSeek => inner.CanSeek;
		public override bool CanWrite => inner.CanWrite;
		public override long Length => writing ? position : inner.Length;

		public override long Position
		{
			get { return position; }
			set { position = value; }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (origin == SeekOrigin.Current)
				offset += position;
			else if (origin == SeekOrigin.End)
				offset += Length;
			position = offset;
			return position;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int done = 0;
			long length = inner.Length;
			while (done < count && position < length)
			{
				long no = position / UNIT_SIZE;
				if (no != unitNo)
					loadUnit(no, length);
				int at = (int)(position - no * UNIT_SIZE);
				int n = Math.Min(count - done, unitLen - at);
				if (n <= 0)
					break;
				Buffer.BlockCopy(unit, at, buffer, offset + done, n);
				done += n;
				position += n;
			}
			return done;
		}

		private void loadUnit(long no, long length)
		{
			int len = (int)Math.Min(UNIT_SIZE, length - no * UNIT_SIZE);
			inner.Position = no * UNIT_SIZE;
			int got = 0;
			while (got < len)
			{
				int n = inner.Read(unit, got, len - got);
				if (n <= 0)
					break;
				got += n;
			}
			cryptUnit(dataKey, tweakKey, unit, got, no, false);
			unitNo = no;
			unitLen = got;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!writing)
			{
				writing = true;
				unitNo = -1;
				pending = 0;
			}
			while (count > 0)
			{
				int n = Math.Min(count, UNIT_SIZE - pending);
				Buffer.BlockCopy(buffer, offset, unit, pending, n);
				pending += n;
				offset += n;
				count -= n;
				position += n;
				if (pending == UNIT_SIZE)
					writeUnit();
			}
		}

		private void writeUnit()
		{
			cryptUnit(dataKey, tweakKey, unit, pending, (position - pending) / UNIT_SIZE, true);
			inner.Write(unit, 0, pending);
			pending = 0;
		}

		public override void Flush()
		{
			inner.Flush();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (writing && pending > 0)
					writeUnit();
				inner.Dispose();
				dataKey.Dispose();
				tweakKey.Dispose();
			}
			base.Dispose(disposing);
		}

		// Encrypts or decrypts in place the first `len` bytes of `buf`, data unit number `no`.
		private static void cryptUnit(Aes k1, Aes k2, byte[] buf, int len, long no, bool encrypt)
		{
			byte[] t = new byte[16];
			BitConverter.TryWriteBytes(t.AsSpan(0, 8), no);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(t, 0, 8);
			t = k2.EncryptEcb(t, PaddingMode.None);
			if (len < 16)
			{
				byte[] ks = k1.EncryptEcb(t, PaddingMode.None);
				for (int i = 0; i < len; i++)
					buf[i] ^= ks[i];
				return;
			}
			int m = len / 16;
			int r = len % 16;
			int bulk = r == 0 ? m : m - 1;
			// tweaks T_0 .. T_m
			byte[] tweaks = new byte[(m + 1) * 16];
			for (int i = 0; i <= m; i++)
			{
				Buffer.BlockCopy(t, 0, tweaks, i * 16, 16);
				mulAlpha(t);
			}
			if (bulk > 0)
			{
				int n = bulk * 16;
				for (int i = 0; i < n; i++)
					buf[i] ^= tweaks[i];
				byte[] outp = encrypt ? k1.EncryptEcb(buf.AsSpan(0, n), PaddingMode.None) : k1.DecryptEcb(buf.AsSpan(0, n), PaddingMode.None);
				for (int i = 0; i < n; i++)
					buf[i] = (byte)(outp[i] ^ tweaks[i]);
			}
			if (r == 0)
				return;
			int last = (m - 1) * 16;
			// encrypt: CC = E(P_{m-1}, T_{m-1}); C_{m-1} = E(P_m || CC[r..], T_m); C_m = CC[..r]
			// decrypt: PP = D(C_{m-1}, T_m); P_{m-1} = D(C_m || PP[r..], T_{m-1}); P_m = PP[..r]
			byte[] first = block(k1, buf, last, tweaks, encrypt ? (m - 1) * 16 : m * 16, encrypt);
			byte[] second = new byte[16];
			Buffer.BlockCopy(buf, m * 16, second, 0, r);
			Buffer.BlockCopy(first, r, second, r, 16 - r);
			second = block(k1, second, 0, tweaks, encrypt ? m * 16 : (m - 1) * 16, encrypt);
			Buffer.BlockCopy(second, 0, buf, last, 16);
			Buffer.BlockCopy(first, 0, buf, m * 16, r);
		}

		private static byte[] block(Aes k, byte[] src, int at, byte[] tweaks, int tweakAt, bool encrypt)
		{
			byte[] x = new byte[16];
			for (int i = 0; i < 16; i++)
				x[i] = (byte)(src[at + i] ^ tweaks[tweakAt + i]);
			x = encrypt ? k.EncryptEcb(x, PaddingMode.None) : k.DecryptEcb(x, PaddingMode.None);
			for (int i = 0; i < 16; i++)
				x[i] ^= tweaks[tweakAt + i];
			return x;
		}

		// multiply the tweak by alpha in GF(2^128), little-endian bytes (IEEE 1619 5.2)
		private static void mulAlpha(byte[] t)
		{
			int carry = 0;
			for (int i = 0; i < 16; i++)
			{
				int next = t[i] >> 7;
				t[i] = (byte)((t[i] << 1) | carry);
				carry = next;
			}
			if (carry != 0)
				t[0] ^= 0x87;
		}
	}
}
