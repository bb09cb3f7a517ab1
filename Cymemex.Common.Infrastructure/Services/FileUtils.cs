using System;
using System.IO;

namespace Cymemex.Common.Infrastructure.Services
{
    /// <summary>
    /// Whole-file helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// The bytes of the file.
        /// </summary>
        public static byte[] File2ByteArray(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// True when both files exist and hold the same bytes (a path compared with itself is equal).
        /// </summary>
        public static bool FilesAreEqual(string fileName1, string fileName2)
        {
            if (!File.Exists(fileName1) || !File.Exists(fileName2))
            {
                return false;
            }
            if (string.Equals(Path.GetFullPath(fileName1), Path.GetFullPath(fileName2), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (new FileInfo(fileName1).Length != new FileInfo(fileName2).Length)
            {
                return false;
            }

            const int bufferSize = 64 * 1024;
            using (FileStream stream1 = File.OpenRead(fileName1))
            using (FileStream stream2 = File.OpenRead(fileName2))
            {
                byte[] buffer1 = new byte[bufferSize];
                byte[] buffer2 = new byte[bufferSize];
                while (true)
                {
                    int read1 = ReadBlock(stream1, buffer1);
                    int read2 = ReadBlock(stream2, buffer2);
                    if (read1 != read2)
                    {
                        return false;
                    }
                    if (read1 == 0)
                    {
                        return true;
                    }
                    for (int i = 0; i < read1; i++)
                    {
                        if (buffer1[i] != buffer2[i])
                        {
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the buffer unless the end of the stream comes first; returns how many bytes it read.
        /// </summary>
        private static int ReadBlock(Stream stream, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int read = stream.Read(buffer, total, buffer.Length - total);
                if (read == 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }
    }
}
