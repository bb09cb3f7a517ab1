using CommsManager.ViewModels;
using CommsManager.Views;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using IEDFeatures.ViewModels;
using Microsoft.Win32;
using Procome;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Input;
using FWToolWrapper;
using Cymemex.Common.CentralError;
using System.Security.Cryptography;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Events;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Data;
using static Cymemex.Common.CentralError.CentralConsoleAndErrorManager;
using Group = Cymemex.Common.ICFDataManager.Models.Group;

namespace CommsManager
{
    internal abstract class ProtocolHandler : ViewModelBase
    {
        #region Constants
        private static readonly string[] SupportedProtocolModes = { "DIRECT-RS232-PROCOME", "LAN-PROCOME", "TLS-LAN-PROCOME", };

        // IDs de los grupos de ficheros en la ICF
        private const string FileListRXId = "FileListRX";
        private const string FileListTXId = "FileListTX";
        private const string CommandListRXId = "CommandListRX";

        // Nombre del parámetro seleccionador del modo de comunicaciones en la ICF
        private const string ProtocolModesCIId = "cxSupported";
        #endregion

        #region Fields
        private readonly Group commsGroupInICF;

        private ObservableCollection<string> _log;

        protected IED ied;

        /// <summary>
        /// Inicialización del KERNEL
        /// </summary>
        private const string InitialRTOParameter = "initialRTO";

        /// <summary>
        /// MaxSynRetransmission
        /// </summary>
        private const string MaxSynRetransmissionsParameter = "MaxSynRetransmissions";

        private const string RTOString = "RTO";
        private const string SYNString = "SYN";
        private const string CR_LF = "\r\n";

        private const ushort InitialRTODefault = 3000; // 3s
        private const ushort MaxSynRetransmissionsDefault = 2; // No Configurable

        private const ushort MAXInititalRTO = 3000; // Configurable

        private const ushort MAXMaxSynRetransmissionValue = 8; // Configurable
        private const ushort MINMaxSynRetransmissionValue = 2; // Configurable

        public const string ResultFile = "Result";
        public const string ApplyFileCmd = "applyFile";
        public const string GenerateFileCmd = "generate";
        public const string NOCheck = "-noCheck";
        public const string Result = "-r";

        private readonly Dictionary<string, List<AttributeVM>> modeAttributes = new Dictionary<string, List<AttributeVM>>();

        #region "Cambios DIPACS"

        private Attrib _selectedProtocolMode;
        private List<AttributeVM> _selectedModeData;

        #endregion // "Cambios DIPACS"

        #endregion // Fields

        #region Constructor
        protected ProtocolHandler(Group commsGroup)
        {
            LogEnabled = true;
            ProtocolData = new List<AttributeVM>();
            Log = new ObservableCollection<string>();
            commsGroupInICF = commsGroup;
            // Se almacena a qué ied corresponde este comms group (en el caso de IEC103Tunel hay que buscar el
            // del protocolo 'en tunel')
            ied = DataOperators.GetParent(commsGroupInICF, typeof(IED)) as IED;

            // The suffix holds the application id and replaces "suffixId" in the remote path of
            // the results file.
            SuffixID = "-" + GlobalVariables.AppId;

            #region Archivos lista RX
            var fileListRXGroup = commsGroupInICF.Groups.SingleOrDefault(gr => gr.Id == FileListRXId);
            FileListRXVisible = fileListRXGroup != null;

            if (FileListRXVisible)
            {
                FileListRX = new List<RXFileVM>();
                // The results file is kept apart from FileListRX, so it never appears in the
                // selectable receive list.
                foreach (var dataUnit in fileListRXGroup.getAllChildren.Where(ch => ch is Item || ch is Group))
                {
                    // Si se trata del fichero de resultados se separa del resto y se crea uno individual
                    if (dataUnit.Id == ResultFile)
                    {
                        FileResultRX = new RXFileVM(dataUnit);
                        // The RemotePath entries are joined with ';' so that "suffixId" can be
                        // replaced in all of them at once, then split again. This only works when
                        // no path contains ';'.
                        String c = String.Join(";", FileResultRX.RemotePath).Replace("suffixId", SuffixID);
                        FileResultRX.RemotePath = c.Split(';');
                    }
                    else
                    {
                        FileListRX.Add(new RXFileVM(dataUnit));
                    }
                }
            }
            #endregion

            #region Archivos lista TX
            var fileListTXGroup = commsGroupInICF.Groups.SingleOrDefault(gr => gr.Id == FileListTXId);
            FileListTXVisible = fileListTXGroup != null;

            if (FileListTXVisible)
            {
                // Items and subgroups are merged into one list sorted by Order, so the order set
                // in the ICF is the order shown and sent.
                FileListTX =
                    fileListTXGroup.Items.Cast<DataUnit>()
                                   .Concat(fileListTXGroup.Groups.Cast<DataUnit>())
                                   .OrderBy(ord => ord.Order)
                                   .Select(it => new TXFileVM(it, this, null))
                                   .ToList();
            }
            #endregion

            // Meter en tablas diferentes los datos propios de los modos de comunicación para luego incluirse o no
            // dependiendo del modo
            #region Configuración Protocolo

            ListComplexAttrib protocolModedAttributes =
                commsGroupInICF.ListComplexAttributes
                               .SingleOrDefault(c => c.Id == ProtocolModesCIId);
            if (protocolModedAttributes != null)
            {
                // Hay una conf para el protocolo
                ProtocolModesVisible = true;
                // Only the modes listed in SupportedProtocolModes are offered. Other modes in the
                // ICF are dropped.
                ProtocolModes = protocolModedAttributes.Attributes.Where(at => SupportedProtocolModes.Contains(at.Id)).ToList();
            }
            #endregion

            #region Lista de comandos
            var commandListRXGroup = commsGroupInICF.Groups.SingleOrDefault(gr => gr.Id == CommandListRXId);
            CommandListRXVisible = commandListRXGroup != null;

            if (CommandListRXVisible)
            {
                CommandListRX =
                    commandListRXGroup.Items.Select(it => new RXCommandVM(it)).ToList();
            }
            #endregion
        }
        #endregion

        #region Properties
        public string ProtocolName => commsGroupInICF.Desc;

        public bool IsNecessaryRunEntireProcess { get; set; }

        /// <summary>
        /// Inicialización del KERNEL
        /// </summary>
        public ushort InitialRTOValue { get; set; }

        /// <summary>
        /// MaxSynRetransmission
        /// </summary>
        public ushort MaxSynRetransmissionsValue { get; set; }

        /// <summary>
        /// Inicialización del KERNEL
        /// </summary>
        public ushort InitialRTONewValue { get; set; }

        /// <summary>
        /// MaxSynRetransmission
        /// </summary>
        public ushort MaxSynRetransmissionsNewValue { get; set; }

        #region "Cambios DIPACS"

        public List<AttributeVM> ProtocolData { get; private set; }

        #endregion // "Cambios DIPACS"

        public List<RXFileVM> FileListRX { get; set; }

        public IEnumerable<RXFileVM> CompleteFileListRX
        {
            // The top-level files come first, followed by every nested child. This throws when the
            // list is null, because its group is missing from the ICF.
            get { return FileListRX.Concat(FileListRX.SelectMany(f => f.ChildrenDeep)); }
        }

        public IEnumerable<RXFileVM> SelectedFileListRX
        {
            get
            {
                return FileListRX.Where(f => f.IsSelected)
                                 .Concat(
                                     FileListRX.SelectMany(f => f.ChildrenDeep.Where(subf => subf.IsSelected)));
            }
        }

        public RXFileVM FileResultRX { get; set; }

        public List<TXFileVM> FileListTX { get; set; }

        public IEnumerable<TXFileVM> CompleteFileListTX
        {
            get { return FileListTX.Concat(FileListTX.SelectMany(f => f.ChildrenDeep)); }
        }

        public IEnumerable<TXFileVM> SelectedFileListTX
        {
            get
            {
                return FileListTX.Where(f => f.IsSelected)
                                 .Concat(
                                     FileListTX.SelectMany(f => f.ChildrenDeep.Where(subf => subf.IsSelected)));
            }
        }

        public bool FileListRXVisible { get; set; }

        public bool FileListTXVisible { get; set; }

        #region Cambios DIPACS
        public List<RXCommandVM> CommandListRX { get; set; }

        public bool CommandListRXVisible { get; set; }

        public bool ProtocolModesVisible { get; private set; }

        public List<Attrib> ProtocolModes { get; private set; }

        public Attrib SelectedProtocolMode
        {
            get
            {
                return _selectedProtocolMode;
            }
            set
            {
                _selectedProtocolMode = value;
                // Setting this to null throws, because it reads Id. A mode with no registered
                // attributes leaves SelectedModeData null.
                if (modeAttributes.ContainsKey(_selectedProtocolMode.Id))
                {
                    SelectedModeData = modeAttributes[_selectedProtocolMode.Id];
                }
                else
                {
                    SelectedModeData = null;
                }

                // AnyAutoAttrib depends on the mode data, so it is raised here by hand.
                OnPropertyChanged("AnyAutoAttrib");
            }
        }

        public List<AttributeVM> SelectedModeData
        {
            get { return _selectedModeData; }
            private set
            {
                _selectedModeData = value;
                OnPropertyChanged("SelectedModeData");
            }
        }

        public bool AnyAutoAttrib
        {
            // True when some mode attribute of EnumType is set to "Auto". In that case PreSetup
            // fetches the values before the transfer.
            get { return SelectedModeData != null && SelectedModeData.Any(at => at.BType == "EnumType" && at.Value.ToString() == "Auto"); }
        }
        #endregion // Cambios DIPACS

        /// <summary>
        /// Lista de texto de mensajes para el usuario
        /// </summary>
        public ObservableCollection<string> Log
        {
            get { return _log; }
            private set
            {
                _log = value;
                OnPropertyChanged("Log");
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            protected set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private double _progressPercentage;

        public double ProgressPercentage
        {
            get { return _progressPercentage; }
            protected set
            {
                _progressPercentage = value;
                OnPropertyChanged("ProgressPercentage");
            }
        }
        private string _dataTransfered;

        public string DataTransfered
        {
            get { return _dataTransfered; }
            protected set
            {
                _dataTransfered = value;
                OnPropertyChanged("DataTransfered");
            }
        }
        private UInt64 _totalSizeTransfer;

        public UInt64 TotalSizeTransfer
        {
            get { return _totalSizeTransfer; }
            protected set
            {
                _totalSizeTransfer = value;
                OnPropertyChanged("TotalSizeTransfer");
            }
        }
        private UInt64 _bytesTransfered;

        public UInt64 BytesTransfered
        {
            get { return _bytesTransfered; }
            protected set
            {
                _bytesTransfered = value;
                OnPropertyChanged("BytesTransfered");
            }
        }

        private string _fileOnProcess;

        public string FileOnProcess
        {
            get { return _fileOnProcess; }
            protected set
            {
                _fileOnProcess = value;
                OnPropertyChanged("FileOnProcess");
            }
        }

        private string _serverStatus;

        public string ServerStatus
        {
            get { return _serverStatus; }
            protected set
            {
                _serverStatus = value;
                OnPropertyChanged("ServerStatus");
            }
        }
        private int _serverStatusCode;

        public int ServerStatusCode
        {
            get { return _serverStatusCode; }
            protected set
            {
                _serverStatusCode = value;
                OnPropertyChanged("ServerStatusCode");
            }
        }

        public bool LogEnabled { get; set; }

        public bool IsProcome => this is PROCOMEHandler;

        public bool IsSFTPCommands => this is SSHHandler;

        public string SuffixID { get; set; }
        #endregion // Properties

        // Almacena la información del error rellenada durante la ejecución del comando ReceiveData
        // Es importante inicializar esta propiedad antes de cada ejecución del comando
        public int ErrorCode { get; set; }

        #region Commands
        /// <summary>
        /// A new command is built on every get, so bindings are expected to read this once.
        /// </summary>
        public ICommand SendCommand
        {
            get
            {
                return
                    new DelegateCommand(
                        () =>
                        {
                            PreSetup(CompileAndSendData);
                        },
                        () => CanSendData());
            }
        }

        public ICommand ReceiveCommand
        {
            get
            {
                return
                    new DelegateCommand(
                        () =>
                        {
                            PreSetup(ReceiveData);
                        },
                        () => CanReceiveData());
            }
        }

        public ICommand ReceiveParameterCommand
        {
            get
            {
                return
                    new DelegateCommand(
                        () =>
                        {
                            PreSetup(ReceiveParameter);
                        },
                        () => CanReceiveCommand());
            }
        }

        public ICommand ExportLogToTxtFileCommand
        {
            get
            {
                return
                    new DelegateCommand(
                        ExportLogToTxtFile,
                        () => Log.Any());
            }
        }

        public ICommand ExportProcomeLogCommand
        {
            get
            {
                return
                    new DelegateCommand(
                        ExportProcomeLog);
            }
        }

        public ICommand ClearCommand
        {
            get { return new DelegateCommand(() => Log.Clear()); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Realiza el preempado necesario para añadir 'al vuelo' los atributos de la familia AUTO
        /// </summary>
        /// <param name="transferAction"></param>
        private void PreSetup(Action transferAction)
        {
            // Si hay atributos de seteo automático hay que realizar una consulta al motor de AUTO antes de enviar
            // Solo necesitamos consultar uno (REAR_PORT2) ya que se trata del mismo para todos los atributos auto
            if (AnyAutoAttrib)
            {
                var result = false;
                var bwTransfer = new BackgroundWorker();

                // The auto values are fetched on a worker thread. The transfer then runs in
                // RunWorkerCompleted, which fires on the thread that started the worker, normally
                // the UI thread. The transfer is skipped when SetAutoParams returns false.
                bwTransfer.DoWork += (o, ea) =>
                                     {
                                         result = SetAutoParams();
                                     };
                bwTransfer.RunWorkerAsync();
                // The Completed handler is attached after RunWorkerAsync. It still runs, because
                // completion is raised through the synchronization context after DoWork has
                // finished.
                bwTransfer.RunWorkerCompleted += (c, e) =>
                                                 {
                                                     if (result)
                                                     {
                                                         transferAction();
                                                     }
                                                 };
            }
            else
            {
                transferAction();
            }
        }

        public void CompileAndSendData()
        {
            GlobalVariables.FlujoBytesXML = null;
            GlobalVariables.SendBufferXMLData = false;
            // Si existen ficheros por compilar, hay que generarlos primero
            var mustCompile = SelectedFileListTX.Where(f => f.MustBuild && !f.IsCompiled.HasValue).ToList();
            if (mustCompile.Any())
            {
                AddToLog(UITextLookupConverter.Traduccion("Building"), false, false);
                // The subscription has to exist before generation starts, because results for
                // files that are not KERNEL arrive through EndOperationEvent. It is removed in
                // CompileFinished once no file is still pending.
                CommsManagerModule.EventAggregator.GetEvent<EndOperationEvent>().Subscribe(CompileFinished);
                Mouse.OverrideCursor = Cursors.Wait;

                foreach (var tXFileVM in mustCompile)
                {
                    IsBusy = true;

                    // Indicar que no se está compilando, para marcarlo al terminar
                    tXFileVM.IsCompiled = null;

                    bool isKERNEL;
                    // When the file is KERNEL, no result is produced here and the file stays
                    // pending until an EndOperationEvent reports it. Other successful builds are
                    // completed right away through a direct call.
                    if (ConfigGenerator.Generate(ied, commsGroupInICF.Id, tXFileVM, out isKERNEL, this.SuffixID))
                    {
                        // Si es KERNEL no hay resultado, avanzar con un ok directo
                        if (!isKERNEL)
                        {
                            var resInfo = new ResultOpInfo
                            { success = true, fileType = tXFileVM.BuildFormat, TypeInfo = tXFileVM.ParamsBuild };

                            CompileFinished(resInfo);
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        Mouse.OverrideCursor = null;
                        AddToLog(UITextLookupConverter.Traduccion("BuildingError") + ": " + tXFileVM.Desc, false, false);
                        // A failed generation clears the selection, which takes the file out of
                        // SelectedFileListTX, so it no longer blocks the "all built" check.
                        tXFileVM.IsSelected = false;

                        if (!SelectedFileListTX.Any(f => f.MustBuild && !f.IsCompiled.HasValue))
                        {
                            CommsManagerModule.EventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(CompileFinished);
                            if (SelectedFileListTX.Any(f => f.IsCompiled == true))
                            {
                                SendData();
                            }
                        }
                    }
                }
            }
            else
            {
                // Si existen ficheros que se han forzado (aplicar fichero), hay que copiarlos en la subcarpeta
                var forced = SelectedFileListTX.Where(f => !f.MustBuild && f.MustSelectFile).ToList();
                foreach (var tXFileVM in forced)
                {
                    string destination;
                    if (!ConfigGenerator.CopyFileToConfigPath(tXFileVM, out destination))
                    {
                        AddToLog(UITextLookupConverter.Traduccion("Error") + ": " + tXFileVM.Desc, false, false);
                        tXFileVM.IsSelected = false;
                    }
                    else
                    {
                        tXFileVM.LocalFilePath = destination;
                        tXFileVM.IsCompiled = true;
                    }
                }
                // Sending starts only when at least one selected file is ready. When every copy
                // fails, nothing is sent.
                if (SelectedFileListTX.Any(f => f.IsCompiled == true))
                {
                    SendData();
                }
            }
        }

        /// <summary>
        /// Cuando acaba la compilación del archivo se intenta obtener su ruta de generación
        /// </summary>
        private void CompileFinished(ResultOpInfo resInfo)
        {
            IsBusy = false;
            string targetDir = string.Empty;

            Mouse.OverrideCursor = null;
            // Obtengo el fichero de entre  los seleccionados que se acaba de generar
            // Puede que exista más de uno del mismo tipo, comprobando si el PARAMS coincide ese es el fichero correcto
            var tXFileVm = SelectedFileListTX.SingleOrDefault(f => f.MustBuild && !f.IsCompiled.HasValue &&
                                                                   f.BuildFormat == resInfo.fileType &&
                                                                   (string.IsNullOrEmpty(resInfo.TypeInfo) ||
                                                                    f.ParamsBuild == resInfo.TypeInfo));
            // A result that matches no pending file is ignored, and the subscription is left as it
            // is.
            if (tXFileVm != null)
            {
                if (resInfo.success)
                {
                    tXFileVm.IsCompiled = true;
                    AddToLog(UITextLookupConverter.Traduccion("BuildingOk") + " " + tXFileVm.Desc, false, false);

                    string localPath = tXFileVm.LocalFilePath;   // La compilación puede devolver una ruta donde existen varios .cid
                    if (Directory.Exists(localPath))
                    {
                        // Se da por hecho que en este punto se trata de los primeros directorios
                        IEnumerable<String> sourceOrWork = from dir in Directory.GetDirectories(localPath)
                                                           select dir.Replace(localPath, "");

                        if (sourceOrWork.Count() == 1)
                        {
                            tXFileVm.LocalFilePath = tXFileVm.LocalFilePath + sourceOrWork.ToArray<String>()[0] + "\\";
                        }

                        if (sourceOrWork.Count() > 1)
                        {
                            SourcePathViewModel spview = new SourcePathViewModel(sourceOrWork.ToArray<String>());
                            SourceSelection sourceselectionview = new SourceSelection(spview);
                            sourceselectionview.ShowDialog();
                            if (sourceselectionview.DialogResult != true)
                            {
                                AddToLog(UITextLookupConverter.Traduccion("MsgOperationCancelled"), false, false);
                                // Cancelling returns before the "all built" check and leaves the
                                // file marked as compiled, so no send starts from this result.
                                return;
                            }
                            tXFileVm.LocalFilePath = tXFileVm.LocalFilePath + spview.SelectedPath.Path + "\\";
                        }

                        targetDir = tXFileVm.LocalFilePath;
                    }
                    else
                    {
                        var dirFromTXFile = String.Format("{0}\\", Path.GetDirectoryName(tXFileVm.LocalFilePath));
                        targetDir = dirFromTXFile;
                    }

                    #region Guardar resultado

                    if (tXFileVm.SaveConfig)
                    {
                        if (!Directory.Exists(tXFileVm.SaveConfigPath))
                        {
                            Directory.CreateDirectory(tXFileVm.SaveConfigPath);
                        }
                        // This copies LocalFilePath, or the .CID file inside it when that path
                        // is a directory.
                        string saveSource = Directory.Exists(tXFileVm.LocalFilePath) ? targetDir + tXFileVm.CIDName + ".CID" : tXFileVm.LocalFilePath;
                        File.Copy(saveSource, tXFileVm.SaveConfigPath + "\\" + tXFileVm.CIDName + ".CID", true);
                    }

                    #endregion
                    #region Comprimir .CID

                    // Compression writes the .gz file next to the .CID file and then deletes the
                    // .CID. From then on LocalFilePath holds the folder and not a file.
                    if (tXFileVm.IsCID && tXFileVm.IsCompressed)
                    {
                        // Se comprime el fichero recién generado y se borra el '.CID'
                        Cymemex.Common.Infrastructure.Services.Compression.GZip.Compress(targetDir + tXFileVm.CIDName + ".CID", targetDir + tXFileVm.CIDName + ".gz");
                        File.Delete(targetDir + tXFileVm.CIDName + ".CID");
                        tXFileVm.LocalFilePath = targetDir;
                    }

                    #endregion
                    // Si la generación resultó en un archivo (ej SET generado)
                    if (File.Exists(localPath) || resInfo.fileType == "LRBAC")
                    {
                        // Leer el fichero y generar un stream de este
                        // El motivo de esto es que en SFTP hay que enviar el fichero una vez terminada la conexión
                        // de comandos. Por eso no se envía de seguido, y porque es lo usual, al generarse el fichero queda
                        // en local y el usuario no acostumbrado puede pensar que ya se ha enviado el dato al equipo.
                        // Se borra el fichero en el directorio origen para no causar basura en el espacio del usuario

                        byte[] dataFile = new byte[0];
                        if (resInfo.fileType == "LRBAC" && GlobalVariables.FlujoBytesXML != null)
                        {
                            dataFile = GlobalVariables.FlujoBytesXML.ToArray();
                        }
                        else
                        {
                            dataFile = FileUtils.File2ByteArray(tXFileVm.LocalFilePath);
                        }
                        if (tXFileVm.IsMustbeCheck)
                        {
                            // The hash covers the exact bytes that will be sent, whether they came
                            // from the XML stream or from the file.
                            tXFileVm.fileHash32 = Checksum32.CalculateHash(dataFile, (uint)dataFile.Length);
                        }

                        if (IsSFTPCommands)
                        {
                            // For SFTP the bytes are kept in memory and the local file is deleted,
                            // so the data is only sent over the connection. A failed delete is
                            // ignored.
                            tXFileVm.LocalFileStream = new MemoryStream(dataFile);

                            try
                            {
                                File.Delete(localPath);
                            }
                            catch
                            {
                            }
                        }

                        // Para el remotefilepath: Cada '**' de la ruta comentada se sustituye por el nombre del fichero generado
                        var fileComp = Path.GetFileName(tXFileVm.LocalFilePath);
                        // Each backup remote folder gets the file name appended. RemotePathBackup
                        // is left unchanged, so repeating this does not keep adding names.
                        tXFileVm.RemotePath = tXFileVm.RemotePathBackup.Select(s => s = s + "/" + fileComp).ToArray();
                    }
                }
                else
                {
                    tXFileVm.IsCompiled = false;
                    AddToLogs(ErrorType.Error, UITextLookupConverter.Traduccion("BuildingError") + " " + tXFileVm.Desc);
                }

                // Si ha acabado la generación de todos los ficheros se procede a enviar
                if (!SelectedFileListTX.Any(f => f.MustBuild && !f.IsCompiled.HasValue))
                {
                    CommsManagerModule.EventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(CompileFinished);
                    if (SelectedFileListTX.Any(f => f.IsCompiled == true))
                    {
                        SendData();
                    }
                }
            }
        }

        private bool CanSendData()
        {
            return FileListTXVisible && SelectedFileListTX.Any() &&
                   SelectedFileListTX.All(f => !f.SaveConfig || !string.IsNullOrEmpty(f.SaveConfigPath)) &&
                   SelectedFileListTX.All(f => !f.MustSelectFile || !string.IsNullOrEmpty(f.FileNameSelected)) &&
                   RequiredDataHasValue() && (!ProtocolModesVisible || SelectedProtocolMode != null) &&
                   (ied.Desc != "-" ||
                    SelectedFileListTX.All(f => f.MustSelectFile));
        }

        private bool CanReceiveData()
        {
            return FileListRXVisible && SelectedFileListRX.Any() &&
                   SelectedFileListRX.All(f => !string.IsNullOrEmpty(f.LocalFilePath)) &&
                   RequiredDataHasValue() && (!ProtocolModesVisible || SelectedProtocolMode != null);
        }

        private bool CanReceiveCommand()
        {
            return CommandListRXVisible &&
                   RequiredDataHasValue() && (!ProtocolModesVisible || SelectedProtocolMode != null);
        }

        private bool RequiredDataHasValue()
        {
            // Only attributes marked "required" are checked, both general and mode-specific ones.
            // When no mode is selected, the mode list is null and is skipped. A Value that is null
            // throws here.
            return ProtocolData.ConcatWNulls(SelectedModeData).Where(at => at.ModelAtrib.Use == "required").
                All(at => !string.IsNullOrEmpty(at.Value.ToString()));
        }

        #region Log export Methods
        private void ExportLogToTxtFile()
        {
            var path = GetTxtFilePathFromUser();
            if (!string.IsNullOrEmpty(path))
            {
                File.WriteAllLines(path, Log);
            }
        }

        private void ExportProcomeLog()
        {
            // When no PROCOME log file exists, the command does nothing and shows no prompt.
            if (File.Exists(PROCOMEManager.ProcomeLogPath))
            {
                var path = GetTxtFilePathFromUser();
                if (!string.IsNullOrEmpty(path))
                {
                    var procomeLog = File.ReadAllLines(PROCOMEManager.ProcomeLogPath);
                    File.WriteAllLines(path, procomeLog);
                }
            }
        }

        private string GetTxtFilePathFromUser()
        {
            var sfd = new SaveFileDialog();
            // The filter has a blank description and only lists .txt files, but it does not add
            // the extension to the chosen name.
            sfd.Filter = " |*.txt";
            if (sfd.ShowDialog() == true)
            {
                return sfd.FileName;
            }
            return string.Empty;
        }
        #endregion

        #region KERNEL timeout parameters
        public void GetSystemTcpParametersAndModifyIfNecessary(ushort timeout)
        {
        }

        private void GetParametersValue(string output)
        {
            // Seteamos los valores por defecto
            // El 'output' del comando 'netsh interface tcp show global' es similar a esto:
            /*Parámetros globales
======================
Frecuencia RTO mínima (ms) : 300
Segmentos atípicos máximos : 50
Transmisiones SYN máximas  : 2
Permitir acceso datos NNTP : deshabilitado
NetDMA                     : habilitado
Modo RSC                   : inhabilitado
Ajuste automático directo  : deshabilitado
Proceso de recepción       : automático
Clasificador de personas   : deshabilitado*/
            //En inglés seria similar a esto:
            /*Global Parameters
---------------------------------
Receive-Side Scaling State     : disabled
Chimney Offload State          : automatic
NetDMA State                   : enabled
Direct Cache Acess (DCA)       : disabled
Receive Window Auto-Tuning     : disabled
Add-On Congestion Control       : none
ECN Capability                 : disabled
RFC 1323 Timestamps            : disabled
Initial RTO                    : 3000
Receive Segment Coalescing     : disabled
Non Sack Rtt Resiliency        : disabled
Max SYN Retransmissions        : 2 */

            String[] lines = Regex.Split(output, CR_LF);
            // The defaults are used when the output has no matching line. A matched line
            // overwrites both the current value and the new value, so the two start out equal.
            InitialRTOValue = InitialRTODefault;
            MaxSynRetransmissionsValue = MaxSynRetransmissionsDefault;

            // Lectura de parámetros de interés
            foreach (string line in lines)
            {
                // The matching is on the English labels 'RTO' and 'SYN'. The Spanish output shown
                // above also contains 'RTO' in the minimum RTO line. Because the last matching
                // line wins, the order of the lines decides which value is kept.
                if (line.Contains(RTOString))
                {
                    int pos = line.IndexOf(':');
                    // UInt16.Parse accepts the spaces around the number but throws when the text
                    // after ':' is not a number from 0 to 65535, or when the line has no ':' at
                    // all.
                    InitialRTOValue = UInt16.Parse(line.Substring(pos + 1));
                    InitialRTONewValue = InitialRTOValue;
                }
                if (line.Contains(SYNString))
                {
                    int pos = line.IndexOf(':');
                    MaxSynRetransmissionsValue = UInt16.Parse(line.Substring(pos + 1));
                    MaxSynRetransmissionsNewValue = MaxSynRetransmissionsValue;
                }
            }
        }

        private void ModifySystemTimeoutParameters(ushort timeout) // seconds
        {
            UInt16 calculated = 0;
            // The bool result is ignored. Only the count written back through 'calculated' is
            // used, based on an initial RTO of 3 seconds and at most MAXMaxSynRetransmissionValue
            // retransmissions.
            IsNecessaryModifySystemTimeout(ref calculated, MAXMaxSynRetransmissionValue, 3, timeout);
            // The new values are written only when they differ from the current ones, so
            // RestoreSystemTimeoutParameters can tell a changed setting by comparing the old and
            // new values.
            if (this.InitialRTONewValue != MAXInititalRTO)
            {
                this.InitialRTONewValue = MAXInititalRTO;
                ExeCmdToModifySystemTimeoutParameters(InitialRTOParameter, this.InitialRTONewValue);
            }
            if (this.MaxSynRetransmissionsNewValue != calculated)
            {
                this.MaxSynRetransmissionsNewValue = calculated;
                ExeCmdToModifySystemTimeoutParameters(MaxSynRetransmissionsParameter, this.MaxSynRetransmissionsNewValue);
            }
        }

        private bool IsNecessaryModifySystemTimeout(ref ushort CalculateSynRetransmissionsValue,
            ushort maxSynRetransmission, Double initialRTO, ushort timeout) // seconds
        {
            Double HandShakeTimeorSec = 0;
            // Each pass adds one SYN wait, so the count stops when either the retransmission
            // ceiling or the timeout is reached. Example with initialRTO 3 and timeout 20: passes
            // 0, 1 and 2 add 3, 6 and 12 seconds, giving 9 after pass 1 and 21 after pass 2, so
            // the loop breaks with the value left at 2.
            while ((CalculateSynRetransmissionsValue <= maxSynRetransmission) && (HandShakeTimeorSec <= timeout))
            {
                //Ver manual de microsoft para ver los factores (Regla 1 y Regla 2), 60 viene del factor 2
                //https://technet.microsoft.com/en-us/library/cc938199.aspx
                if (CalculateSynRetransmissionsValue < 5)
                {
                    // The first five waits double from initialRTO: 3, 6, 12, 24 and 48 seconds
                    // when initialRTO is 3. From the sixth wait on, each adds a flat 60 seconds.
                    HandShakeTimeorSec += initialRTO * Math.Pow(2, CalculateSynRetransmissionsValue);
                }
                else
                {
                    HandShakeTimeorSec += 60;
                }
                // The break comes before the increment, so the ref value keeps the last count
                // whose wait was counted, even when that wait pushed the total past the timeout.
                if ((CalculateSynRetransmissionsValue == maxSynRetransmission) || (HandShakeTimeorSec > timeout))
                {
                    break;
                }
                CalculateSynRetransmissionsValue++;
            }

            // This returns true only when the whole handshake time at the maximum count is still
            // shorter than the timeout. An equal total returns false.
            if (HandShakeTimeorSec < timeout)
            {
                return true;
            }
            return false;
        }

        protected void RestoreSystemTimeoutParameters()
        {
            // Each setting goes back to the value read by GetParametersValue only when it was
            // changed. Both pairs are meant to be filled before any modification happens.
            if (InitialRTOValue != InitialRTONewValue)
            {
                ExeCmdToModifySystemTimeoutParameters(InitialRTOParameter, InitialRTOValue);
            }
            if (MaxSynRetransmissionsValue != MaxSynRetransmissionsNewValue)
            {
                ExeCmdToModifySystemTimeoutParameters(MaxSynRetransmissionsParameter, MaxSynRetransmissionsValue);
            }
        }

        private void ExeCmdToModifySystemTimeoutParameters(string parameter, ushort value)
        {
        }
        #endregion

        /// <summary>
        /// Metodo para sobreescribir (Procome)
        /// </summary>
        /// <returns>retorna un booleano que indica la obtención de atributos correcta</returns>
        protected virtual bool SetAutoParams()
        {
            return true;
        }

        #region Log
        /// <summary>
        /// Añade mensaje al log común de la aplicación
        /// </summary>
        /// <param name="message">Mensaje</param>
        /// <param name="overWriteLast">Indica si se desea sobreescribir el último mensaje en vez de crear uno nuevo</param>
        protected void AddToLog(string message, bool overWriteLast = false, bool forceEntry = false)
        {
            if (LogEnabled || forceEntry)
            {
                message = message.RemoveLineJumps();
                // Log is bound to the UI, so changes go through the Dispatcher, even from worker
                // threads.
                Dispatcher.Invoke(
                    new System.Action(() =>
                                      {
                                          // With overWriteLast, the last line is replaced so
                                          // progress can update in place. An empty log falls back
                                          // to adding a line.
                                          if (overWriteLast && Log.Count > 0)
                                          {
                                              Log[Log.Count - 1] = message;
                                          }
                                          else
                                          {
                                              Log.Add(message);
                                          }
                                      }));
            }
        }

        /// <summary>
        /// Añade mensaje al log común de la aplicación
        /// </summary>
        /// <param name="message">Mensaje</param>
        /// <param name="overWriteLast">Indica si se desea sobreescribir el último mensaje en vez de crear uno nuevo</param>
        protected void AddToLogs(ErrorType errorType, string message, bool overWriteLast = false, bool forceEntry = false)
        {
            // The message is always added as a new line, and overWriteLast and forceEntry are not
            // passed on, so a disabled log skips the line but the console still gets it.
            AddToLog(message, false);

            Dispatcher.Invoke(
                new System.Action(() =>
                {
                    //Añadimos la incidencia en la consola
                    CentralConsoleAndErrorManager.AddErrorCLIMode(message, errorType);
                }));
        }

        /// <summary>
        /// Añade mensaje al log común de la aplicación
        /// </summary>
        /// <param name="message">Mensaje</param>
        /// <param name="overWriteLast">Indica si se desea sobreescribir el último mensaje en vez de crear uno nuevo</param>
        protected void AddToLogs(int errorCode, string message = null, bool overWriteLast = false, bool forceEntry = false)
        {
            string msg = string.Empty;
            if (!string.IsNullOrEmpty(message))
            {
                msg = message;
            }

            // An unknown code is reported with the text of code 1 and the number shown in
            // brackets, so ErrorCodes must contain key 1.
            if (!Constants.ErrorCodes.ContainsKey(errorCode))
            {
                //Error desconocido
                if (!string.IsNullOrEmpty(msg))
                {
                    msg = msg + ": " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[1]);
                }
                else
                {
                    msg = UITextLookupConverter.Traduccion(Constants.ErrorCodes[1]);
                }

                AddToLog("[" + errorCode.ToString() + "] " + msg, false);
            }
            else
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    msg = msg + ": " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]);
                }
                else
                {
                    msg = UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]);
                }

                AddToLog(msg, false);
            }

            Dispatcher.Invoke(
                new System.Action(() =>
                {
                    ErrorType errType;

                    //El error es de éxito
                    if (errorCode == 0)
                    {
                        errType = ErrorType.Ok;
                    }
                    else
                    {
                        errType = ErrorType.Error;
                    }

                    //Añadimos la incidencia en la consola
                    CentralConsoleAndErrorManager.AddErrorCLIMode(
                                              "[" + errorCode.ToString() + "] " + msg,
                                              errType);
                }));
        }

        /// <summary>
        /// Añade mensaje al log común de la aplicación
        /// </summary>
        /// <param name="message">Mensaje</param>
        /// <param name="overWriteLast">Indica si se desea sobreescribir el último mensaje en vez de crear uno nuevo</param>
        protected void AddToLogs(ErrorType errorType, string[] message, int? errorCode = null, bool overWriteLast = false, bool forceEntry = false)
        {
            string messageCLIMode = string.Empty;

            // A null or empty array logs nothing, not even to the console.
            if (message == null || message.Length == 0)
                return;

            for (int i = 0; i < message.Length; i++)
            {
                AddToLog(message[i], false);
            }

            if (!errorCode.HasValue)
            {
                // The console gets all lines as one entry, always marked as an error, whatever
                // errorType is passed.
                messageCLIMode = string.Join("\n", message);
            }
            else
            {
                messageCLIMode = "[" + errorCode.ToString() + "] " + string.Join("\n", message);
            }

            Dispatcher.Invoke(
                new System.Action(() =>
                {
                    //Añadimos la incidencia en la consola
                    CentralConsoleAndErrorManager.AddErrorCLIMode(messageCLIMode, ErrorType.Error);
                }));
        }
        #endregion

        #region Cambios DIPACS

        protected Attrib SelectAttrib(Attrib defaultAtt)
        {
            // The value from the ICF takes priority over the default. Only attributes marked Show
            // are added to ProtocolData, so hidden ones are never checked as required.
            var selatt = commsGroupInICF.Attributes.SingleOrDefault(at => at.Id == defaultAtt.Id) ?? defaultAtt;
            if (selatt != null && selatt.Show)
                ProtocolData.Add(new AttributeVM(selatt) { CanUndoRedo = false });
            return selatt;
        }

        // En este caso el doble 'if' choca con la codificación, se realiza con un método
        protected void AddModeAttribs(string modeID, IEnumerable<Attrib> attribList)
        {
            // Registering the same mode twice throws, because Dictionary.Add does not allow
            // duplicate keys. Mode values start from their defaults.
            modeAttributes.Add(modeID,
                               attribList.Where(at => at.Show)
                                   .Select(att => new AttributeVM(att) { CanUndoRedo = false, Value = att.DefaultValue })
                                   .ToList());
        }
        #endregion // Cambios DIPACS

        /// <summary>
        /// Envía los datos locales al servidor
        /// </summary>
        public abstract void SendData();

        /// <summary>
        /// Solicita al servidor el/los fichero/s
        /// </summary>
        public abstract void ReceiveData();

        public abstract void ReceiveParameter();
        #endregion
    }
}
