/*
 * Runs file uploads and downloads through WinSCP sessions, using whichever WinSCP protocol the
 * constructor is given. SendData and ReceiveData hand PutFiles or GetFiles to a BackgroundWorker.
 * TransferFiles then opens a session with OpenSession, runs the delegate, closes the session,
 * publishes the resulting ErrorCode on FinCLIModeEvent and resets the progress state. ErrorCode is
 * state shared across these methods. OpenSession sets it to 0 on success and to 2 or 3 on
 * connection failure, and ParseMessage overwrites it with a transfer error code. Session events
 * feed the log and the progress properties while files move.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Windows;
using CommsManager.ViewModels;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary.Translation;
using Log = Cymemex.Common.CentralError.CentralConsoleAndErrorManager;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.ResourceLibrary;

namespace CommsManager
{
    class SFTPHandler : ProtocolHandler
    {
        protected readonly WinSCP.Protocol protocol;

        // Atributos de WinSCPErrorLog
        const string WINSCP_FILENOTAVAILABLE = "Error code: 2\n";
        /// <summary>
        /// These constants are substrings that ParseMessage and ParseMessageConnection look for in
        /// WinSCP exception messages to choose an error code.
        /// </summary>
        const string WINSCP_NOPERMISSION = "Error code: 3\n";
        const string WINSCP_PERMISSIONDENIED = "Permission denied";
        const string WINSCP_CONNECTIONABORT = "connection abort";
        const string WINSCP_NETWORKERROR = "Network error";
        const string WINSCP_TIMEOUTERROR = "timeout";
        const string WINSCP_AUTHENTICATIONFAILED = "Authentication failed";

        /// <summary>
        /// Templates resolved through SelectAttrib in the constructor. Unlike the FTP handler's
        /// templates, these fill _value, and their descriptions are translation keys.
        /// </summary>
        static readonly Attrib ServerIPAttrib = new Attrib()
        {
            _id = "serverIPFTP",
            _desc = "trl:ServerIP",
            _valKind = "Set",
            _value = "0.0.0.0",
            _stereotype = "tIPv4"
        };

        static readonly Attrib PortAttrib = new Attrib()
        {
            _id = "portFTP",
            _desc = "trl:Port",
            _valKind = "Set",
            _value = "",
            _stereotype = "INT16"
        };

        static readonly Attrib UserAttrib = new Attrib()
        {
            _id = "userFTP",
            _desc = "trl:User",
            _valKind = "Set",
            _value = ""
        };

        static readonly Attrib PasswordAttrib = new Attrib()
        {
            _id = "pswFTP",
            _desc = "trl:Password",
            _valKind = "Set",
            _value = "",
            _stereotype = "MaskedVisString20"
        };

        /// <summary>
        /// Read as seconds: OpenSession uses it for both the fingerprint scan timeout and the
        /// session timeout.
        /// </summary>
        static readonly Attrib AuthToutAttrib = new Attrib()
        {
            _id = "authTout",
            _desc = "trl:AuthTout",
            _valKind = "Set",
            _showEdit = "false",
            _value = "60",
            _stereotype = "INT16"
        };

        static readonly Attrib CommsToutAttrib = new Attrib()
        {
            _id = "commsTout",
            _desc = "trl:CommsTout",
            _valKind = "Set",
            _showEdit = "false",
            _value = "10",
            _stereotype = "INT16"
        };

        /// <summary>
        /// One options instance is shared by every transfer this handler makes. GetSessionOptions
        /// changes it in place for SFTP, and those settings then stay set for later transfers.
        /// </summary>
        readonly WinSCP.TransferOptions transferOptions = new WinSCP.TransferOptions
        {
            TransferMode = WinSCP.TransferMode.Binary,
            OverwriteMode = WinSCP.OverwriteMode.Overwrite,
        };


        public SFTPHandler(Group ftpGroup, WinSCP.Protocol protocolToUse) : base(ftpGroup)
        {
            protocol = protocolToUse;
            ServerIP = SelectAttrib(ServerIPAttrib);
            Port = SelectAttrib(PortAttrib);
            User = SelectAttrib(UserAttrib);
            Password = SelectAttrib(PasswordAttrib);
            // User and password are reset to their DefaultValue right after selection, so whatever
            // value SelectAttrib returned for them is replaced.
            User.Value = User.DefaultValue;
            Password.Value = Password.DefaultValue;
            AuthTout = SelectAttrib(AuthToutAttrib);
            CommsTout = SelectAttrib(CommsToutAttrib);
            
        }


        public Attrib ServerIP { get; set; }
        public Attrib Port { get; set; }
        public Attrib User { get; set; }
        public Attrib Password { get; set; }
        public Attrib AuthTout { get; set; }
        public Attrib CommsTout { get; set; }

        /// <summary>
        /// Builds the connection options from the current attribute values on every call. The port
        /// comes from Convert.ToInt32, so an empty port string throws a FormatException, which
        /// OpenSession catches and reports as connection error 2.
        /// </summary>
        private WinSCP.SessionOptions GetSessionOptions()
        {
            
            WinSCP.SessionOptions sessionOptions = new WinSCP.SessionOptions
            {
                Protocol = protocol,
                HostName = ServerIP._value,
                UserName = User._value,
                Password = Password._value,
                PortNumber = (Convert.ToInt32(Port._value))
            };

            // For SFTP, FTPS is turned off and the shared transfer options stop preserving
            // timestamps and stop resuming partial transfers.
            if (protocol == WinSCP.Protocol.Sftp)
            {
                sessionOptions.FtpSecure = WinSCP.FtpSecure.None;
                transferOptions.PreserveTimestamp = false;
                transferOptions.ResumeSupport.State = WinSCP.TransferResumeSupportState.Off;
            }

            return sessionOptions;
        }

        /// <summary>
        /// Returns at once; the upload runs on a background thread, and its end is signalled by
        /// FinCLIModeEvent.
        /// </summary>
        public override void SendData()
        {
            TransferFilesAsync(PutFiles);
        }

        public override void ReceiveData()
        {
            TransferFilesAsync(GetFiles);
        }

        public override void ReceiveParameter()
        {
        }

        /// <summary>
        /// Downloads every selected file, then renames single-file downloads so each one ends up
        /// under the local name that was requested.
        /// </summary>
        private void GetFiles(WinSCP.Session session)
        {
            foreach (var file in SelectedFileListRX)
            {
                GetFile(session, file);
                TakeFileName(file);
            }
        }

        /// <summary>
        /// For each remote path, GetFile works out a local target. With MDirRemotePath set, the
        /// remote path is appended to LocalFilePath; otherwise LocalFilePath is used alone. Slashes
        /// become backslashes and trailing backslashes are trimmed. Example: LocalFilePath "C:\rx"
        /// and remote "/logs/" with MDirRemotePath give C:\rx\logs.
        /// </summary>
        protected void GetFile(WinSCP.Session session, object fileRX)
        {
            RXFileVM fileReceived = fileRX as RXFileVM;
            string localpath = string.Empty;

            foreach (string remotepath in fileReceived.RemotePath)
            {
                if (fileReceived.MDirRemotePath)
                {
                    localpath = (fileReceived.LocalFilePath + remotepath).Replace('/', '\\').TrimEnd(new char[] { '\\' });
                }
                else
                {
                    localpath = (fileReceived.LocalFilePath).Replace('/', '\\').TrimEnd(new char[] { '\\' });
                }

                // An existing folder is passed to ReCreateDirectory only in the per-remote-path
                // mode and only when the remote path is not empty.
                if (Directory.Exists(localpath))
                {
                    if (fileReceived.MDirRemotePath)
                        if (!string.IsNullOrEmpty(remotepath))
                            localpath.ReCreateDirectory();
                }
                // A target with an extension is treated as a file, and the download goes into its
                // parent folder. Without an extension, the target is the folder itself.
                string localpathTemporal = String.Empty;
                //Comprobación de si es archivo o directorio
                if (Path.GetExtension(localpath) != string.Empty)
                    localpathTemporal = Path.GetDirectoryName(localpath);
                else
                    localpathTemporal = localpath;
                if (!Directory.Exists(localpathTemporal))
                {
                    Directory.CreateDirectory(localpathTemporal);
                }
                // A dot in the remote path selects the single-file download. Otherwise GetFiles
                // copies a directory or mask, and only that branch has its result passed to
                // CheckResult.
                if (remotepath.Contains("."))
                {
                    session.GetFileToDirectory(remotepath, localpathTemporal, false, transferOptions);
                }
                else
                {
                    WinSCP.TransferOperationResult transferResult  = session.GetFiles(@remotepath, @localpathTemporal, false, transferOptions);
                    CheckResult(transferResult);
                }
            }
        }

        /// <summary>
        /// A file received to a file name (not a folder) lands under its remote name beside it: it
        /// takes the name asked for.
        /// </summary>
        protected static void TakeFileName(RXFileVM file)
        {
            // Does nothing for multi-folder receives, for targets without an extension, and for
            // files with more than one remote path. Example: LocalFilePath C:\rx\cfg.xml and
            // RemotePath ["/etc/dev.xml"] copy C:\rx\dev.xml over cfg.xml and then delete dev.xml.
            var target = file.LocalFilePath;
            if (file.MDirRemotePath || string.IsNullOrEmpty(Path.GetExtension(target)) || file.RemotePath.Length != 1)
            {
                return;
            }
            var received = Path.Combine(Path.GetDirectoryName(target), Path.GetFileName(file.RemotePath[0]));
            // The case-insensitive comparison skips the copy when the remote name already matches
            // the target, which would otherwise delete the only copy.
            if (File.Exists(received) && !string.Equals(received, target, StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(received, target, true);
                File.Delete(received);
            }
        }

        protected void PutFiles(WinSCP.Session session)
        {
            foreach (var file in SelectedFileListTX)
            {
                PutFile(session, file);
            }
        }
        
        /// <summary>
        /// Uploads the file once per entry in RemotePath. When SourcePath is present, it is indexed
        /// in step with RemotePath and must have at least as many entries.
        /// </summary>
        protected void PutFile(WinSCP.Session session, object fileTX)
        {
            TXFileVM file = fileTX as TXFileVM;
            bool noSourcePathAvailable = file.SourcePath == null || file.SourcePath.Length < 1;
            for (int i = 0; i < file.RemotePath.Count(); i++)
            {
                //Si no existe ruta de orígen, no añadir nada al path. En caso de estar disponible, seleccionar la ruta de orígen
                string sourcePath = noSourcePathAvailable ? string.Empty : file.SourcePath[i];

                // Example: remote "\conf\" becomes "/conf". An empty or all-slash path becomes
                // ".", the session's current remote folder.
                string remotePath = file.RemotePath[i].Replace('\\', '/').TrimEnd(new char[] { '/' });

                if (string.IsNullOrEmpty(remotePath))
                    remotePath = ".";

                // With CleanFolders set, whatever matches the remote path is removed before the
                // upload.
                if (file.CleanFolders)
                {
                    session.RemoveFiles(remotePath);
                }

                System.IO.Stream stream = file.LocalFileStream;

                // An in-memory stream is sent only over SFTP. It is rewound first when possible,
                // because the same stream is uploaded again for each remote path.
                if(stream != null && protocol == WinSCP.Protocol.Sftp)
                {
                    if (stream.CanSeek)
                        stream.Position = 0;
                    session.PutFile(stream, remotePath, transferOptions);
                }

                else
                {

                    // Otherwise the source path is appended to LocalFilePath. Example:
                    // LocalFilePath "C:\out\CFG\" and SourcePath "*.cfg" upload every .cfg file in
                    // that folder.
                    WinSCP.TransferOperationResult putResult = session.PutFiles(
                        @file.LocalFilePath + @sourcePath, @remotePath, false, transferOptions);
                    CheckResult(putResult);

                }
            }
        }

        // Comprobar el resultado de la  operacion
        private void CheckResult(WinSCP.TransferOperationResult result)
        {
            try
            {
                result.Check(); // lanza winSCP.SessionRemoteException
            }
            catch (Exception exception)
            {
                ParseMessage(exception.Message);
            }
        }

        /// <summary>
        /// The worker is created per call and only DoWork is handled, so there is no completion
        /// callback; TransferFiles reports the end itself in its finally block.
        /// </summary>
        private void TransferFilesAsync(TransferDelegate transferDelegate)
        {
            System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
            // asincrono backgroundWorker
            backgroundWorker.DoWork += (o, ea) => { TransferFiles(transferDelegate); };
            // Lanza DoWork
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Never throws. On failure it records the error and returns a session that is not open,
        /// and callers test session.Opened before using it.
        /// </summary>
        protected WinSCP.Session OpenSession()
        {
            WinSCP.Session session = new WinSCP.Session();
         
            try
            {
                WinSCP.SessionOptions sessionOptions = GetSessionOptions();
                // For SFTP, a first session scans the server's SHA-256 host key fingerprint within
                // the AuthTout limit. That fingerprint is then set on the options for the real
                // connection.
                if (protocol == WinSCP.Protocol.Sftp)
                {
                    ServerStatus = UITextLookupConverter.Traduccion("RetrievingSshHostKeyFingerprint");
                    session.Timeout = TimeSpan.FromSeconds(Convert.ToUInt16(AuthTout._value));
                    string fingerprint = session.ScanFingerprint(sessionOptions, "SHA-256");
                    sessionOptions.SshHostKeyFingerprint = fingerprint;
                }


                // The connection uses a new Session object, so the event handlers and timeouts
                // below are applied to the session that is actually opened.
                session = new WinSCP.Session();

                ServerStatus = UITextLookupConverter.Traduccion("Connecting");

                session.FileTransferProgress += SessionFileTransferProgress;
                session.FileTransferred += SessionFileTransferred;

                session.ReconnectTimeInMilliseconds = 10000;
                session.Timeout = TimeSpan.FromSeconds(Convert.ToUInt16(AuthTout._value));

                session.Open(sessionOptions);

                ServerStatus = UITextLookupConverter.Traduccion("Connected");
                // A successful open resets ErrorCode, so a code left from an earlier run does not
                // carry over.
                ErrorCode = 0;
                return session;
            }
            catch (Exception ex)
            {
                ParseMessageConnection(ex.Message);
                return session;
            }
            

        }

        /// <summary>
        /// Every connection failure is code 2, except an authentication failure, which is code 3.
        /// </summary>
        private void ParseMessageConnection(string msg)
        {
            ErrorCode = 2;
            if (msg.Contains(WINSCP_AUTHENTICATIONFAILED))
            {
                ErrorCode = 3;
            }

            AddToLogs(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.Error, msg);
        }
        private void ParseMessage(string msg)
        {
            // SuffixID is stripped so the logged message and the matching below use the plain file
            // names.
            string msgFlt = msg.Replace(SuffixID, "");
            AddToLogs(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.Error, msgFlt);
            // Starts from the general code 1017. The checks then run in order and the last match
            // wins. Example: a message containing both "connection abort" and "Network error ...
            // timeout" ends as 2, not 34.
            ErrorCode = 1017;
            if (msgFlt.Contains(WINSCP_FILENOTAVAILABLE)) //No file found
            {
                ErrorCode = 18; //Target file is not available (eg. file not found, no access)
            }
            if (msgFlt.Contains(WINSCP_NOPERMISSION) && msgFlt.Contains(WINSCP_PERMISSIONDENIED))
            {
                ErrorCode = 28; // Destination access denied
            }
            if (msgFlt.Contains(WINSCP_CONNECTIONABORT))
            {
                ErrorCode = 34; // Communication channel has been closed
            }
            if (msgFlt.Contains(WINSCP_NETWORKERROR) && msgFlt.Contains(WINSCP_TIMEOUTERROR))
            {
                ErrorCode = 2; // Connection failed. Check IED IP
            }
        }

        /// <summary>
        /// Single-file variant of TransferFiles. It returns ErrorCode to the caller, does not
        /// publish FinCLIModeEvent and does not reset the progress state; errors from Close are
        /// ignored.
        /// </summary>
        protected int TransferFiles(FileTransferDelegate transferDelegate, object fileVM)
        {
            IsBusy = true;

            WinSCP.Session session = null;
            try
            {

                session = OpenSession();
                if (session.Opened)
                {
                    transferDelegate(session, fileVM);
                }
            }
            catch (Exception ex)
            {
                ParseMessage(ex.Message);
            }
            finally
            {
                try
                {
                    if (session != null && session.Opened)
                        session.Close();
                }
                catch { }
            }
            
            return ErrorCode;

        }

        /// <summary>
        /// Used by the background worker for whole-list transfers. The finally block always
        /// publishes ErrorCode and resets the UI state, even when the session never opened.
        /// </summary>
        protected void TransferFiles(TransferDelegate transferDelegate)
        {
            IsBusy = true;

            WinSCP.Session session = null;
            try
            {

                session = OpenSession();
                if (session.Opened)
                {
                    transferDelegate(session);
                    // Logged whenever the delegate returns without throwing. Errors that
                    // CheckResult has absorbed do not stop this message, and ErrorCode still
                    // carries them.
                    AddToLog(UITextLookupConverter.Traduccion("TransferCompleted"));
                }
               
            }
            catch (Exception ex)
            {
                ParseMessage(ex.Message);
            }
            finally
            {
                if (session != null && session.Opened)
                    session.Close();
                // The aggregator is resolved from the Unity container here rather than taken from
                // the module, and subscribers receive the final ErrorCode.
                UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<FinCLIModeEvent>().Publish(ErrorCode);
                this.SessionFileEnded();
            }
        }

        private void SessionFileTransferred(object sender, WinSCP.TransferEventArgs e)
        {
            if (e.Error == null)
            {
                // Successful files are logged without the suffix. A Local side is logged as
                // "Transferred", and any other side as "Received".
                string fileNameFormatted = Path.GetFileName(@e.FileName).Replace(SuffixID, "");
                if (e.Side == WinSCP.ProgressSide.Local)
                {
                    AddToLogs(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.Success, @fileNameFormatted + " " + UITextLookupConverter.Traduccion("Transferred"));
                }
                else
                {
                    AddToLogs(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.Success, @fileNameFormatted + " " + UITextLookupConverter.Traduccion("Received"));
                }
            }
            else // exception has occurred
            {
                ((WinSCP.Session)sender).Abort(); // when you do not abort, the session waits forever
                // After aborting, the WinSCP error is raised again as a plain Exception that
                // carries its message.
                throw new Exception(e.Error.Message);
            }
        }

        private void SessionFileTransferProgress(object sender, WinSCP.FileTransferProgressEventArgs e)
        {
            FileOnProcess = Path.GetFileName(e.FileName).Replace(SuffixID, "");
            // OverallProgress is a fraction of the whole operation, so 0.25 is shown as 25.
            ProgressPercentage = (e.OverallProgress) * 100;
        }

        /// <summary>
        /// Puts status, busy flag, percentage and current file back to idle after each whole-list
        /// transfer.
        /// </summary>
        protected void SessionFileEnded()
        {
            ServerStatus = UITextLookupConverter.Traduccion("Disconnected");
            IsBusy = false;
            ProgressPercentage = 0;
            FileOnProcess = string.Empty;
        }
        //delegate tranfer
        protected delegate void TransferDelegate(WinSCP.Session session);
        /// <summary>
        /// Per-file form, used by the TransferFiles overload that returns an error code; fileVM is
        /// passed through unchanged.
        /// </summary>
        protected delegate void FileTransferDelegate(WinSCP.Session session, object fileVM);
    }
}
