// Stand-in for WinSCPnet (WinSCP .NET assembly): the connection behind a Session, SFTP over SSH.NET and FTP over FluentFTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using FluentFTP;
using FluentFTP.Exceptions;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace WinSCP
{
    /// <summary>A file or directory on the server.</summary>
    internal sealed class RemoteEntry
    {
        public string Name;
        public bool IsDirectory;
        public long Length;
        public DateTime? LastWriteTimeUtc;
    }

    /// <summary>The file operations a Session needs from a protocol. Errors come out as the client library threw them.</summary>
    internal abstract class RemoteBackend : IDisposable
    {
        protected readonly SessionOptions Options;
        protected readonly TimeSpan Timeout;

        protected RemoteBackend(SessionOptions options, TimeSpan timeout)
        {
            Options = options;
            Timeout = timeout;
        }

        public static RemoteBackend Create(SessionOptions options, TimeSpan timeout)
        {
            // Any protocol other than SFTP is spoken as plain FTP here, while WinSCP connects with
            // SCP, WebDAV or S3 when the session options ask for one of them.
            if (options.Protocol == Protocol.Sftp)
                return new SftpBackend(options, timeout);
            return new FtpBackend(options, timeout);
        }

        public abstract void Connect();

        /// <summary>Entries of a directory, without "." and "..".</summary>
        public abstract IList<RemoteEntry> List(string directory);

        /// <summary>The entry at a path, or null when nothing is there.</summary>
        public abstract RemoteEntry Stat(string path);

        public abstract void Download(string path, Stream output);

        public abstract void Upload(Stream input, string path);

        public abstract void DeleteFile(string path);

        /// <summary>Deletes an empty directory.</summary>
        public abstract void DeleteDirectory(string path);

        public abstract void CreateDirectory(string path);

        public abstract void SetLastWriteTimeUtc(string path, DateTime time);

        public abstract void Dispose();

        /// <summary>What the protocol reports for a path where nothing is.</summary>
        public abstract string NotFoundReason { get; }

        /// <summary>Turns an error of the client library into the session's error, with the context first.</summary>
        public SessionRemoteException Translate(Exception error, string context)
        {
            if (error is SessionRemoteException)
                return (SessionRemoteException)error;
            string reason = Describe(error);
            return new SessionRemoteException(string.IsNullOrEmpty(context) ? reason : context + "\n" + reason, error);
        }

        protected virtual string Describe(Exception error)
        {
            if (error is SocketException)
            {
                var socketError = ((SocketException)error).SocketErrorCode;
                if (socketError == SocketError.TimedOut)
                    return "Network error: Connection to \"" + Options.HostName + "\" timeout.";
                if (socketError == SocketError.ConnectionRefused)
                    return "Network error: Connection to \"" + Options.HostName + "\" refused.";
                if (socketError == SocketError.ConnectionAborted || socketError == SocketError.ConnectionReset)
                    return "Network error: Software caused connection abort.";
                return "Network error: " + error.Message;
            }
            if (error is TimeoutException)
                return "Network error: timeout waiting for the server. " + error.Message;
            return error.Message;
        }
    }

    internal sealed class SftpBackend : RemoteBackend
    {
        private SftpClient client;
        private bool hostKeyRejected;

        public SftpBackend(SessionOptions options, TimeSpan timeout) : base(options, timeout)
        {
        }

        private static ConnectionInfo MakeConnectionInfo(SessionOptions options, TimeSpan timeout)
        {
            string user = options.UserName ?? string.Empty;
            string password = options.Password ?? string.Empty;
            // Servers that take the password through keyboard-interactive get it for every prompt.
            var interactive = new KeyboardInteractiveAuthenticationMethod(user);
            interactive.AuthenticationPrompt += (sender, e) =>
            {
                foreach (var prompt in e.Prompts)
                    prompt.Response = password;
            };
            // Only password and keyboard-interactive logins are offered; WinSCP can also log in
            // with a private key named in SessionOptions.SshPrivateKeyPath, which this connection
            // never tries.
            var info = new ConnectionInfo(options.HostName, options.ActualPort, user,
                new PasswordAuthenticationMethod(user, password), interactive);
            info.Timeout = timeout;
            return info;
        }

        /// <summary>
        /// Reads the server's host key without logging in: the key is refused once seen, which ends the connection
        /// before any authentication. Gives the key type, its size in bits and the SHA-256 and MD5 fingerprints.
        /// </summary>
        public static string[] ScanHostKey(SessionOptions options, TimeSpan timeout)
        {
            string[] key = null;
            using (var scanner = new SftpClient(MakeConnectionInfo(options, timeout)))
            {
                scanner.HostKeyReceived += (sender, e) =>
                {
                    key = new[] { e.HostKeyName, e.KeyLength.ToString(), e.FingerPrintSHA256, e.FingerPrintMD5 };
                    e.CanTrust = false;
                };
                try
                {
                    scanner.Connect();
                }
                catch (Exception)
                {
                    if (key == null)
                        throw;
                }
            }
            return key;
        }

        public override void Connect()
        {
            client = new SftpClient(MakeConnectionInfo(Options, Timeout));
            client.OperationTimeout = Timeout;
            client.HostKeyReceived += (sender, e) =>
            {
                e.CanTrust = Options.GiveUpSecurityAndAcceptAnySshHostKey || FingerprintMatches(e);
                hostKeyRejected = !e.CanTrust;
            };
            client.Connect();
        }

        private bool FingerprintMatches(HostKeyEventArgs e)
        {
            foreach (string expected in (Options.SshHostKeyFingerprint ?? string.Empty).Split(';'))
            {
                string[] parts = expected.Trim().Split(' ');
                string fingerprint = parts[parts.Length - 1].TrimEnd('=');
                if (fingerprint.Length == 0)
                    continue;
                if (fingerprint == (e.FingerPrintSHA256 ?? string.Empty).TrimEnd('=')
                    || string.Equals(fingerprint, e.FingerPrintMD5, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public override IList<RemoteEntry> List(string directory)
        {
            return client.ListDirectory(directory)
                .Where(f => f.Name != "." && f.Name != "..")
                .Select(ToEntry)
                .ToList();
        }

        private static RemoteEntry ToEntry(ISftpFile file)
        {
            return new RemoteEntry
            {
                Name = file.Name,
                IsDirectory = file.IsDirectory,
                Length = file.Length,
                LastWriteTimeUtc = file.LastWriteTimeUtc,
            };
        }

        public override RemoteEntry Stat(string path)
        {
            try
            {
                var attributes = client.GetAttributes(path);
                return new RemoteEntry
                {
                    Name = RemotePath.GetName(path),
                    IsDirectory = attributes.IsDirectory,
                    Length = attributes.Size,
                    LastWriteTimeUtc = attributes.LastWriteTimeUtc,
                };
            }
            catch (SftpPathNotFoundException)
            {
                return null;
            }
        }

        public override void Download(string path, Stream output)
        {
            client.DownloadFile(path, output);
        }

        public override void Upload(Stream input, string path)
        {
            client.UploadFile(input, path, true);
        }

        public override void DeleteFile(string path)
        {
            client.DeleteFile(path);
        }

        public override void DeleteDirectory(string path)
        {
            client.DeleteDirectory(path);
        }

        public override void CreateDirectory(string path)
        {
            client.CreateDirectory(path);
        }

        public override void SetLastWriteTimeUtc(string path, DateTime time)
        {
            var attributes = client.GetAttributes(path);
            attributes.LastWriteTimeUtc = time;
            client.SetAttributes(path, attributes);
        }

        public override string NotFoundReason
        {
            get { return "No such file or directory.\nError code: 2\nError message from server: No such file"; }
        }

        protected override string Describe(Exception error)
        {
            // SFTP status codes as the protocol numbers them, after the reason.
            if (error is SftpPathNotFoundException)
                return "No such file or directory.\nError code: 2\nError message from server: " + error.Message;
            if (error is SftpPermissionDeniedException)
                return "Permission denied.\nError code: 3\nError message from server: " + error.Message;
            if (error is SshAuthenticationException)
                return "Authentication failed.\n" + error.Message;
            if (error is SshConnectionException && hostKeyRejected)
                return "Host key does not match the configured key fingerprint \"" + Options.SshHostKeyFingerprint + "\".";
            if (error is SshConnectionException)
                return "Network error: Software caused connection abort.\n" + error.Message;
            if (error is SshOperationTimeoutException)
                return "Network error: timeout waiting for the server.\n" + error.Message;
            return base.Describe(error);
        }

        public override void Dispose()
        {
            if (client == null)
                return;
            try
            {
                if (client.IsConnected)
                    client.Disconnect();
            }
            catch (Exception)
            {
                // The connection may already be broken; it is dropped all the same.
            }
            client.Dispose();
            client = null;
        }
    }

    internal sealed class FtpBackend : RemoteBackend
    {
        private FtpClient client;

        public FtpBackend(SessionOptions options, TimeSpan timeout) : base(options, timeout)
        {
        }

        public override void Connect()
        {
            client = new FtpClient(Options.HostName, Options.UserName ?? string.Empty, Options.Password ?? string.Empty, Options.ActualPort);
            int milliseconds = (int)Math.Min(int.MaxValue, Timeout.TotalMilliseconds);
            client.Config.ConnectTimeout = milliseconds;
            client.Config.ReadTimeout = milliseconds;
            client.Config.DataConnectionConnectTimeout = milliseconds;
            client.Config.DataConnectionReadTimeout = milliseconds;
            // Encryption and data connection mode are fixed here: FTP always runs unencrypted with
            // automatic passive mode, whereas WinSCP takes FTPS from SessionOptions.FtpSecure and
            // active or passive mode from SessionOptions.FtpMode.
            client.Config.EncryptionMode = FtpEncryptionMode.None;
            client.Config.DataConnectionType = FtpDataConnectionType.AutoPassive;
            client.Connect();
        }

        public override IList<RemoteEntry> List(string directory)
        {
            if (!client.DirectoryExists(directory))
                throw new FtpCommandException("550", "Can't open directory \"" + directory + "\": no such directory.");
            return client.GetListing(directory)
                .Where(i => i.Name != "." && i.Name != "..")
                .Select(i => new RemoteEntry
                {
                    Name = i.Name,
                    IsDirectory = i.Type == FtpObjectType.Directory,
                    Length = i.Size,
                    LastWriteTimeUtc = i.Modified == DateTime.MinValue ? null : i.Modified.ToUniversalTime(),
                })
                .ToList();
        }

        public override RemoteEntry Stat(string path)
        {
            if (client.DirectoryExists(path))
                return new RemoteEntry { Name = RemotePath.GetName(path), IsDirectory = true };
            if (!client.FileExists(path))
                return null;
            DateTime modified = client.GetModifiedTime(path);
            return new RemoteEntry
            {
                Name = RemotePath.GetName(path),
                Length = client.GetFileSize(path),
                LastWriteTimeUtc = modified == DateTime.MinValue ? null : modified.ToUniversalTime(),
            };
        }

        public override void Download(string path, Stream output)
        {
            if (!client.DownloadStream(output, path))
                throw new FtpException("Download of \"" + path + "\" failed.");
        }

        public override void Upload(Stream input, string path)
        {
            if (client.UploadStream(input, path, FtpRemoteExists.Overwrite, false) == FtpStatus.Failed)
                throw new FtpException("Upload to \"" + path + "\" failed.");
        }

        public override void DeleteFile(string path)
        {
            client.DeleteFile(path);
        }

        public override void DeleteDirectory(string path)
        {
            client.DeleteDirectory(path);
        }

        public override void CreateDirectory(string path)
        {
            client.CreateDirectory(path);
        }

        public override void SetLastWriteTimeUtc(string path, DateTime time)
        {
            client.SetModifiedTime(path, time);
        }

        public override string NotFoundReason
        {
            get { return "550 No such file or directory."; }
        }

        protected override string Describe(Exception error)
        {
            if (error is FtpAuthenticationException)
                return "Authentication failed.\n" + error.Message;
            if (error is FtpCommandException)
                return ((FtpCommandException)error).CompletionCode + " " + error.Message;
            if (error is IOException && error.InnerException is SocketException)
                return Describe(error.InnerException);
            return base.Describe(error);
        }

        public override void Dispose()
        {
            if (client == null)
                return;
            try
            {
                if (client.IsConnected)
                    client.Disconnect();
            }
            catch (Exception)
            {
                // The connection may already be broken; it is dropped all the same.
            }
            client.Dispose();
            client = null;
        }
    }
}
