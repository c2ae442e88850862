using System;
using System.Text;

namespace HelperZone
{
	/// <summary>
	/// MurmurHash3 (x86, 32 bit) of the UTF-8 bytes of a text.
	/// </summary>
	public static class MurMurHash3
	{
		/// <summary>
		/// Changing the seed changes every hash, so values stored or compared elsewhere would stop
		/// matching.
		/// </summary>
		const uint SEED = 144;

		public static int Hash(string data)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			uint h1 = SEED;
			const uint c1 = 0xcc9e2d51;
			const uint c2 = 0x1b873593;
			int blocks = bytes.Length / 4;

			for (int i = 0; i < blocks; i++) {
				// BitConverter uses host byte order, so hashes match standard MurmurHash3 only on
				// little-endian hosts.
				uint k1 = BitConverter.ToUInt32(bytes, i * 4);
				k1 *= c1;
				k1 = (k1 << 15) | (k1 >> 17);
				k1 *= c2;
				h1 ^= k1;
				h1 = (h1 << 13) | (h1 >> 19);
				h1 = h1 * 5 + 0xe6546b64;
			}

			uint tail = 0;
			int rest = bytes.Length & 3;
			if (rest == 3) tail ^= (uint)bytes[blocks * 4 + 2] << 16;
			if (rest >= 2) tail ^= (uint)bytes[blocks * 4 + 1] << 8;
			if (rest >= 1) {
				tail ^= bytes[blocks * 4];
				tail *= c1;
				tail = (tail << 15) | (tail >> 17);
				tail *= c2;
				h1 ^= tail;
			}

			h1 ^= (uint)bytes.Length;
			h1 ^= h1 >> 16;
			h1 *= 0x85ebca6b;
			h1 ^= h1 >> 13;
			h1 *= 0xc2b2ae35;
			h1 ^= h1 >> 16;
			return unchecked((int)h1);
		}
	}
}
