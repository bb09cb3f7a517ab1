/*
 * Handles the FTP protocol for a group of connection attributes. The constructor resolves server,
 * port, user and password from the group. Each send or receive first calls Connect, which creates
 * a fresh FTPManager from those values and subscribes to its transfer events. The three event
 * handlers copy the manager's current file, progress, transferred data and status into the
 * handler's inherited properties, and add a log line when a file completes.
 */
using System;
using CommsManager.ViewModels;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Comms;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Log = Cymemex.Common.CentralError.CentralConsoleAndErrorManager;

namespace CommsManager
{
    class FTPHandler : ProtocolHandler
    {

        FTPManager ftpManager;


        /// <summary>
        /// Template attributes; the constructor passes each to SelectAttrib and keeps the returned
        /// Attrib, whose _value Connect later reads.
        /// </summary>
        static readonly Attrib ServerIPAttrib = new Attrib()
        {
            _id = "serverIPFTP",
            _desc = "Server IP",
            _valKind = "Set",
            _defaultValue = "192.168.21.201",
            _stereotype = "tIPv4"
        };

        static readonly Attrib PortAttrib = new Attrib()
        {
            _id = "portFTP",
            _desc = "Port",
            _valKind = "Set",
            _defaultValue = "",
            _stereotype = "INT16"
        };
        static readonly Attrib UserAttrib = new Attrib()
        {
            _id = "userFTP",
            _desc = "User",
            _valKind = "Set",
            _defaultValue = ""
        };

        static readonly Attrib PasswordAttrib = new Attrib()
        {
            _id = "pswFTP",
            _desc = "Pass",
            _valKind = "Set",
            _defaultValue = ""
        };


        public FTPHandler(Group ftpGroup) : base(ftpGroup)
        {
            // The port is resolved here, but Connect does not pass it to FTPManager.
            ServerIP = SelectAttrib(ServerIPAttrib);
            Port = SelectAttrib(PortAttrib);
            User = SelectAttrib(UserAttrib);
            Password = SelectAttrib(PasswordAttrib);
        }


        Attrib ServerIP { get; set; }
        Attrib Port { get; set; }
        Attrib User { get; set; }
        Attrib Password { get; set; }

        /// <summary>
        /// Builds a new manager on every send or receive call, so every call works with a new
        /// connection object and its own event subscriptions.
        /// </summary>
        private void Connect()
        {
            this.ftpManager = new FTPManager(ServerIP._value, User._value, Password._value);
            this.ftpManager.FileTransferStarted += FtpManagerFileTransferStarted;
            this.ftpManager.ProgressChanged += FtpManagerProgressChanged;
            this.ftpManager.FileTransferCompleted += FtpManagerFileTransferCompleted;
        }

        public override void SendData()
        {

            Connect();


            foreach (var file in SelectedFileListTX)
            {
            }
        }

        public override void ReceiveData()
        {
            Connect();
            foreach (var file in SelectedFileListRX)
            {
                var Folder = file.FileExtentension == "*" ? string.Empty : file.FileExtentension;
            }
        }
        public override void ReceiveParameter()
        {
        }

        private void FtpManagerFileTransferStarted(object sender, EventArgs e)
        {
            // Mirrors the manager's current file name so the UI shows which file is moving.
            this.FileOnProcess = ftpManager.FileOnProcess;
        }

        private void FtpManagerProgressChanged(object sender, EventArgs e)
        {
            // Progress, byte count and server status are all read back from the manager rather
            // than from the event arguments.
            this.ProgressPercentage = ftpManager.ProgressPercentage;
            this.DataTransfered = ftpManager.DataTransfered;
            this.ServerStatus = ftpManager.Status;
        }

        private void FtpManagerFileTransferCompleted(object sender, EventArgs e)
        {
            AddToLog($"{ftpManager.FileOnProcess} Transfered");
        }




    }
}
