using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Cymemex.Common.Infrastructure.Services.Compression
{
    /// <summary>
    /// Zip archives.
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// Extracts the archive <paramref name="zipFile"/>. By default <paramref name="target"/> is a
        /// folder (created when missing) that receives every entry under its path in the archive; with
        /// <paramref name="targetIsFile"/>, target is the name of the file that receives the archive's
        /// only (first) file entry. Existing files are overwritten.
        /// </summary>
        public static void UnZipFile(string zipFile, string target, bool targetIsFile = false)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                if (targetIsFile)
                {
                    ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name));
                    if (entry == null)
                    {
                        throw new InvalidDataException("The archive " + zipFile + " holds no file.");
                    }
                    string folder = Path.GetDirectoryName(Path.GetFullPath(target));
                    Directory.CreateDirectory(folder);
                    entry.ExtractToFile(target, true);
                    return;
                }

                string root = Path.GetFullPath(target);
                Directory.CreateDirectory(root);
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destination = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    entry.ExtractToFile(destination, true);
                }
            }
        }
    }
}
