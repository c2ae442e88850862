using System;
using System.IO;

namespace and_eduplayer.stream
{
    /// <summary>
    /// An audio/video cache file : AV_DIGITS_INFO digits giving the size of the encrypted header,
    /// the header encrypted with HelperCrypto.cryptSystemData, then the rest of the data as it is.
    /// HTTPServerC decodes it while sending.
    /// </summary>
    public class AVEduFileStream : FileStream
    {
        public AVEduFileStream(string path, FileMode fileMode, FileAccess access) : base(path, fileMode, access)
        {
        }
    }
}
