// Stand-in for WinSCPnet (WinSCP .NET assembly): results, event arguments and the error type of session operations.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WinSCP
{
    /// <summary>An error reported while the session worked: by the server, the connection or the local files.</summary>
    public class SessionRemoteException : Exception
    {
        public SessionRemoteException(string message) : base(message)
        {
        }

        public SessionRemoteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>Outcome of an operation on several files: its failures do not throw until Check is called.</summary>
    public class OperationResultBase
    {
        private readonly List<SessionRemoteException> failures = new List<SessionRemoteException>();

        /// <summary>Throws the first failure, if there was one.</summary>
        public void Check()
        {
            if (failures.Count > 0)
                throw failures[0];
        }

        internal void AddFailure(SessionRemoteException failure)
        {
            failures.Add(failure);
        }
    }

    public sealed class TransferOperationResult : OperationResultBase
    {
        private readonly List<TransferEventArgs> transfers = new List<TransferEventArgs>();

        /// <summary>Every file the operation transferred or tried to transfer (a failed one has its Error set).</summary>
        public ReadOnlyCollection<TransferEventArgs> Transfers
        {
            get { return transfers.AsReadOnly(); }
        }

        internal void AddTransfer(TransferEventArgs transfer)
        {
            transfers.Add(transfer);
        }
    }

    public sealed class RemovalOperationResult : OperationResultBase
    {
    }

    /// <summary>One transferred file.</summary>
    public sealed class TransferEventArgs : EventArgs
    {
        /// <summary>Full path of the source file (remote for a download, local for an upload).</summary>
        public string FileName { get; internal set; }

        public ProgressSide Side { get; internal set; }

        /// <summary>Null when the file was transferred.</summary>
        public SessionRemoteException Error { get; internal set; }
    }

    public sealed class FileTransferProgressEventArgs : EventArgs
    {
        public string FileName { get; internal set; }

        /// <summary>Part of the whole operation done, 0 to 1.</summary>
        public double OverallProgress { get; internal set; }
    }
}
