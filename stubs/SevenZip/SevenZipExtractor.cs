// Stand-in for SevenZipSharp (SevenZip): SevenZipExtractor, reading 7z archives through SharpCompress instead of the native 7z.dll.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;

namespace SevenZip
{
    /// <summary>
    /// Opens a 7z archive held in a stream (left open for the caller) and extracts its files by name.
    /// An unnamed file (as CompressStream writes) is listed under the empty name.
    /// </summary>
    public sealed class SevenZipExtractor : IDisposable
    {
        private SevenZipArchive archive;
        private readonly List<SevenZipArchiveEntry> files;

        public SevenZipExtractor(Stream archiveStream)
        {
            if (archiveStream == null) throw new ArgumentNullException("archiveStream");
            archive = SevenZipArchive.Open(archiveStream, new ReaderOptions { LeaveStreamOpen = true });
            files = archive.Entries.Where(e => !e.IsDirectory).ToList();
        }

        /// <summary>The names of the files in the archive, in archive order.</summary>
        public ReadOnlyCollection<string> ArchiveFileNames
        {
            get { return files.Select(e => e.Key ?? string.Empty).ToList().AsReadOnly(); }
        }

        /// <summary>Writes the unpacked content of the named file to stream.</summary>
        public void ExtractFile(string fileName, Stream stream)
        {
            if (archive == null) throw new ObjectDisposedException("SevenZipExtractor");
            if (stream == null) throw new ArgumentNullException("stream");
            SevenZipArchiveEntry entry = files.FirstOrDefault(e => (e.Key ?? string.Empty) == (fileName ?? string.Empty));
            if (entry == null)
                throw new ArgumentOutOfRangeException("fileName", "The archive holds no file named \"" + fileName + "\".");
            using (Stream data = entry.OpenEntryStream())
                data.CopyTo(stream);
        }

        public void Dispose()
        {
            if (archive != null)
            {
                archive.Dispose();
                archive = null;
            }
        }
    }
}
