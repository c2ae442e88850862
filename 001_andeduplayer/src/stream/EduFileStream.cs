using System;
using System.IO;

namespace and_eduplayer.stream
{
    /// <summary>
    /// Plain read of a cache or package file that the local server sends as it is.
    /// </summary>
    public class EduFileStream : FileStream
    {
        public EduFileStream(string path, FileMode fileMode, FileAccess access) : base(path, fileMode, access)
        {
        }
    }
}
