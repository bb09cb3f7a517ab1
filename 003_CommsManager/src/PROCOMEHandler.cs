/*
 * Adapts a PROCOME protocol manager to the generic ProtocolHandler. Static attribute definitions
 * describe the settings for direct serial, modem, LAN, TLS LAN and ZIVSCU LAN connections, and the
 * constructor registers them per mode and configures one PROCOMEManager instance. SendData and
 * ReceiveData first call InitializePROCOME, which copies the selected mode's attribute values into
 * that manager, and then run the transfer on a BackgroundWorker while IsBusy is set. Events from
 * the manager feed progress, status and log text back into the handler. SetAutoParams tries serial
 * parameter combinations until the manager's port test succeeds and stores the winning selection.
 */
using Procome;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.ResourceLibrary.Translation;
using CommsManager.ViewModels;
using System.Windows.Input;

namespace CommsManager
{
    internal class PROCOMEHandler : ProtocolHandler
    {
        /// <summary>
        /// Display values for the serial enumerations. GetEnumList puts "Auto" first and numbers
        /// these from zero, so "115200" gets Ord "0" and "600" gets Ord "8".
        /// </summary>
        private static readonly string[] baudRatesList = new string[] { "115200", "57600", "38400", "19200", "9600", "4800", "2400", "1200", "600" };
        private static readonly string[] parityList = new string[] { "trl:None", "trl:Even", "trl:Odd"};
        private static readonly string[] stopBitsList = new string[] { "1", "2" };
        private static readonly string[] bitsDataList = new string[] { "8", "7" }; 

        /// <summary>
        /// The port list is read once when the type is initialised and shared by every handler
        /// instance; SetAutoParams replaces its EnumVals to pick up ports that have appeared since.
        /// </summary>
        private static readonly EnumType enumCommPorts = new EnumType { idEnum = "tCommsPorts", EnumVals = PROCOMEHandler.GetEnumList(PROCOMEManager.GetValidPorts()) };
        private static readonly EnumType enumBaud = new EnumType { idEnum = "tBaudPROCOME", EnumVals = PROCOMEHandler.GetEnumList(baudRatesList) };
        private static readonly EnumType enumParity = new EnumType { idEnum = "tParityPROCOME", EnumVals = PROCOMEHandler.GetEnumList(parityList) };
        private static readonly EnumType enumStopBits = new EnumType { idEnum = "tStopBitsPROCOME", EnumVals = PROCOMEHandler.GetEnumList(stopBitsList) };
        private static readonly EnumType enumDataBits = new EnumType { idEnum = "tDataBitsPROCOME", EnumVals = PROCOMEHandler.GetEnumList(bitsDataList) };

        /// <summary>
        /// Read-only model identifier. When its value is null or empty, the constructor falls back
        /// to the IED's ModelType as the manager's identifier.
        /// </summary>
        private static readonly Attrib idModelP30Attrib = new Attrib
        {
            _id = "idModelPROCOME",
            _desc = "trl:idModelPROCOME",
            _valKind = "RO",
            _defaultValue = "",
            _stereotype = "visString32"
        };
        /// <summary>
        /// The constructor converts this value with Convert.ToByte, so it must parse as 0 to 255
        /// there. InitializePROCOME later reads it with Convert.ToUInt16.
        /// </summary>
        private static readonly Attrib dirAttrib = new Attrib
        {
            _id = "dirPROCOME",
            _desc = "trl:IED PROCOME address",
            _valKind = "Set",
            _defaultValue = "0",
            _stereotype = "INT8U",
            _value = "0"
        };
        private static readonly Attrib PasswordAttrib = new Attrib
        {
            _id = "pswPROCOME",
            _desc = "trl:Password",
            _valKind = "Set",
            _defaultValue = "",
            _stereotype = "MaskedVisString32",
            _value = ""
        };
        private static readonly Attrib UserAttrib = new Attrib
        {
            _id = "usrPROCOME",
            _desc = "trl:User",
            _valKind = "Set",
            _defaultValue = "",
            _stereotype = "VisString32",
            _showEdit = "true",
            _value = ""
        };
        /// <summary>
        /// The default "Auto" equals the Ord of the first entry GetEnumList adds. SetAutoParams
        /// compares _value with "Auto" to decide whether to scan every port or only the selected
        /// one.
        /// </summary>
        private static readonly Attrib commsPortAttrib = new Attrib
        {
            _id = "commsPortPROCOME",
            _desc = "Port",
            _valKind = "Set",
            _defaultValue = "Auto",
            _stereotype = "EnumType::" + enumCommPorts.idEnum,
            EnumType = enumCommPorts,
        };
        private static readonly Attrib baudAttrib = new Attrib
        {
            _id = "baudPROCOME",
            _desc = "Baud",
            _valKind = "Set",
            _defaultValue = "Auto",
            _stereotype = "EnumType::" + enumBaud.idEnum,
            EnumType = enumBaud
        };
        /// <summary>
        /// The default "0" matches the Ord of the first listed parity, not the leading "Auto"
        /// entry.
        /// </summary>
        private static readonly Attrib parityAttrib = new Attrib
        {
            _id = "parityPROCOME",
            _desc = "Parity",
            _valKind = "Set",
            _defaultValue = "0",
            _stereotype = "EnumType::" + enumParity.idEnum,
            EnumType = enumParity,
        };
        private static readonly Attrib bitsStopAttrib = new Attrib
        {
            _id = "bitsStopPROCOME",
            _desc = "BitsStop",
            _valKind = "Set",
            _defaultValue = "0",
            _stereotype = "EnumType::" + enumStopBits.idEnum,
            EnumType = enumStopBits,
        };
        private static readonly Attrib bitsDataAttrib = new Attrib
        {
            _id = "bitsDataPROCOME",
            _desc = "bitsData",
            _valKind = "Set",
            _defaultValue = "0",
            _stereotype = "EnumType::" + enumDataBits.idEnum,
            EnumType = enumDataBits,
        };
        /// <summary>
        /// Read through the group's selected copy in the constructor. The manager's retries are
        /// clamped to at least 1.
        /// </summary>
        private static readonly Attrib nRetriesAttrib = new Attrib
        {
            _id = "nRetriesPROCOME",
            _desc = "trl:Number Retries",
            _valKind = "Set",
            _defaultValue = "3",
            _stereotype = "INT16U",
            _value = "3"
        };
        /// <summary>
        /// Delay between retries for both serial modes, copied into TimeBtwRetries by
        /// InitializePROCOME.
        /// </summary>
        private static readonly Attrib timeRetriesAttrib = new Attrib
        {
            _id = "timeRetriesPROCOME",
            _desc = "trl:TimeRetries(ms)",
            _valKind = "Set",
            _defaultValue = "100",
            _stereotype = "INT16U",
            _value = "10"
        };
        private static readonly Attrib readToutAttrib = new Attrib
        {
            _id = "treadToutPROCOME",
            _desc = "trl:ReadTout(ms)",
            _valKind = "Set",
            _defaultValue = "1000",
            _stereotype = "INT16U",
            _value = "1000"
        };
        private static readonly Attrib timeMsgAttrib = new Attrib
        {
            _id = "timeMsgPROCOME",
            _desc = "trl:timeMsg(ms)",
            _valKind = "Set",
            _defaultValue = "50",
            _stereotype = "INT16U",
            _value = "50",
        };
        /// <summary>
        /// Passed to the manager as a string in the modem mode only.
        /// </summary>
        private static readonly Attrib phoneAttrib = new Attrib
        {
            _id = "phonePROCOME",
            _desc = "trl:Telephone",
            _valKind = "Set",
            _defaultValue = "012345678",
            _stereotype = "INT32U",
            _value = "012354678"
        };
        /// <summary>
        /// Has no stereotype or preset value. In modem mode InitializePROCOME calls ToString on its
        /// Value, and any exception there is logged and turns into a false result.
        /// </summary>
        private static readonly Attrib modemCmdsAttrib = new Attrib
        {
            _id = "modemCmdsPROCOME",
            _desc = "trl:Modem Commands",
            _valKind = "Set",
            _defaultValue = ""
        };
        private static readonly Attrib readToutModemAttrib = new Attrib
        {
            _id = "readToutModemPROCOME",
            _desc = "trl:ReadTout(ms)",
            _valKind = "Set",
            _defaultValue = "2000", 
            _stereotype = "INT16U",
            _value = "2000",
        };
        private static readonly Attrib timeMsgModemAttrib = new Attrib
        {
            _id = "timeMsgModemPROCOME",
            _desc = "trl:timeMsg(ms)",
            _valKind = "Set",
            _defaultValue = "1500",
            _stereotype = "INT16U",
            _value = "1500"
        };
        /// <summary>
        /// Shared by the LAN and TLS LAN modes, which register the same three attributes. TLS is
        /// chosen by the constructor's IsSecured flag, not by a separate address.
        /// </summary>
        private static readonly Attrib ServerIPAttrib = new Attrib
        {
            _id = "dirIPPROCOME",
            _desc = "trl:ServerIP",
            _valKind = "Set",
            _defaultValue = "0.0.0.0",
            _stereotype =  "tIPv4",
            _value = "0.0.0.0"
        };
        private static readonly Attrib LanPortAttrib = new Attrib
        {
            _id = "portPROCOME",
            _desc = "trl:Port",
            _valKind = "Set",
            _defaultValue = "32001",
            _stereotype = "INT16U",
            _value = "32001"
        };
        private static readonly Attrib ToutMsgLANAttrib = new Attrib
        {
            _id = "toutMsgLAN",
            _desc = "trl:timeMsg(ms)",
            _valKind = "Set",
            _defaultValue = "50",
            _stereotype = "INT16",
            _value = "50",
        };
        private static readonly Attrib readToutLANAttrib = new Attrib
        {
            _id = "readToutLAN",
            _desc = "trl:ReadTout(ms)",
            _valKind = "Set",
            _defaultValue = "2500",
            _stereotype = "INT16",
            _value = "2500"
        };
        /// <summary>
        /// These UCS-prefixed definitions are read only in the ZIVSCU-LAN-PROCOME branch of
        /// InitializePROCOME.
        /// </summary>
        private static readonly Attrib UCSServerIPAttrib = new Attrib
        {
            _id = "dirUCSIPPROCOME",
            _desc = "trl:ServerIP",
            _valKind = "Set",
            _defaultValue = "0.0.0.0",
            _stereotype = "tIPv4",
            _value = "0.0.0.0"
        };
        /// <summary>
        /// Not in the ZIVSCU mode's registered list, but InitializePROCOME still reads it for that
        /// mode's TimeoutFramesMs.
        /// </summary>
        private static readonly Attrib ToutMsgUCSLANAttrib = new Attrib
        {
            _id = "toutMsgUSCLANP30",
            _desc = "trl:timeMsg(ms)",
            _valKind = "Set",
            _defaultValue = "20",
            _stereotype = "INT16",
            _value = "20",
        };
        private static readonly Attrib readToutUCSLANAttrib = new Attrib
        {
            _id = "readToutUCSLANP30",
            _desc = "trl:ReadTout(ms)",
            _valKind = "Set",
            _defaultValue = "500",
            _stereotype = "INT16",
            _value = "500"
        };
        private static readonly Attrib UCSLanPortAttrib = new Attrib
        {
            _id = "UCSportPROCOME",
            _desc = "trl:Port",
            _valKind = "Set",
            _defaultValue = "32001",
            _stereotype = "INT16U",
            _value = "32001"
        };

        /// <summary>
        /// Created once in the constructor. Every transfer, auto scan and event subscription goes
        /// through this single instance, so settings from one call stay until the next
        /// initialisation overwrites them.
        /// </summary>
        private PROCOMEManager procomeManager;
        /// <summary>
        /// Last CommsLog text written to the log. Progress and completion events compare against it
        /// so the same manager log text is not appended again on every event.
        /// </summary>
        private string _lastCommsLog;

        private Attrib idModelP30 { get; set; }
        private Attrib Address { get; set; }
        private Attrib Password { get; set; }
        private Attrib User { get; set; }
        private Attrib nRetries { get; set; }

        /// <summary>
        /// IsSecured is copied to the manager's isTLS. Attribute selection and mode registration
        /// happen before the manager is built, because the manager is created from the selected
        /// address, password and retry values.
        /// </summary>
        public PROCOMEHandler(Group procomeGroup, bool IsSecured = false) : base(procomeGroup)
        {
            // These four and idModelP30 are read from the instances SelectAttrib returns. The
            // mode-specific settings used later are read from the static definitions directly.
            Address = SelectAttrib(dirAttrib);
            User = SelectAttrib(UserAttrib);
            Password = SelectAttrib(PasswordAttrib);
            nRetries = SelectAttrib(nRetriesAttrib);
            
            idModelP30 = SelectAttrib(idModelP30Attrib);

            // User and password start each handler at their defaults, which are both empty
            // strings.
            User.Value = User.DefaultValue;
            Password.Value = Password.DefaultValue;

            // Every transmit entry with Service "20" is forced to compressed before any transfer.
            foreach (TXFileVM file in CompleteFileListTX)
            {
                if (file.Service == "20")
                {
                    file.IsCompressed = true; // Siempre compressed
                }
            }

            // Each mode id is paired with the attributes it shows. InitializePROCOME switches on
            // the same id strings, so a renamed id here also needs its case there.
            AddModeAttribs("DIRECT-RS232-PROCOME", new List<Attrib>() { commsPortAttrib, baudAttrib, parityAttrib, bitsStopAttrib, bitsDataAttrib, timeRetriesAttrib, readToutAttrib, timeMsgAttrib });
            AddModeAttribs("PSTN-RS232-PROCOME", new List<Attrib>() { commsPortAttrib, baudAttrib, parityAttrib, bitsStopAttrib, bitsDataAttrib, timeRetriesAttrib, phoneAttrib, modemCmdsAttrib, readToutModemAttrib, timeMsgModemAttrib });
            AddModeAttribs("LAN-PROCOME", new List<Attrib>() { ServerIPAttrib, LanPortAttrib, readToutLANAttrib });
            AddModeAttribs("TLS-LAN-PROCOME", new List<Attrib>() { ServerIPAttrib, LanPortAttrib, readToutLANAttrib });
            AddModeAttribs("ZIVSCU-LAN-PROCOME", new List<Attrib>() { UCSServerIPAttrib, UCSLanPortAttrib, readToutUCSLANAttrib});
            // Selects the first registered mode, or null if ProtocolModes is empty.
            SelectedProtocolMode = ProtocolModes.FirstOrDefault();

            // The compatible checksums come as one comma-separated string, so "A,B" becomes the
            // list ["A", "B"].
            List<string> checksums = IED_ModelData_utility.GetIEDsCompatibleChecksums(ied).Split(',').ToList();
            // The manager starts with an empty user name; InitializePROCOME sets the real user
            // before each transfer.
            procomeManager = new PROCOMEManager(Convert.ToByte(Address.Value), "", Password.Value.ToString(), checksums);
            procomeManager.retries = Convert.ToUInt16(nRetries.Value);
            // A configured retry count of 0 is raised to 1, so at least one attempt is made.
            if (procomeManager.retries < 1) { procomeManager.retries = 1; }
            // Starting timings only. InitializePROCOME overwrites them per mode, except that the
            // LAN branches never set TimeBtwRetries, which keeps 3000 or whatever a serial mode
            // last set.
            procomeManager.Timeout = 1000;
            procomeManager.TimeoutFramesMs = 1000;
            procomeManager.TimeBtwRetries = 3000;
            procomeManager.isTLS = IsSecured;
            if (idModelP30.Value == null || string.IsNullOrEmpty(idModelP30.Value.ToString()))
            {
                procomeManager.currentIEdIdentifier = ied.ModelType;
            } else
            {
                procomeManager.currentIEdIdentifier = idModelP30.Value.ToString();
            }

            // Subscribed once for the handler's lifetime. These events drive the status, progress
            // and log updates below.
            procomeManager.FileTransferStarted += ManagerFileTransferStarted;
            procomeManager.ProgressChanged += ManagerProgressChanged;
            procomeManager.FileTransferCompleted += ManagerFileTransferCompleted;
        }

        // Sends configuration file to IED
        public override void SendData()
        {
            try
            {
                // On failure InitializePROCOME has already logged the reason, and IsBusy has not
                // been set yet.
                if (!InitializePROCOME())
                    return;

                List<ProcomeFileInfo> filesToTX = new List<ProcomeFileInfo>();
                // Entries with no local path are skipped. A path ending in a backslash is treated
                // as a folder: each file directly inside it is sent with the entry's service and
                // compression type, subfolders are not searched, and a missing folder adds
                // nothing.
                foreach (TXFileVM file in SelectedFileListTX.Where(f => !string.IsNullOrEmpty(f.LocalFilePath)))
                {
                    if (file.LocalFilePath.EndsWith("\\"))
                    {
                        if (System.IO.Directory.Exists(file.LocalFilePath))
                        {
                            foreach (string localFilePath in System.IO.Directory.GetFiles(file.LocalFilePath))
                            {
                                filesToTX.Add(new ProcomeFileInfo(localFilePath, file.Service, file.CompressionType));
                            }
                        }
                    }
                    else
                    {
                        filesToTX.Add(new ProcomeFileInfo(file.LocalFilePath, file.Service, file.CompressionType));
                    }
                }

                // IsBusy is set before the worker starts and cleared in RunWorkerCompleted, which
                // runs whether or not DoWork throws. The catch below only handles exceptions
                // raised before the worker is started.
                IsBusy = true;
                BackgroundWorker puwo = new BackgroundWorker();
                puwo.DoWork += new DoWorkEventHandler((o, ea) =>
                {
                    // Runs on the worker thread. Progress reaches the handler through the manager
                    // events subscribed in the constructor.
                    procomeManager.ConnectAndTransmit(filesToTX, ied.ModelType);
                });
                puwo.RunWorkerCompleted += (s, args) =>
                {
                    IsBusy = false;
                };
                puwo.RunWorkerAsync();
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }

        // Receives configuration file from IED
        public override void ReceiveData()
        {
            try
            {
                if (!InitializePROCOME())
                    return;

                List<ProcomeFileInfo> filesToRX = new List<ProcomeFileInfo>();
                // Unlike SendData, receive paths are not expanded as folders. Each non-empty path
                // is passed to the manager unchanged.
                foreach (RXFileVM file in SelectedFileListRX.Where(f => !string.IsNullOrEmpty(f.LocalFilePath)))
                {
                    filesToRX.Add(new ProcomeFileInfo(file.LocalFilePath, file.Service, file.CompressionType));
                }

                IsBusy = true;
                BackgroundWorker puwo = new BackgroundWorker();
                puwo.DoWork += new DoWorkEventHandler((o, ea) =>
                {
                    procomeManager.ConnectAndRequestConfig(filesToRX, ied.ModelType);
                });
                puwo.RunWorkerCompleted += (s, args) =>
                {
                    IsBusy = false;
                };
                puwo.RunWorkerAsync();
            }
            catch (System.Exception)
            {
                IsBusy = false;
            }
        }

        public override void ReceiveParameter()
        {
        }

        // Initializes all parameters of the communication process
        private bool InitializePROCOME()
        {
            try
            {
                // CommsType is set from the mode id before the switch, so the manager knows the
                // transport even when a branch sets only timings.
                procomeManager.CommsType = SelectedProtocolMode.Id;
                procomeManager.password = Password.Value.ToString();
                procomeManager.user = User.Value.ToString();
                procomeManager.address = Convert.ToUInt16(Address.Value);
                switch (SelectedProtocolMode.Id)
                {
                    // Serial ports use the enum selections' values (GetEnumValue), not their Ords.
                    case "DIRECT-RS232-PROCOME":

                        procomeManager.Timeout = Convert.ToUInt16(readToutAttrib.Value);
                        procomeManager.TimeBtwRetries = Convert.ToUInt16(timeRetriesAttrib.Value);
                        procomeManager.TimeoutFramesMs = Convert.ToUInt16(timeMsgAttrib.Value);
                        procomeManager.SetSerialParams(commsPortAttrib.GetEnumValue, baudAttrib.GetEnumValue, parityAttrib.GetEnumValue,
                                                       bitsStopAttrib.GetEnumValue, bitsDataAttrib.GetEnumValue);

                        break;

                    // Same serial settings as the direct mode, but with modem timings plus the
                    // phone number and modem commands.
                    case "PSTN-RS232-PROCOME":

                        procomeManager.Telephone = phoneAttrib.Value.ToString();
                        procomeManager.ModemCmds = modemCmdsAttrib.Value.ToString();

                        procomeManager.Timeout = Convert.ToUInt16(readToutModemAttrib.Value);
                        procomeManager.TimeBtwRetries = Convert.ToUInt16(timeRetriesAttrib.Value);
                        procomeManager.TimeoutFramesMs = Convert.ToUInt16(timeMsgModemAttrib.Value);
                        procomeManager.SetSerialParams(commsPortAttrib.GetEnumValue, baudAttrib.GetEnumValue, parityAttrib.GetEnumValue,
                                                       bitsStopAttrib.GetEnumValue, bitsDataAttrib.GetEnumValue);

                        break;

                    // Both LAN modes share this branch. TimeoutFramesMs comes from timeMsgAttrib,
                    // the direct serial attribute, which neither LAN mode registers.
                    case "LAN-PROCOME":
                    case "TLS-LAN-PROCOME":

                        procomeManager.LanPort = Convert.ToUInt16(LanPortAttrib.Value);
                        procomeManager.ipAddress = ServerIPAttrib.Value.ToString();
                        procomeManager.Timeout = Convert.ToUInt16(readToutLANAttrib.Value);
                        procomeManager.TimeoutFramesMs = Convert.ToUInt16(timeMsgAttrib.Value);
                        break;

                    case "ZIVSCU-LAN-PROCOME":
                        procomeManager.LanPort = Convert.ToUInt16(UCSLanPortAttrib.Value);
                        procomeManager.ipAddress = UCSServerIPAttrib.Value.ToString();
                        procomeManager.Timeout = Convert.ToUInt16(readToutUCSLANAttrib.Value);
                        procomeManager.TimeoutFramesMs = Convert.ToUInt16(ToutMsgUCSLANAttrib.Value);
                        break;
                    default:
                        // The log names the mode by its Value when present, and otherwise by its
                        // Id.
                        if (SelectedProtocolMode.Value != null)
                        {
                            AddToLog(UITextLookupConverter.Traduccion("Procome initialization Error") + " "
                                     + UITextLookupConverter.Traduccion("Unsupported type of communication") + ": "
                                     + SelectedProtocolMode.Value.ToString(), false);
                        } else
                        {
                            AddToLog(UITextLookupConverter.Traduccion("Procome initialization Error") + " "
                                     + UITextLookupConverter.Traduccion("Unsupported type of communication") + ": "
                                     + SelectedProtocolMode.Id, false);
                        }
                        return false;
                }
            }
            catch (Exception ex)
            {
                AddToLog(UITextLookupConverter.Traduccion("Procome initialization Error") + " " + ex.Message, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an ordered enum with an optional leading "Auto" entry. For ["9600", "4800"] it
        /// returns Auto/"Auto", 9600/"0" and 4800/"1", so an Ord is the position in the input, not
        /// the position in the result.
        /// </summary>
        private static List<EnumVal> GetEnumList(IEnumerable<string> values, bool addAutoValue = true)
        {
            List<EnumVal> enumValues = new List<EnumVal>();

            if (addAutoValue)
            {
                enumValues.Add(new EnumVal { _value = "Auto", Ord = "Auto" });
            }

            int j = 0;
            foreach (string value in values)
            {
                enumValues.Add(new EnumVal { _value = value, Ord = (j++).ToString() });
            }

            return enumValues;
        }

        // Managers' events
        private void ManagerFileTransferStarted(object sender, EventArgs e)
        {
            // Only the status text changes here. Progress values arrive through ProgressChanged.
            ServerStatus = UITextLookupConverter.Traduccion("Transferring file") + "...";
        }

        private void ManagerProgressChanged(object sender, EventArgs e)
        {
            // Copies the manager's progress figures into the handler's bound properties.
            ProgressPercentage = procomeManager.ProgressPercentage;
            DataTransfered = procomeManager.DataTransfered;
            ServerStatus = procomeManager.Status;
            ServerStatus = procomeManager.CommsDetail;
            // The manager's log is appended only when its text differs from the last one logged.
            // The stored copy is then updated either way.
            if (_lastCommsLog != procomeManager.CommsLog)
            {
                AddToLog(procomeManager.CommsLog, false);
            }
            _lastCommsLog = procomeManager.CommsLog;
        }

        private void ManagerFileTransferCompleted(object sender, EventArgs e)
        {
            // Resets progress and status, then logs the processed file name. The manager's log
            // text is appended to it only if it has not been logged yet.
            ProgressPercentage = 0;
            ServerStatus = string.Empty;
            if (_lastCommsLog != procomeManager.CommsLog)
            {
                AddToLog(procomeManager.FileOnProcess + procomeManager.CommsLog, false);
            }
            else
            {
                AddToLog(procomeManager.FileOnProcess, false);
            }
        }

        /// <summary>
        /// Turns the log off and shows a wait cursor during the scan. For each attribute set to
        /// "Auto" it tries every listed value, and otherwise only the selected value. Ports form
        /// the innermost loop. With all set to Auto that is 9 × 3 × 2 × 2 = 108 attempts per
        /// available port.
        /// </summary>
        protected override bool SetAutoParams()
        {
            string outputMsg = null;
            AddToLog("Auto Scan...", false, false);
            IsBusy = true;
            // The port list is rebuilt before scanning so the port attribute's enum values include
            // newly attached ports.
            enumCommPorts.EnumVals = PROCOMEHandler.GetEnumList(PROCOMEManager.GetValidPorts());

            LogEnabled = false;
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            // CommsType and address are set here because InitializePROCOME is not called before
            // the scan.
            procomeManager.CommsType = SelectedProtocolMode.Id;
            procomeManager.address = Convert.ToUInt16(Address.Value);

            try
            {
                // GetEnumVals includes the "Auto" entry. The Where filters in the loops below drop
                // it, so only real values are tested.
                var baudList = baudAttrib._value == "Auto" ? baudAttrib.GetEnumVals : new List<EnumVal> { baudAttrib.GetSelectedEnumVal };
                var parityList = parityAttrib._value == "Auto" ? parityAttrib.GetEnumVals : new List<EnumVal> { parityAttrib.GetSelectedEnumVal };
                var bitsStopList = bitsStopAttrib._value == "Auto" ? bitsStopAttrib.GetEnumVals : new List<EnumVal> { bitsStopAttrib.GetSelectedEnumVal };
                var bitsDataList = bitsDataAttrib._value == "Auto" ? bitsDataAttrib.GetEnumVals : new List<EnumVal> { bitsDataAttrib.GetSelectedEnumVal };
                var portsList = commsPortAttrib._value == "Auto" ? commsPortAttrib.GetEnumVals : new List<EnumVal> { commsPortAttrib.GetSelectedEnumVal };

                AddToLog("Tested Port", false, true);
                foreach (var bauds in baudList.Where(en => en.Value != "Auto"))
                {
                    foreach (var parities in parityList.Where(en => en.Value != "Auto"))
                    {
                        foreach (var bitsStops in bitsStopList.Where(en => en.Value != "Auto"))
                        {
                            foreach (var bitsDatas in bitsDataList.Where(en => en.Value != "Auto"))
                            {
                                foreach (var ports in portsList.Where(en => en.Value != "Auto"))
                                {
                                    string currentCommsDetails = ports.Value + ", " + bauds.Value + ", " + parities.Value + ", "
                                                                 + bitsStops.Value + ", " + bitsDatas.Value;
                                    // Each combination is logged before it is tested, in the same
                                    // order as the SetSerialParams arguments.
                                    AddToLog(currentCommsDetails, true, true);

                                    procomeManager.SetSerialParams(ports.Value, bauds.Value, parities.Value, bitsStops.Value, bitsDatas.Value);

                                    // The first combination that passes the test wins. Its Ords,
                                    // not its display values, are stored so each attribute selects
                                    // the matching enum entry, and the scan stops there.
                                    if (procomeManager.TestSerialPort())
                                    {
                                        commsPortAttrib.Value = ports.Ord;
                                        baudAttrib.Value = bauds.Ord;
                                        parityAttrib.Value = parities.Ord;
                                        bitsStopAttrib.Value = bitsStops.Ord;
                                        bitsDataAttrib.Value = bitsDatas.Ord;

                                        outputMsg = currentCommsDetails;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only when every combination failed, or when no combination was left
                // after filtering.
                outputMsg = UITextLookupConverter.Traduccion("Unable to open port");
                return false;

            }
            finally
            {
                IsBusy = false;
                MouseExt.SafeOverrideCursor(null);
                LogEnabled = true;
                AddToLog(outputMsg, true, true);
            }
        }
    }
}
