using System.IO;

namespace Cymemex.Common.Infrastructure.ExtensionMethods
{
    /// <summary>
    /// Folder helpers.
    /// </summary>
    public static class DirectoryManagement
    {
        /// <summary>
        /// Sets (true) or clears (false) the read-only attribute of the folder, of every folder below
        /// it and of every file in them; clearing it lets Directory.Delete(path, true) remove them.
        /// </summary>
        public static void ChangeReadOnlyState(this string directory, bool readOnly)
        {
            DirectoryInfo root = new DirectoryInfo(directory);
            SetReadOnly(root, readOnly);
            foreach (DirectoryInfo folder in root.GetDirectories("*", SearchOption.AllDirectories))
                SetReadOnly(folder, readOnly);
            foreach (FileInfo file in root.GetFiles("*", SearchOption.AllDirectories))
                file.IsReadOnly = readOnly;
        }

        private static void SetReadOnly(FileSystemInfo item, bool readOnly)
        {
            item.Attributes = readOnly ? item.Attributes | FileAttributes.ReadOnly
                                       : item.Attributes & ~FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Copies the folder's files and subfolders into the target folder, creating it. A file that
        /// already exists there is replaced only when overwrite is set, and otherwise kept.
        /// </summary>
        public static void copyDirectory(string sourceDirectory, string targetDirectory, bool overwrite)
        {
            Directory.CreateDirectory(targetDirectory);
            foreach (string file in Directory.GetFiles(sourceDirectory))
            {
                string target = Path.Combine(targetDirectory, Path.GetFileName(file));
                if (overwrite || !File.Exists(target))
                    File.Copy(file, target, overwrite);
            }
            foreach (string folder in Directory.GetDirectories(sourceDirectory))
            {
                copyDirectory(folder, Path.Combine(targetDirectory, Path.GetFileName(folder)), overwrite);
            }
        }
    }
}
