using System.IO;
using System.IO.Compression;

namespace Cymemex.Common.Infrastructure.Services.Compression
{
    /// <summary>
    /// gzip files (RFC 1952): profile files (ICD, IDF) and catalogues are kept compressed on the
    /// servers and in the database folders, and unpacked in place before they are read.
    /// </summary>
    public static class GZip
    {
        /// <summary>
        /// Writes <paramref name="destinationFile"/> as the gzip of <paramref name="sourceFile"/>,
        /// replacing it when it exists.
        /// </summary>
        public static void Compress(string sourceFile, string destinationFile)
        {
            using (FileStream source = File.OpenRead(sourceFile))
            using (FileStream destination = File.Create(destinationFile))
            using (GZipStream gzip = new GZipStream(destination, CompressionLevel.Optimal))
            {
                source.CopyTo(gzip);
            }
        }

        /// <summary>
        /// Replaces a gzip file by its content, under the same name. A file that is not gzip is left as
        /// it is.
        /// </summary>
        public static void Decompress(string file)
        {
            if (!IsCompress(file))
            {
                return;
            }
            string temporary = file + ".unzipping";
            using (FileStream source = File.OpenRead(file))
            using (GZipStream gzip = new GZipStream(source, CompressionMode.Decompress))
            using (FileStream destination = File.Create(temporary))
            {
                gzip.CopyTo(destination);
            }
            File.Delete(file);
            File.Move(temporary, file);
        }

        /// <summary>
        /// True when the file starts with the gzip signature (1F 8B).
        /// </summary>
        public static bool IsCompress(string file)
        {
            if (!File.Exists(file))
            {
                return false;
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return stream.ReadByte() == 0x1F && stream.ReadByte() == 0x8B;
            }
        }
    }
}
