// Stand-in for WinSCPnet (WinSCP .NET assembly): a session with one server and its file transfers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WinSCP
{
    /// <summary>
    /// One connection to an SFTP or FTP server. Operations on several files (GetFiles, PutFiles, RemoveFiles)
    /// record their errors in the result and stop at the first one; the single-file ones throw.
    /// Paths as WinSCP takes them: a source ending with '/' (or '\') or with a wildcard in its last part selects
    /// the entries of that directory; a target ending with a separator or with "*" receives them under their own
    /// names, any other target names the copy (or, when it is an existing directory, receives a file into it).
    /// </summary>
    public sealed class Session : IDisposable
    {
        private RemoteBackend backend;

        public Session()
        {
            Timeout = TimeSpan.FromMinutes(1);
            ReconnectTimeInMilliseconds = 120000;
        }

        /// <summary>How long to wait for the server, when connecting and for each reply.</summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>Kept for the callers; this session does not reconnect a broken connection.</summary>
        public int ReconnectTimeInMilliseconds { get; set; }

        public bool Opened
        {
            get { return backend != null; }
        }

        /// <summary>Raised after each file, with Error set when it failed.</summary>
        public event EventHandler<TransferEventArgs> FileTransferred;

        public event EventHandler<FileTransferProgressEventArgs> FileTransferProgress;

        public void Open(SessionOptions sessionOptions)
        {
            if (Opened)
                throw new InvalidOperationException("Session is already opened");
            if (string.IsNullOrEmpty(sessionOptions.HostName))
                throw new ArgumentException("SessionOptions.HostName is not set.");
            if (sessionOptions.Protocol == Protocol.Sftp && string.IsNullOrEmpty(sessionOptions.SshHostKeyFingerprint)
                && !sessionOptions.GiveUpSecurityAndAcceptAnySshHostKey)
                throw new ArgumentException("SessionOptions.SshHostKeyFingerprint or SessionOptions.GiveUpSecurityAndAcceptAnySshHostKey must be set.");

            var opening = RemoteBackend.Create(sessionOptions, Timeout);
            try
            {
                opening.Connect();
            }
            catch (Exception ex)
            {
                var error = opening.Translate(ex, null);
                opening.Dispose();
                throw error;
            }
            backend = opening;
        }

        /// <summary>
        /// Connects only to read the server's SSH host key, and gives it in the form SshHostKeyFingerprint takes:
        /// key type, size in bits and fingerprint ("SHA-256": base64; "MD5": hex pairs with colons).
        /// </summary>
        public string ScanFingerprint(SessionOptions sessionOptions, string algorithm)
        {
            if (sessionOptions.Protocol != Protocol.Sftp)
                throw new ArgumentException("Host key fingerprints exist for SSH (SFTP) sessions only.");
            int index;
            if (string.Equals(algorithm, "SHA-256", StringComparison.OrdinalIgnoreCase))
                index = 2;
            else if (string.Equals(algorithm, "MD5", StringComparison.OrdinalIgnoreCase))
                index = 3;
            else
                throw new ArgumentException("Unknown fingerprint algorithm \"" + algorithm + "\".");

            string[] key;
            try
            {
                key = SftpBackend.ScanHostKey(sessionOptions, Timeout);
            }
            catch (Exception ex)
            {
                throw new SftpBackend(sessionOptions, Timeout).Translate(ex, null);
            }
            return key[0] + " " + key[1] + " " + key[index];
        }

        public void Close()
        {
            if (backend != null)
                backend.Dispose();
            backend = null;
        }

        /// <summary>Drops the connection at once, also from inside an event handler of a running operation.</summary>
        public void Abort()
        {
            Close();
        }

        public void Dispose()
        {
            Close();
        }

        private RemoteBackend Connection
        {
            get
            {
                if (backend == null)
                    throw new InvalidOperationException("Session is not opened");
                return backend;
            }
        }

        // One step of a transfer: a directory to make or a file to copy.
        private sealed class Step
        {
            public string Source;
            public string Target;
            public bool IsDirectory;
            public long Length;
            public DateTime? LastWriteTimeUtc;
        }

        public TransferOperationResult GetFiles(string remotePath, string localPath, bool remove = false, TransferOptions options = null)
        {
            var connection = Connection;
            options = options ?? new TransferOptions();
            var result = new TransferOperationResult();
            var steps = new List<Step>();
            try
            {
                var mask = new FileMask(options.FileMask);
                string name = RemotePath.GetName(remotePath);
                bool many = name.Length == 0 || Wildcard.HasWildcard(name);
                var sources = new List<KeyValuePair<string, RemoteEntry>>();
                if (many)
                {
                    string directory = name.Length == 0 ? remotePath : RemotePath.GetDirectory(remotePath);
                    foreach (var entry in connection.List(directory).Where(e => name.Length == 0 || Wildcard.IsMatch(name, e.Name)))
                        sources.Add(new KeyValuePair<string, RemoteEntry>(RemotePath.Combine(directory, entry.Name), entry));
                }
                else
                {
                    sources.Add(new KeyValuePair<string, RemoteEntry>(remotePath, StatOrThrow(connection, remotePath)));
                }

                string local = LocalPath.Normalize(localPath);
                string localName = Path.GetFileName(local);
                bool keepNames = LocalPath.EndsWithSeparator(local) || Wildcard.HasWildcard(localName);
                string localDirectory = keepNames ? Path.GetDirectoryName(local) : local;
                if (keepNames || many)
                    steps.Add(new Step { Target = localDirectory, IsDirectory = true });
                foreach (var source in sources)
                {
                    string target = keepNames || many || (!source.Value.IsDirectory && Directory.Exists(local))
                        ? Path.Combine(localDirectory, source.Value.Name)
                        : local;
                    PlanDownload(connection, source.Key, source.Value, target, mask, steps);
                }
            }
            catch (Exception ex)
            {
                result.AddFailure(connection.Translate(ex, "Can't read '" + remotePath + "'."));
                return result;
            }
            Run(steps, true, remove, options, result);
            return result;
        }

        /// <summary>Downloads one file into a local directory, keeping its name; throws when it fails.</summary>
        public TransferEventArgs GetFileToDirectory(string remoteFilePath, string localDirectory, bool remove = false, TransferOptions options = null)
        {
            var connection = Connection;
            RemoteEntry entry;
            try
            {
                entry = StatOrThrow(connection, remoteFilePath);
            }
            catch (Exception ex)
            {
                throw connection.Translate(ex, null);
            }
            if (entry.IsDirectory)
                throw new SessionRemoteException("'" + remoteFilePath + "' is not a file.");

            string directory = LocalPath.Normalize(localDirectory);
            var steps = new List<Step>
            {
                new Step { Target = directory, IsDirectory = true },
                new Step { Source = remoteFilePath, Target = Path.Combine(directory, entry.Name), Length = entry.Length, LastWriteTimeUtc = entry.LastWriteTimeUtc },
            };
            var result = new TransferOperationResult();
            Run(steps, true, remove, options ?? new TransferOptions(), result);
            result.Check();
            return result.Transfers[0];
        }

        public TransferOperationResult PutFiles(string localPath, string remotePath, bool remove = false, TransferOptions options = null)
        {
            var connection = Connection;
            options = options ?? new TransferOptions();
            var result = new TransferOperationResult();
            var steps = new List<Step>();
            try
            {
                var mask = new FileMask(options.FileMask);
                string local = LocalPath.Normalize(localPath);
                string name = Path.GetFileName(local);
                bool many = name.Length == 0 || Wildcard.HasWildcard(name);
                var sources = new List<string>();
                if (many)
                {
                    string directory = name.Length == 0 ? local : Path.GetDirectoryName(local);
                    sources.AddRange(Directory.GetFileSystemEntries(directory)
                        .Where(p => name.Length == 0 || Wildcard.IsMatch(name, Path.GetFileName(p)))
                        .OrderBy(p => p, StringComparer.Ordinal));
                }
                else if (File.Exists(local) || Directory.Exists(local))
                    sources.Add(local);
                else
                    throw new SessionRemoteException("File or folder '" + localPath + "' does not exist.");

                string remoteName = RemotePath.GetName(remotePath);
                bool keepNames = remoteName.Length == 0 || Wildcard.HasWildcard(remoteName);
                string remoteDirectory = keepNames ? (remoteName.Length == 0 ? remotePath : RemotePath.GetDirectory(remotePath)) : remotePath;
                if (!keepNames && !many)
                {
                    // An existing directory receives a file into it; a directory's content goes into the named one.
                    var existing = connection.Stat(remotePath);
                    keepNames = existing != null && existing.IsDirectory && File.Exists(sources[0]);
                }
                if (keepNames || many)
                    steps.Add(new Step { Target = remoteDirectory, IsDirectory = true });
                foreach (string source in sources)
                {
                    string target = keepNames || many ? RemotePath.Combine(remoteDirectory, Path.GetFileName(source)) : remotePath;
                    PlanUpload(source, target, mask, steps);
                }
            }
            catch (Exception ex)
            {
                result.AddFailure(connection.Translate(ex, "Can't upload '" + localPath + "'."));
                return result;
            }
            Run(steps, false, remove, options, result);
            return result;
        }

        /// <summary>Uploads the content of a stream to a remote file; throws when it fails.</summary>
        public void PutFile(Stream stream, string remoteFilePath, TransferOptions options = null)
        {
            var connection = Connection;
            var args = new TransferEventArgs { FileName = remoteFilePath, Side = ProgressSide.Local };
            long total = stream.CanSeek ? stream.Length - stream.Position : 0;
            lastReported = -1;
            try
            {
                connection.Upload(new ProgressStream(stream, bytes => Progress(remoteFilePath, bytes, total)), remoteFilePath);
            }
            catch (Exception ex)
            {
                throw connection.Translate(ex, "Can't upload to '" + remoteFilePath + "'.");
            }
            OnFileTransferred(args);
        }

        /// <summary>Removes files and directories (with their content); a wildcard in the last part selects several.</summary>
        public RemovalOperationResult RemoveFiles(string path)
        {
            var connection = Connection;
            var result = new RemovalOperationResult();
            try
            {
                string name = RemotePath.GetName(path);
                if (Wildcard.HasWildcard(name))
                {
                    string directory = RemotePath.GetDirectory(path);
                    foreach (var entry in connection.List(directory).Where(e => Wildcard.IsMatch(name, e.Name)))
                        Remove(connection, RemotePath.Combine(directory, entry.Name), entry);
                }
                else
                {
                    Remove(connection, path, StatOrThrow(connection, path));
                }
            }
            catch (Exception ex)
            {
                result.AddFailure(connection.Translate(ex, "Error deleting '" + path + "'."));
            }
            return result;
        }

        private static void Remove(RemoteBackend connection, string path, RemoteEntry entry)
        {
            if (entry.IsDirectory)
            {
                foreach (var child in connection.List(path))
                    Remove(connection, RemotePath.Combine(path, child.Name), child);
                connection.DeleteDirectory(path);
            }
            else
            {
                connection.DeleteFile(path);
            }
        }

        private static RemoteEntry StatOrThrow(RemoteBackend connection, string path)
        {
            var entry = connection.Stat(path);
            if (entry == null)
                throw new SessionRemoteException("Can't get attributes of file '" + path + "'.\n" + connection.NotFoundReason);
            return entry;
        }

        private static void PlanDownload(RemoteBackend connection, string source, RemoteEntry entry, string target, FileMask mask, List<Step> steps)
        {
            if (entry.IsDirectory)
            {
                if (!mask.MatchesDirectory(entry.Name))
                    return;
                steps.Add(new Step { Source = source, Target = target, IsDirectory = true });
                foreach (var child in connection.List(source))
                    PlanDownload(connection, RemotePath.Combine(source, child.Name), child, Path.Combine(target, child.Name), mask, steps);
            }
            else if (mask.MatchesFile(entry.Name))
            {
                steps.Add(new Step { Source = source, Target = target, Length = entry.Length, LastWriteTimeUtc = entry.LastWriteTimeUtc });
            }
        }

        private static void PlanUpload(string source, string target, FileMask mask, List<Step> steps)
        {
            string name = Path.GetFileName(source);
            if (Directory.Exists(source))
            {
                if (!mask.MatchesDirectory(name))
                    return;
                steps.Add(new Step { Source = source, Target = target, IsDirectory = true });
                foreach (string child in Directory.GetFileSystemEntries(source).OrderBy(p => p, StringComparer.Ordinal))
                    PlanUpload(child, RemotePath.Combine(target, Path.GetFileName(child)), mask, steps);
            }
            else if (mask.MatchesFile(name))
            {
                var info = new FileInfo(source);
                steps.Add(new Step { Source = source, Target = target, Length = info.Length, LastWriteTimeUtc = info.LastWriteTimeUtc });
            }
        }

        // Progress of the running operation, for FileTransferProgress.
        private long operationTotal;
        private long operationDone;
        private double lastReported;

        private void Run(List<Step> steps, bool download, bool remove, TransferOptions options, TransferOperationResult result)
        {
            var connection = Connection;
            operationTotal = steps.Where(s => !s.IsDirectory).Sum(s => s.Length);
            operationDone = 0;
            lastReported = -1;
            var moved = new List<Step>();
            foreach (var step in steps)
            {
                if (step.IsDirectory)
                {
                    try
                    {
                        if (download)
                            Directory.CreateDirectory(step.Target);
                        else if (connection.Stat(step.Target) == null)
                            connection.CreateDirectory(step.Target);
                    }
                    catch (Exception ex)
                    {
                        result.AddFailure(connection.Translate(ex, "Can't create directory '" + step.Target + "'."));
                        return;
                    }
                    if (step.Source != null)
                        moved.Add(step);
                    continue;
                }

                var args = new TransferEventArgs { FileName = step.Source, Side = download ? ProgressSide.Remote : ProgressSide.Local };
                try
                {
                    if (download)
                        DownloadOne(connection, step, options);
                    else
                        UploadOne(connection, step, options);
                    moved.Add(step);
                }
                catch (Exception ex)
                {
                    args.Error = connection.Translate(ex, (download ? "Can't download '" : "Can't upload '") + step.Source + "'.");
                    result.AddFailure(args.Error);
                }
                result.AddTransfer(args);
                operationDone += step.Length;
                OnFileTransferred(args);
                if (args.Error != null)
                    return;
            }

            if (remove)
            {
                // Moved: the sources go, each directory after its content; one that still holds files the mask
                // left out stays.
                foreach (var step in Enumerable.Reverse(moved))
                {
                    try
                    {
                        if (download && step.IsDirectory)
                            connection.DeleteDirectory(step.Source);
                        else if (download)
                            connection.DeleteFile(step.Source);
                        else if (step.IsDirectory)
                            Directory.Delete(step.Source, false);
                        else
                            File.Delete(step.Source);
                    }
                    catch (Exception ex)
                    {
                        if (!step.IsDirectory)
                        {
                            result.AddFailure(connection.Translate(ex, "Can't delete '" + step.Source + "'."));
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Of the transfer options only PreserveTimestamp is applied here, besides the file mask
        /// used when planning; WinSCP also honors the transfer mode, file permissions and resume
        /// support set in TransferOptions, so every file is copied byte for byte in one pass.
        /// </summary>
        private void DownloadOne(RemoteBackend connection, Step step, TransferOptions options)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(step.Target));
            try
            {
                using (var file = new FileStream(step.Target, FileMode.Create, FileAccess.Write))
                    connection.Download(step.Source, new ProgressStream(file, bytes => Progress(step.Source, operationDone + bytes, operationTotal)));
            }
            catch (Exception)
            {
                // No half-written file stays behind.
                try { File.Delete(step.Target); } catch (Exception) { }
                throw;
            }
            if (options.PreserveTimestamp && step.LastWriteTimeUtc.HasValue)
                File.SetLastWriteTimeUtc(step.Target, step.LastWriteTimeUtc.Value);
        }

        private void UploadOne(RemoteBackend connection, Step step, TransferOptions options)
        {
            using (var file = new FileStream(step.Source, FileMode.Open, FileAccess.Read))
                connection.Upload(new ProgressStream(file, bytes => Progress(step.Source, operationDone + bytes, operationTotal)), step.Target);
            if (options.PreserveTimestamp && step.LastWriteTimeUtc.HasValue)
            {
                try
                {
                    connection.SetLastWriteTimeUtc(step.Target, step.LastWriteTimeUtc.Value);
                }
                catch (Exception)
                {
                    // The file is there; a server that can't set times keeps its own.
                }
            }
        }

        private void Progress(string fileName, long done, long total)
        {
            double overall = total > 0 ? Math.Min(1.0, (double)done / total) : 1.0;
            // At most one report per percent of the operation, and one when it is complete.
            if (overall - lastReported < 0.01 && !(overall >= 1.0 && lastReported < 1.0))
                return;
            lastReported = overall;
            var handler = FileTransferProgress;
            if (handler != null)
                handler(this, new FileTransferProgressEventArgs { FileName = fileName, OverallProgress = overall });
        }

        private void OnFileTransferred(TransferEventArgs args)
        {
            var handler = FileTransferred;
            if (handler != null)
                handler(this, args);
        }
    }
}
