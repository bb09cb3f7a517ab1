// Stand-in for SevenZipSharp (SevenZip): SevenZipCompressor and its settings, writing .7z archives without the native 7z.dll.
using System;
using System.Collections.Generic;
using System.IO;

namespace SevenZip
{
    /// <summary>The coder that packs the data.</summary>
    public enum CompressionMethod
    {
        /// <summary>LZMA2 in 7-Zip; written here as its single-stream form, an LZMA coder.</summary>
        Lzma2,
        /// <summary>BZip2 coder: less memory than LZMA for large inputs.</summary>
        BZip2
    }

    /// <summary>How hard the coder works: bigger dictionary and more fast bytes for the higher levels.</summary>
    public enum CompressionLevel
    {
        Normal,
        Ultra
    }

    /// <summary>The archive format written.</summary>
    public enum OutArchiveFormat
    {
        SevenZip
    }

    /// <summary>
    /// Packs a stream or files into a 7z archive: one solid folder with one coder, the file names and
    /// the CRC of each file. No times or attributes are stored.
    /// </summary>
    public class SevenZipCompressor
    {
        private static string libraryPath;

        public SevenZipCompressor()
        {
            CompressionMethod = CompressionMethod.Lzma2;
            CompressionLevel = CompressionLevel.Normal;
            ArchiveFormat = OutArchiveFormat.SevenZip;
            CustomParameters = new Dictionary<string, string>();
        }

        public CompressionMethod CompressionMethod { get; set; }

        public CompressionLevel CompressionLevel { get; set; }

        public OutArchiveFormat ArchiveFormat { get; set; }

        /// <summary>
        /// 7-Zip switches by name (e.g. "tm" = "off": no modification times). Kept for the caller; this
        /// writer stores no times at all, so the time switches are always honoured.
        /// </summary>
        public Dictionary<string, string> CustomParameters { get; private set; }

        /// <summary>
        /// Where the native 7z library lies. Recorded only: this stand-in packs and unpacks in managed code.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
            SevenZipCompressor.libraryPath = libraryPath;
        }

        /// <summary>Writes a 7z archive holding the rest of inStream, as one unnamed file, to outStream.</summary>
        public void CompressStream(Stream inStream, Stream outStream)
        {
            if (inStream == null) throw new ArgumentNullException("inStream");
            if (outStream == null) throw new ArgumentNullException("outStream");

            long length = inStream.CanSeek ? inStream.Length - inStream.Position : -1;
            var writer = new SevenZipArchiveWriter(CompressionMethod, CompressionLevel, length);
            writer.AddFile(null, inStream);
            writer.WriteTo(outStream);
        }

        /// <summary>Writes (or overwrites) the 7z archive archiveName holding the given files under their file names.</summary>
        public void CompressFiles(string archiveName, params string[] fileFullNames)
        {
            if (fileFullNames == null || fileFullNames.Length == 0)
                throw new ArgumentException("No file to compress.", "fileFullNames");

            long total = 0;
            foreach (string file in fileFullNames)
                total += new FileInfo(file).Length;

            var writer = new SevenZipArchiveWriter(CompressionMethod, CompressionLevel, total);
            foreach (string file in fileFullNames)
            {
                using (FileStream fs = File.OpenRead(file))
                    writer.AddFile(Path.GetFileName(file), fs);
            }
            using (FileStream archive = new FileStream(archiveName, FileMode.Create, FileAccess.Write, FileShare.None))
                writer.WriteTo(archive);
        }
    }
}
