/*
 * Wraps a FileStream so that full buffers written through it are stored with their bytes reordered
 * by a keyed permutation, and full buffers read back are put in order again; a short final block
 * passes through unchanged. The key is built from the constructor's keycode: its SHA-1 hash joined
 * to the reversed SHA-512 hash of its Murmur hash, taken as UTF-8 bytes. The bits of that key
 * choose the order. Because the permutation depends on block length, a file reads back correctly
 * only with the same block sizes it was written with. Position and Length are kept in fields
 * beside the base stream's own.
 */
using static and_eduplayer.HelperAndroid;
using System;
using System.IO;
using System.Text;

namespace and_eduplayer.stream
{
    public class EncryptedEduFileStream:FileStream
    {
        private string keyCode;
        private string securityCode;
        private static int bitsinbyte = 8;
        /// <summary>
        /// _length is the file length read at construction; neither Write nor WriteByte updates it,
        /// so Length and seeking from End use that value.
        /// </summary>
        private long _position, _length;

        /// <summary>
        /// 128 * 1024 = 131072 bytes.
        /// </summary>
        public static int ENCRYPTED_EDU_BUFFER = 128*1024; //128 Kb

        public EncryptedEduFileStream(string path, FileMode fileMode, FileAccess access, string keycode) : base(path, fileMode, access)
        {
            _position = base.Position;
            _length = base.Length;
            keyCode = keycode;
            int murmurVal = 0;
            // Only the hash string is kept; the Murmur integer output is discarded.
            securityCode = HelperCrypto.hashMurmur(keyCode, out murmurVal);
        }
        public override long Length
        {
            get
            {
                return _length;
            }
        }
        public override long Position
        {
            get
            {
                return _position;
            }
            set
            {
                base.Position = value;
                _position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin seekOrigin)
        {
            switch (seekOrigin)
            {
                case SeekOrigin.Begin:
                    {
                        _position = offset;
                        break;
                    }
                case SeekOrigin.Current:
                    {
                        _position += offset;
                        break;
                    }
                case SeekOrigin.End:
                    {
                        // Uses the cached Length; for example, Length 1000 with offset -10 gives
                        // position 990.
                        _position = (Length + offset);
                        break;
                    }
            }
            // The base stream seeks with the same arguments, so both positions agree while the
            // file length equals the cached one.
            return base.Seek(offset, seekOrigin);
        }

        public override int Read(byte[] array, int offset, int count)
        {
            // The tracked position moves by the requested count before the read, however many
            // bytes the base stream then returns.
            _position = _position + count;
            //reading 
            byte[] buffer = new byte[count];
            var countreads = base.Read(buffer, 0, count);
            // Only a read that fills the caller's whole array is unscrambled; a shorter one is
            // taken as the final block, which Write stores unscrambled. With a 131072-byte array,
            // a 131072-byte read is decoded, while a final 5000-byte read is copied as it is.
            if (countreads == array.Length)
            {
                byte[] blockres = new byte[countreads];
                ScrambleByteRightDec(buffer, getCryptPasswordByte(), ref blockres);
                //copy result to output array
                Array.Copy(blockres, 0, array, offset, countreads);
            }
            else
            {
                //last block does not need to decrypt
                Array.Copy(buffer, 0, array, offset, countreads);
            }
            return countreads;
        }

        public override int ReadByte()
        {
            _position++;
            int readValue = base.ReadByte();
            if (readValue < 0)
            {
                return -1;
            }
            // A one-byte block has a single position, so both permutation passes give back the
            // same byte.
            byte[] bytes = new byte[] { System.Convert.ToByte(readValue) };
            byte[] dbyte = new byte[1];
            ScrambleByteRightDec(bytes, getCryptPasswordByte(), ref dbyte);
            return System.Convert.ToInt32(dbyte[0]);
        }

        public override void Write(byte[] array, int offset, int count)
        {
            bool writeAsIs = false;
            //need to enc
            byte[] blockToEncrypt = null;
            // With offset zero, a count shorter than the array marks the final partial block and
            // is written unscrambled. A full-array write, or any write from a nonzero offset, is
            // scrambled. Read depends on the same split.
            if (offset <= 0)
            {
                _position += count;
                if (count != array.Length)
                {
                    //last write lesser than buffer
                    //just copy the block because last block does not has ever been encrypted
                    writeAsIs = true;
                }
                else
                {
                    blockToEncrypt = new byte[count];
                    Array.Copy(array, 0, blockToEncrypt, 0, count);
                }
            }
            else
            {
                _position += count;
                blockToEncrypt = new byte[count];
                Array.Copy(array, offset, blockToEncrypt, 0, count);
            }

            if (writeAsIs)
            {
                base.Write(array, offset, count);
            }
            else
            {
                byte[] blockres = new byte[blockToEncrypt.Length];
                ScrambleByteRightEnc(blockToEncrypt, getCryptPasswordByte(), ref blockres);
                //write to file
                base.Write(blockres, 0, blockres.Length);
            }
        }

        public override void WriteByte(byte value)
        {
            // As with ReadByte, scrambling a single byte leaves it unchanged.
            byte[] bytes = new byte[] { value};
            byte[] dbyte = new byte[1];
            ScrambleByteRightEnc(bytes, getCryptPasswordByte(), ref dbyte);
            //byte out already
            base.WriteByte(dbyte[0]);
        }
        public string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        private string getCryptPassword()
        {
            // Both hashes are recomputed on each call, and every Read, ReadByte, Write and
            // WriteByte makes one such call.
            return HelperCrypto.hashSHA1(keyCode) + Reverse(HelperCrypto.hashSHA512(securityCode));
        }
        private byte[] getCryptPasswordByte()
        {
            return Encoding.UTF8.GetBytes(getCryptPassword());
        }
        /// <summary>
        /// Places first the bytes whose key bit is 1, then those whose bit is 0, each pass going
        /// from the last index down. Example: four bytes with key bits 1,0,1,0 for positions 0 to
        /// 3; the first pass takes positions 2 and 0, the second takes 3 and 1, so the output is
        /// [in2, in0, in3, in1]. The ref argument is replaced by a new array of the input's length.
        /// </summary>
        private void ScrambleByteRightEnc(byte[] cleardata, byte[] password, ref byte[] cryptdata)
        {
            long bytesize = cleardata.Length;
            cryptdata = new byte[bytesize];
            long bytecount = 0;
            //Right move Odds
            for (long b = bytesize - 1; b >= 0; b--)
            {
                if (GetBitR(password, b) == true)
                {
                    cryptdata[bytecount] = cleardata[b];
                    bytecount++;
                }
            }
            for (long c = bytesize - 1; c >= 0; c--)
            {
                if (GetBitR(password, c) == false)
                {
                    cryptdata[bytecount] = cleardata[c];
                    bytecount++;
                }
            }
        }

        /// <summary>
        /// Inverse of the encrypt pass: it visits positions in the same order and writes the next
        /// stored byte back into each, so [in2, in0, in3, in1] returns to [in0, in1, in2, in3].
        /// </summary>
        private void ScrambleByteRightDec(byte[] cryptdata, byte[] password, ref byte[] cleardata)
        {
            long bytesize = cryptdata.Length;
            cleardata = new byte[bytesize];
            long bytecount = 0;
            for (long b = bytesize - 1; b >= 0; b--)
            {
                if (GetBitR(password, b) == true)
                {
                    cleardata[b] = cryptdata[bytecount];
                    bytecount++;
                }
            }
            for (long c = bytesize - 1; c >= 0; c--)
            {
                if (GetBitR(password, c) == false)
                {
                    cleardata[c] = cryptdata[bytecount];
                    bytecount++;
                }
            }
        }

        private bool GetBitR(byte[] bytearray, long bit)
        {
            // Bit n is bit n % 8 of key byte n / 8, taken modulo the key length, so blocks longer
            // than the key's bit count reuse key bits from the start.
            return ((bytearray[(bit / bitsinbyte) % bytearray.Length] >> ((int)bit % bitsinbyte)) & 1) == 1;
        }

        /// <summary>
        /// Sets or clears bit n in byte n / 8, lowest bit first; unlike GetBitR it does not wrap,
        /// and positions past the end of the array are ignored.
        /// </summary>
        private void SetBitR(byte[] bytearray, long bit, bool set)
        {
            long bytepos = bit / bitsinbyte;
            if (bytepos < bytearray.Length)
            {
                int bitshiftpos = (int)bit % bitsinbyte;
                byte bitsetvalue;
                if (set)
                {
                    bitsetvalue = (byte)(0x01 << (int)bitshiftpos);
                    bytearray[bytepos] = (byte)(bytearray[bytepos] | bitsetvalue);
                }
                else
                {
                    bitsetvalue = (byte)(0xff ^ (byte)(0x01 << (int)bitshiftpos));
                    bytearray[bytepos] = (byte)(bytearray[bytepos] & bitsetvalue);
                }
            }
        }

    }
}
