// Stand-in for WinSCPnet (WinSCP .NET assembly): remote and local path handling, wildcards and file masks.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WinSCP
{
    /// <summary>Remote paths, always with '/'.</summary>
    internal static class RemotePath
    {
        /// <summary>The part after the last '/': empty for "/dir/".</summary>
        public static string GetName(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }

        /// <summary>The part before the last '/': "/" for "/file", "." for a bare name.</summary>
        public static string GetDirectory(string path)
        {
            int slash = path.LastIndexOf('/');
            if (slash < 0)
                return ".";
            return slash == 0 ? "/" : path.Substring(0, slash);
        }

        public static string Combine(string directory, string name)
        {
            if (string.IsNullOrEmpty(directory) || directory == ".")
                return name;
            return directory.EndsWith("/") ? directory + name : directory + "/" + name;
        }
    }

    /// <summary>Local paths: the callers write Windows paths, so '\' separates too where the system uses '/'.</summary>
    internal static class LocalPath
    {
        public static string Normalize(string path)
        {
            if (Path.DirectorySeparatorChar != '\\')
                path = path.Replace('\\', Path.DirectorySeparatorChar);
            return path;
        }

        public static bool EndsWithSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString());
        }
    }

    /// <summary>'*' (any run), '?' (one character) and [a-z] (one of a set), matched without regard to case.</summary>
    internal static class Wildcard
    {
        public static bool HasWildcard(string name)
        {
            return name.IndexOfAny(new[] { '*', '?', '[' }) >= 0;
        }

        public static bool IsMatch(string pattern, string name)
        {
            var regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int close;
                if (c == '*')
                    regex.Append(".*");
                else if (c == '?')
                    regex.Append('.');
                else if (c == '[' && (close = pattern.IndexOf(']', i + 1)) > i + 1)
                {
                    regex.Append('[').Append(pattern.Substring(i + 1, close - i - 1).Replace("\\", "\\\\")).Append(']');
                    i = close;
                }
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            return Regex.IsMatch(name, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    /// <summary>
    /// TransferOptions.FileMask: include masks, then '|' and exclude masks; each list separated by ';' or ','.
    /// Masks ending with '/' apply to directories, the others to files. A kind with no include mask takes all.
    /// </summary>
    internal sealed class FileMask
    {
        private readonly string[] includeFiles;
        private readonly string[] excludeFiles;
        private readonly string[] includeDirectories;
        private readonly string[] excludeDirectories;

        public FileMask(string mask)
        {
            string[] halves = (mask ?? string.Empty).Split('|');
            string[] include = Split(halves[0]);
            string[] exclude = halves.Length > 1 ? Split(halves[1]) : new string[0];
            includeFiles = include.Where(m => !m.EndsWith("/")).ToArray();
            excludeFiles = exclude.Where(m => !m.EndsWith("/")).ToArray();
            includeDirectories = include.Where(m => m.EndsWith("/")).Select(m => m.TrimEnd('/')).ToArray();
            excludeDirectories = exclude.Where(m => m.EndsWith("/")).Select(m => m.TrimEnd('/')).ToArray();
        }

        private static string[] Split(string masks)
        {
            return masks.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(m => m.Trim())
                .Where(m => m.Length > 0)
                .ToArray();
        }

        public bool MatchesFile(string name)
        {
            return Matches(name, includeFiles, excludeFiles);
        }

        public bool MatchesDirectory(string name)
        {
            return Matches(name, includeDirectories, excludeDirectories);
        }

        /// <summary>
        /// Each mask is matched against the bare name as a wildcard pattern only, so WinSCP's size
        /// and time conditions such as "&gt;1M" are not parsed here but stay part of the pattern
        /// and match just a name written that way.
        /// </summary>
        private static bool Matches(string name, string[] include, string[] exclude)
        {
            if (include.Length > 0 && !include.Any(m => Wildcard.IsMatch(m, name)))
                return false;
            return !exclude.Any(m => Wildcard.IsMatch(m, name));
        }
    }

    /// <summary>Passes a file stream through and counts the bytes read or written.</summary>
    internal sealed class ProgressStream : Stream
    {
        private readonly Stream inner;
        private readonly Action<long> progress;
        private long count;

        public ProgressStream(Stream inner, Action<long> progress)
        {
            this.inner = inner;
            this.progress = progress;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = inner.Read(buffer, offset, count);
            Count(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
            Count(count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }

        private void Count(int bytes)
        {
            if (bytes <= 0)
                return;
            count += bytes;
            progress(count);
        }
    }
}
