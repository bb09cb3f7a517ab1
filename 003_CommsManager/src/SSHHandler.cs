/*
 * Gives CommandsHandler its SSH command channel, with the same server, port and credentials as the
 * file sessions. OpenCommands creates and connects the shared client, RunCommand runs each command
 * on it, and CloseCommands disconnects and clears it, so commands work only between the two.
 */
using System;
using System.Net.Sockets;
using Cymemex.Common.ICFDataManager.Models;
using Renci.SshNet;
using Renci.SshNet.Common;
using static Cymemex.Common.CentralError.CentralConsoleAndErrorManager;

namespace CommsManager
{
    /// <summary>
    /// Group SFTPCOMMANDS: files over SFTP and the device's commands over SSH, on the same server, port
    /// and credentials. The files it builds go up from memory (IsSFTPCommands).
    /// </summary>
    internal class SSHHandler : CommandsHandler
    {
        private SshClient client;

        public SSHHandler(Group sshGroup, WinSCP.Protocol protocolToUse) : base(sshGroup, protocolToUse)
        {
        }

        protected override int OpenCommands()
        {
            try
            {
                client = new SshClient(ServerIP._value, Convert.ToInt32(Port._value), User._value, Password._value);
                // AuthTout is in seconds; an unreadable or out-of-range value throws here and
                // gives 2.
                client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(Convert.ToUInt16(AuthTout._value));
                client.Connect();
                return 0;
            }
            catch (SshAuthenticationException ex)
            {
                AddToLogs(ErrorType.Error, ex.Message);
                return 3;
            }
            catch (Exception ex) when (ex is SshException || ex is SocketException || ex is FormatException || ex is OverflowException)
            {
                AddToLogs(ErrorType.Error, ex.Message);
                return 2;
            }
        }

        protected override bool RunCommand(string command, out string output)
        {
            using (var sshCommand = client.CreateCommand(command))
            {
                sshCommand.CommandTimeout = CommandsTimeout;
                // Standard output followed by standard error; only exit status 0 counts as
                // success.
                output = sshCommand.Execute() + sshCommand.Error;
                return sshCommand.ExitStatus == 0;
            }
        }

        protected override void CloseCommands()
        {
            if (client == null)
            {
                return;
            }
            // A failed connect still leaves a client to dispose.
            if (client.IsConnected)
            {
                client.Disconnect();
            }
            client.Dispose();
            client = null;
        }
    }
}
