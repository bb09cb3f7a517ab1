using System;

namespace Cymemex.Common.Infrastructure.Comms
{
    /// <summary>
    /// An FTP session with a device: the server and the credentials it connects with, and the state
    /// of the file transfer in progress, announced through its events.
    /// </summary>
    public class FTPManager
    {
        private readonly string server;
        private readonly string user;
        private readonly string password;

        public FTPManager(string server, string user, string password)
        {
            this.server = server;
            this.user = user;
            this.password = password;
        }

        public event EventHandler FileTransferStarted;

        public event EventHandler ProgressChanged;

        public event EventHandler FileTransferCompleted;

        /// <summary>Name of the file being transferred.</summary>
        public string FileOnProcess { get; private set; }

        /// <summary>Part of the current file transferred, 0 to 100.</summary>
        public double ProgressPercentage { get; private set; }

        /// <summary>Amount transferred of the current file, as shown to the user.</summary>
        public string DataTransfered { get; private set; }

        /// <summary>Last status reported by the server.</summary>
        public string Status { get; private set; }
    }
}
