/*
 * Wraps one IED for display and builds the list of protocol handlers it supports. Assigning Ied
 * looks up the IED's communications group, creates a handler for each recognised child group and
 * selects the first one. The view binds to ProtocolList and SelectedProtocol, which both raise
 * change notification.
 */
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ICFDataManager.Models;
using System.Collections.ObjectModel;
using IEDFeatures;
using WinSCP;
using System.Linq;
using Cymemex.Common.ICFDataManager.Operators;

namespace CommsManager.ViewModels
{
    internal class IEDViewModel : ViewModelBase
    {
        const string FTPGroupId = "FTP";
        const string SFTPGroupId = "SFTP";
        const string ProcomeGroupId = "PROCOME";
        const string SProcomeGroupId = "SPROCOME";
        const string SSHSFTPGroupId = "SFTPCOMMANDS";
        const string TELNETFTPGroupId = "FTPCOMMANDS";
        const string RefToCommsGroup = "%$.Header.Info.IEDInfo.CommsData%";
        IED ied;

        public IEDViewModel(IED ied)
        {
            // Ied is assigned through its property so the protocol list is built during
            // construction; Desc falls back to "-" when the IED has no description.
            Ied = ied;
            Desc = ied.Desc ?? "-";
        }

        public IED Ied
        {
            get { return ied; }
            set 
            {
                ied = value;
                // Only a Group result is used; if the reference does not resolve to one,
                // ProtocolList and SelectedProtocol keep whatever they held before.
                var commsGroup = DataOperators.GetReferencedElement(RefToCommsGroup, Ied, false, true) as Group;
                if (commsGroup != null)
                {
                    // A new collection replaces the old one on each assignment rather than being
                    // cleared.
                    ProtocolList = new ObservableCollection<ProtocolHandler>();
                    foreach (Group t in commsGroup.Groups)
                    {
                        // Child groups whose Id matches no case are skipped. The plain FTP group
                        // is handled by SFTPHandler with the FTP protocol. Each command group
                        // pairs a shell handler with a transfer protocol: SSH with SFTP, Telnet
                        // with FTP.
                        switch (t.Id)
                        {
                            case FTPGroupId:
                                ProtocolList.Add(new SFTPHandler(t, Protocol.Ftp));
                                break;
                            case ProcomeGroupId:
                                ProtocolList.Add(new PROCOMEHandler(t, false));
                                break;
                            case SFTPGroupId:
                                ProtocolList.Add(new SFTPHandler(t, Protocol.Sftp));
                                break;
                            case SProcomeGroupId:
                                ProtocolList.Add(new PROCOMEHandler(t, true));
                                break;
                            case SSHSFTPGroupId:
                                ProtocolList.Add(new SSHHandler(t, Protocol.Sftp));
                                break;
                            case TELNETFTPGroupId:
                                ProtocolList.Add(new TelnetHandler(t, Protocol.Ftp));
                                break;
                        }
                    }
                    // Null when no child group matched.
                    SelectedProtocol = ProtocolList.FirstOrDefault();
                }
            }
        }

        public string Desc { get; private set; }

        #region ProtocolList
        ObservableCollection<ProtocolHandler> protocolList;
        public ObservableCollection<ProtocolHandler> ProtocolList
        {
            get { return protocolList; }
            set 
            { 
                protocolList = value;
                OnPropertyChanged("ProtocolList");
            }
        }
        #endregion
        #region SelectedProtocol
        ProtocolHandler _selectedProtocol;

        public ProtocolHandler SelectedProtocol
        {
            get
            {
                return _selectedProtocol;
            }
            set
            {
                _selectedProtocol = value;
                OnPropertyChanged("SelectedProtocol");
            }
        }
        #endregion
    }
}
