using System;
using System.IO;
using System.Text;

namespace HelperZone
{
    public sealed class HelperStreamByte
    {
        public static int AV_DIGITS_INFO = 6;
        public static string AV_DATA_ENCRYPTED_SALT = "SALT_PLACEHOLDER";
        public static int AV_DATA_ENCRYPTED_OPERATION_SIZE = 154624;

        /// <summary>
        /// Both branches give 262144 (256 KiB), so the platform currently makes no difference.
        /// </summary>
        public static long BUFFER_SIZE_OPERATION = HelperPlatform.PLATFORM_CURRENT == HelperPlatform.PLATFORM_IOS ? 262144 : 262144; //1024 * 256;
        public static int BUFFER_SIZE_OPERATION_INT = HelperPlatform.PLATFORM_CURRENT == HelperPlatform.PLATFORM_IOS ? 262144 : 262144; //1024 * 256;

        /// <summary>
        /// Reads and discards bytes from the stream's current position until targetbytePos bytes
        /// are consumed (the next read then gives byte targetbytePos, as a Seek to it would) or the
        /// stream ends. Returns the number of bytes consumed.
        /// </summary>
        public static long moveStreamPositionData(ref Stream data, long targetbytePos)
        {
            long byteCount = 0;
            int readed = 0;

            System.Byte[] buffer = new System.Byte[BUFFER_SIZE_OPERATION];

            do
            {
                int sizeReadNow = buffer.Length;

                // Shrinks the request only when a full buffer would overshoot targetbytePos.
                if (byteCount + buffer.Length > targetbytePos)
                {
                    int sizeTrue = Convert.ToInt32(targetbytePos - byteCount);

                    if (sizeTrue < buffer.Length)
                        sizeReadNow = sizeTrue;
                }

                readed = data.Read(buffer, 0, sizeReadNow);
                byteCount += readed;

                Array.Clear(buffer, 0, buffer.Length);
            } while (readed > 0 && byteCount < targetbytePos);

            return byteCount;
        }


        /// <summary>
        /// Returns the count of bytes from the current position to the end, and leaves the stream
        /// at its end. On a non-seekable stream those bytes cannot be read again.
        /// </summary>
        public static long readStreamForSize(Stream data)
        {
            long byteCount = 0;
            int readed = 0;

            System.Byte[] buffer = new System.Byte[BUFFER_SIZE_OPERATION];

            do
            {
                readed = data.Read(buffer, 0, buffer.Length);
                byteCount += readed;

                Array.Clear(buffer, 0, buffer.Length);
            } while (readed > 0);

            return byteCount;
        }

        /// <summary>
        /// Seekable streams are read from position 0 and restored to their old position afterwards,
        /// even if an exception is thrown. Non-seekable streams are read from wherever they
        /// currently are.
        /// </summary>
        public static byte[] convertStreamToByte(Stream stream)
        {
            long prevPos = 0;

            if (stream.CanSeek)
            {
                prevPos = stream.Position;
                stream.Position = 0;
            }


            try
            {
                byte[] buffer = new byte[BUFFER_SIZE_OPERATION];
                int read = 0;

                int chunk;
                while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += chunk;

                    // If we've reached the end of our buffer, check to see if there's
                    // any more information
                    if (read == buffer.Length)
                    {
                        int nextByte = stream.ReadByte();

                        // End of stream? If so, we're done
                        if (nextByte == -1)
                        {
                            // When the data is exactly one buffer long (262144 bytes), the full
                            // buffer is returned as is, with no trimming copy.
                            return buffer;
                        }

                        // Nope. Resize the buffer, put in the byte we've just
                        // read, and continue
                        byte[] newBuffer = new byte[buffer.Length * 2];
                        Buffer.BlockCopy(buffer, 0, newBuffer, 0, buffer.Length);
                        Buffer.SetByte(newBuffer, read, (byte)nextByte);

                        buffer = newBuffer;
                        read++;
                    }
                }
                // Buffer is now too big. Shrink it.
                byte[] ret = new byte[read];
                Buffer.BlockCopy(buffer, 0, ret, 0, read);
                return ret;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = prevPos;
                }
            }
        }


        /// <summary>
        /// Two lowercase digits per byte. For example, {0x0A, 0xFF} becomes "0aff". An empty array
        /// gives "", and a null array throws.
        /// </summary>
        public static String ByteArrayToHexString(Byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);

            return hex.ToString();
        }

        /// <summary>
        /// Reverse of ByteArrayToHexString and case-insensitive: "0aFF" gives {0x0A, 0xFF}. An odd
        /// length makes the final Substring throw, and non-hex characters cause a FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(String hex)
        {
            int length = hex.Length;
            byte[] bytes = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
