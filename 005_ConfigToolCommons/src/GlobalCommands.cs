using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ConfigToolCommons.Functions;
using ConfigToolCommons.Views;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Compression;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.XMLLibrary;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace ConfigToolCommons
{
    /// <summary>
    /// Commands on the open configuration shared by the menu, the modules and the command line:
    /// new IED, delete IEDs, save the configuration or one IED as ICF, CID or TCF, and exit.
    /// CID, DPF and TCF files are built by the LogicBuild module (ExportConfigEvent); every save
    /// ends with an EndOperationEvent, so callers that chain several saves wait for it.
    /// </summary>
    public static class GlobalCommands
    {
        private const string LogicBuildModule = "LogicBuild";
        private const string FormatICF = "ICF";
        private const string FormatCID = "CID";
        private const string FormatTCF = "TCF";

        private static ICommand exitCommand;

        private static IEventAggregator EventAggregator
        {
            get { return UnitySingleton.Container.Resolve<IEventAggregator>(); }
        }

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        #region Configuration

        /// <summary>Closes the main window; its Closing handler refuses while there are unsaved changes.</summary>
        public static ICommand ExitCommand
        {
            get { return exitCommand ?? (exitCommand = new DelegateCommand(() => Application.Current.MainWindow?.Close())); }
        }

        public static bool IsThereAnyConfigurationOpened()
        {
            return DataSource.ICF != null && DataSource.ICF.IEDs != null && DataSource.ICF.IEDs.Any();
        }

        /// <summary>
        /// Before another configuration replaces the open one: NONE when there is nothing to save
        /// (or on the command line); otherwise the user's answer. YES saves the configuration to its
        /// ICF file (asking for one when it was not read from an ICF), and that save ends with
        /// EndOperationEvent; CANCEL also when the file dialog is cancelled.
        /// </summary>
        public static Constants.UserOptions SaveIfConfigModified()
        {
            if (GlobalVariables.CLIMode || !IsThereAnyConfigurationOpened())
                return Constants.UserOptions.NONE;

            if (!Checksum.IsActiveConfigurationModified() && GlobalVariables.ChkOriginSCL == GlobalVariables.ChkFinalSCL)
                return Constants.UserOptions.NONE;

            Cursor cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            MessageBoxResult answer = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                UITextLookupConverter.Traduccion("CurrentConfModified") + Constants.NewLineString + UITextLookupConverter.Traduccion("QuerySaveChanges"),
                UITextLookupConverter.Traduccion("Question"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            Mouse.OverrideCursor = cursor;

            switch (answer)
            {
                case MessageBoxResult.Yes:
                    string fileName = ICF_Data.props.ProjectFileName;
                    if (string.IsNullOrEmpty(fileName) || CheckFile.GetTypeFromFileName(fileName) != Constants.fileType.ICF)
                    {
                        var dialog = new Microsoft.Win32.SaveFileDialog { Filter = Constants.DialgoFileFormats_ICF, DefaultExt = ".icf" };
                        if (dialog.ShowDialog() != true)
                            return Constants.UserOptions.CANCEL;
                        fileName = dialog.FileName;
                    }
                    SaveICFFileCompressedAsCommand(fileName, true, true);
                    return Constants.UserOptions.YES;
                case MessageBoxResult.No:
                    return Constants.UserOptions.NO;
                default:
                    return Constants.UserOptions.CANCEL;
            }
        }

        /// <summary>
        /// Asks for a model (NewProjectNS) and takes its IED from the model's IDF profile: added to
        /// the open configuration when append is set and one is open, otherwise as a new
        /// configuration, which has no file until it is saved.
        /// </summary>
        public static void NewProjectFile(bool append)
        {
            NewProjectNS selection = null;
            if (DisplayAndSelectIEDFamily(ref selection, false) != true)
                return;

            string idfFile = Constants.UseInstallableModelsMode ? selection.IDFFullFileNameAndPath : selection.IDFPath + selection.IDF;
            if (string.IsNullOrEmpty(idfFile) || !File.Exists(idfFile))
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("WarningIDFFileDoesntExists") + ": " + idfFile);
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (append && IsThereAnyConfigurationOpened())
                {
                    SolutionFunctions.AppendIEDsFromICFIDF(idfFile);
                }
                else
                {
                    CYMEMEXFileMngr.DeleteExtrasFolderContent();
                    if (ICF_Data.LoadFileFromPath(idfFile))
                    {
                        // The profile is only the source: saving must not overwrite it.
                        ICF_Data.props.ProjectFileName = string.Empty;
                        foreach (IED ied in DataSource.ICF.IEDs)
                        {
                            ProfilesFunctions.InitializeSCLDataIfModelIs61850(ied);
                        }
                        Checksum.IsActiveConfigurationModified();
                        GlobalVariables.ChkOriginSCL = GlobalVariables.ChkFinalSCL;
                        EventAggregator.GetEvent<OpenFileEvent>().Publish(string.Empty);
                        if (DataSource.ICF.IEDs.Any())
                            DataSource.ICF.IEDs[0].SelectMe();
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Shows the model selection window. flgImport shows the file box of the import mode;
        /// checkICD accepts only models whose ICD file is installed. The window is handed back so
        /// the caller reads the chosen model and its files.
        /// </summary>
        public static bool? DisplayAndSelectIEDFamily(ref NewProjectNS selection, bool flgImport, bool checkICD = false)
        {
            Cursor cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            selection = new NewProjectNS(UITextLookupConverter.Traduccion("SelectModel"), UITextLookupConverter.Traduccion("Model"), flgImport, checkICD);
            bool? result = selection.ShowDialog();
            Mouse.OverrideCursor = cursor;
            return result;
        }

        #endregion

        #region IEDs

        /// <summary>One question for all the IEDs about to be deleted; always yes on the command line.</summary>
        public static bool ConfirmDeleteIEDs()
        {
            if (GlobalVariables.CLIMode)
                return true;
            return Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryDeleteIEDs"),
                UITextLookupConverter.Traduccion("Question"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Takes the IED out of the open configuration and of its communications page. With
        /// sendEvent the other modules are told at once; callers deleting several IEDs pass false
        /// and tell them once with UpdateSIPCO_CommsPageAndSendEvent.
        /// </summary>
        public static void DeleteIED(IED ied, bool sendEvent = true)
        {
            ICFModel icf = DataSource.ICF;
            if (ied == null || icf == null || !icf.IEDs.Contains(ied))
                return;

            CommsMngr.RemoveIED_FromComsPage(icf, ied);
            icf.IEDs.Remove(ied);
            icf.ResetChildren();
            icf.savingToFileIsPending = true;

            if (icf.SelectedIED == ied)
            {
                icf.SelectedIED = null;
                if (icf.IEDs.Any())
                    icf.IEDs[0].SelectMe();
            }

            if (sendEvent)
                UpdateSIPCO_CommsPageAndSendEvent(new List<IED> { ied });
        }

        /// <summary>
        /// Tells the HMI editor that these IEDs are gone (DeleteIEDAtComsEvent, their ids one a
        /// line) and has it redraw the SIPCO and communications pages.
        /// </summary>
        public static void UpdateSIPCO_CommsPageAndSendEvent(List<IED> ieds)
        {
            if (ieds == null || !ieds.Any())
                return;
            EventAggregator.GetEvent<DeleteIEDAtComsEvent>().Publish(string.Join("\n", ieds.Select(ied => ied.Id)));
            SVGManager.UpdateSIPCOGraph();
            SVGManager.UpdateCommsGraph();
        }

        #endregion

        #region Save ICF

        /// <summary>
        /// Writes the configuration to fileName in the compressed ICF container, with the images its
        /// HMI uses, after storing the checksum of each IED. False when it could not be written.
        /// </summary>
        public static bool SaveICF2CompressedFile(ICFModel icf, string fileName)
        {
            try
            {
                Checksum.SetupAllCheksums(icf);

                byte[] xml;
                using (var stream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                    {
                        DataSource.SaveICFNode(writer, icf);
                        writer.Flush();
                        xml = stream.ToArray();
                    }
                }

                var usedImageFiles = new List<string>();
                SVGManager.GetUsedImageFiles(icf, usedImageFiles);
                Directory.CreateDirectory(GlobalVariables.IToolConfigTempFolderPath);
                byte[] container = Compressor.GetCompressedBufferAndImageList(xml, GlobalVariables.IToolConfigTempFolderPath, usedImageFiles);
                if (container == null)
                    return false;

                string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(fileName, container);
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SaveICF2CompressedFile - Exception : " + e.Message + " (" + fileName + ")");
                return false;
            }
        }

        /// <summary>
        /// Save as: writes the configuration (icf, or the open one) to fileName, which becomes the
        /// configuration's file. Without overwrite an existing file is kept if the user wants it
        /// (the copy gets a time stamp). notifyEnd publishes EndOperationEvent with the result.
        /// </summary>
        public static bool SaveICFFileCompressedAsCommand(string fileName, bool overwrite, bool notifyEnd, ICFModel icf = null)
        {
            icf = icf ?? DataSource.ICF;
            bool saved = false;
            if (icf != null && !string.IsNullOrEmpty(fileName))
            {
                Cursor cursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                if (!overwrite)
                    fileName = FileDialogs.CheckPathAndChangeFileName(fileName);

                saved = SaveICF2CompressedFile(icf, fileName);
                if (saved && icf == DataSource.ICF)
                {
                    icf.savingToFileIsPending = false;
                    Checksum.IsActiveConfigurationModified();
                    GlobalVariables.ChkOriginSCL = GlobalVariables.ChkFinalSCL;
                    ICF_Data.props.ProjectFileName = fileName;
                    LastOpeningConfigs.ManageNewLastOpenedConfig(fileName);
                }
                Mouse.OverrideCursor = cursor;
            }

            ReportSave(saved, fileName);
            if (notifyEnd)
                NotifyEnd(saved, FormatICF);
            return saved;
        }

        /// <summary>
        /// Writes one IED, with the configuration's header and stereotypes, as an ICF file, and
        /// publishes EndOperationEvent with the result. The open configuration stays unsaved.
        /// </summary>
        public static bool SaveIED2ICFFile(IED ied, string fileName, bool showResultWindow = true)
        {
            ICFModel icf = DataSource.ICF;
            bool saved = false;
            if (ied != null && icf != null)
            {
                icf.UpdateChecksumWithoutSaving();
                var single = new ICFModel
                {
                    Name = icf.Name,
                    Header = icf.Header,
                    Stereotypes = icf.Stereotypes,
                    IEDWizard = icf.IEDWizard,
                    IEDs = new System.Collections.ObjectModel.ObservableCollection<IED> { ied }
                };
                saved = SaveICF2CompressedFile(single, fileName);
            }

            if (showResultWindow)
                ReportSave(saved, fileName);
            else
                CentralConsoleAndErrorManager.ToConsoleTimeStamp(UITextLookupConverter.Traduccion(saved ? "FileSavedSuccessfully" : "BuildingError") + " " + fileName);
            NotifyEnd(saved, FormatICF);
            return saved;
        }

        #endregion

        #region Save CID / TCF

        /// <summary>
        /// Has the LogicBuild module write the IED's CID file (its result comes with
        /// EndOperationEvent, file type "CID"). False when the IED's profile has no CID format; then
        /// notifyFailure still publishes a failed EndOperationEvent, for callers waiting for one.
        /// </summary>
        public static bool SaveIED2CIDFile(IED ied, string fileNameCID, bool showResultWindow = true, bool overwrite = false, bool notifyFailure = false)
        {
            _Format format = GetExportFormat(ied, FormatCID);
            if (format == null || string.IsNullOrEmpty(fileNameCID))
            {
                ReportUnsupported(FormatCID);
                if (notifyFailure)
                    NotifyEnd(false, FormatCID);
                return false;
            }

            if (!overwrite)
                fileNameCID = FileDialogs.CheckPathAndChangeFileName(fileNameCID);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileNameCID)));
            Export(ied, fileNameCID, format, showResultWindow);
            return true;
        }

        /// <summary>
        /// Builds the IED's TCF: its CID and, with includeDPF, its device preferences (the file
        /// fileNameDPF when given, else built from the IED when its profile has the DPF format) are
        /// written to the TCF folder and packed by TCFFunctions.CreateTCF. The result comes with
        /// EndOperationEvent (file type "TCF"); validate checks the packed files first (CID against
        /// the SCL schema, DPF against Constants.DPFSchemaPath); finishCLIMode ends the command-line
        /// run with the result (0 or CANNOTCREATETCF). False when the build could not be started;
        /// then notifyFailure still publishes a failed EndOperationEvent.
        /// </summary>
        public static bool SaveIED2TCFFile(IED ied, string fileNameTCF, bool overwrite = false, bool includeDPF = true, string fileNameDPF = null,
            bool showResultWindow = false, bool validate = true, bool finishCLIMode = false, bool notifyFailure = false)
        {
            _Format formatCID = GetExportFormat(ied, FormatCID);
            if (formatCID == null || string.IsNullOrEmpty(fileNameTCF))
            {
                ReportUnsupported(FormatCID);
                if (notifyFailure)
                    NotifyEnd(false, FormatTCF);
                return false;
            }

            if (!overwrite)
                fileNameTCF = FileDialogs.CheckPathAndChangeFileName(fileNameTCF);

            var job = new TCFSaveJob(ied, fileNameTCF, showResultWindow, validate, finishCLIMode);
            // Read before the TCF folder is cleared: the DPF given may be the one staged there
            // from the TCF being updated.
            byte[] dpf = includeDPF && !string.IsNullOrEmpty(fileNameDPF) && File.Exists(fileNameDPF) ? File.ReadAllBytes(fileNameDPF) : null;
            Directory.CreateDirectory(GlobalVariables.LocalAppDataTcfFolder);
            TCFFunctions.DeleteFilesIncludedInTCF(fileNameTCF);

            if (dpf != null)
            {
                File.WriteAllBytes(job.StagedDPF, dpf);
            }
            else if (includeDPF && ied.DevicePreferences != null)
            {
                job.FormatDPF = GetExportFormat(ied, Constants.DPF);
            }

            job.Start(formatCID);
            return true;
        }

        /// <summary>
        /// A TCF being built: the CID export, then the DPF export if one is due, then the packing.
        /// Each step starts when the LogicBuild module reports the end of the previous one.
        /// </summary>
        private class TCFSaveJob
        {
            private readonly IED ied;
            private readonly string fileNameTCF;
            private readonly bool showResultWindow;
            private readonly bool validate;
            private readonly bool finishCLIMode;
            private string waitingFor;
            private string waitingInfo;
            private bool requesting;

            public TCFSaveJob(IED ied, string fileNameTCF, bool showResultWindow, bool validate, bool finishCLIMode)
            {
                this.ied = ied;
                this.fileNameTCF = fileNameTCF;
                this.showResultWindow = showResultWindow;
                this.validate = validate;
                this.finishCLIMode = finishCLIMode;
                string baseName = string.Empty, ext = string.Empty;
                CYMEMEX_Path.SplitExtensionFromFilename(fileNameTCF, ref baseName, ref ext);
                StagedCID = GlobalVariables.LocalAppDataTcfFolder + baseName + Constants.DialogFileExt_CID;
                StagedDPF = GlobalVariables.LocalAppDataTcfFolder + baseName + Constants.DevicePreferencesExtension;
            }

            public string StagedCID { get; private set; }
            public string StagedDPF { get; private set; }
            public _Format FormatDPF { get; set; }

            public void Start(_Format formatCID)
            {
                // Kept alive by the subscription itself until the last step ends.
                EventAggregator.GetEvent<EndOperationEvent>().Subscribe(OnStepEnd, ThreadOption.PublisherThread, true);
                Request(FormatCID, StagedCID, formatCID, string.Empty);
            }

            /// <summary>
            /// A step ends with its file type and its TypeInfo (the DPF element's id). An export that
            /// LogicBuild refuses ends while it is asked for, without a file type; imports end without
            /// one too, so such an end is the step's only then.
            /// </summary>
            private void Request(string step, string fileName, _Format format, string typeInfo)
            {
                waitingFor = step;
                waitingInfo = typeInfo ?? string.Empty;
                requesting = true;
                Export(ied, fileName, format, false, waitingInfo);
                requesting = false;
            }

            private void OnStepEnd(ResultOpInfo result)
            {
                if (string.IsNullOrEmpty(result.fileType) ? !requesting : result.fileType != waitingFor || result.TypeInfo != waitingInfo)
                    return;

                if (result.success && waitingFor == FormatCID && FormatDPF != null)
                {
                    Request(Constants.DPF, StagedDPF, FormatDPF, ied.DevicePreferences.Id);
                    return;
                }

                EventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OnStepEnd);
                Finish(result.success);
            }

            private void Finish(bool built)
            {
                bool saved = built && File.Exists(StagedCID) && (!validate || IsValid()) && TCFFunctions.CreateTCF(fileNameTCF, ied);
                TCFFunctions.DeleteFilesIncludedInTCF(fileNameTCF);

                if (!GlobalVariables.CLIMode)
                    Mouse.OverrideCursor = null;
                if (showResultWindow)
                    ReportSave(saved, fileNameTCF);
                else
                    CentralConsoleAndErrorManager.ToConsoleTimeStamp(UITextLookupConverter.Traduccion(saved ? "FileSavedSuccessfully" : "BuildingError") + " " + fileNameTCF);

                NotifyEnd(saved, FormatTCF);
                if (finishCLIMode && GlobalVariables.CLIMode)
                {
                    if (!saved)
                        CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.CANNOTCREATETCF + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.CANNOTCREATETCF]));
                    EventAggregator.GetEvent<FinCLIModeEvent>().Publish(saved ? 0 : Constants.CANNOTCREATETCF);
                }
            }

            private bool IsValid()
            {
                if (!new CIDLoader.CIDFileHandler(StagedCID).Validate())
                    return false;
                return !File.Exists(StagedDPF) || TCFFunctions.checkValid(StagedDPF, Constants.DPFSchemaPath,
                    UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.DPFValidationError]));
            }
        }

        #endregion

        #region Device preferences

        /// <summary>
        /// Has the LogicBuild module import a device preferences file (DPF) into devicePreferences,
        /// the devicePreferences element of ied. The end comes with EndOperationEvent.
        /// </summary>
        public static void CallImportDevicePreferenceEvent(IED ied, string fileNameDPF, DataUnit devicePreferences, bool showResultWindow = true)
        {
            LoadLogicBuild();
            // The import works on ied itself; without its profile LogicBuild reports the failure.
            string idfFile = ProfilesFunctions.GetIDFFile(ied.ModelType);
            var info = new ImportInfo
            {
                ConfigPath = fileNameDPF,
                IEDProfile = ied.ModelType,
                ImportType = "ImportTextFile",
                ImportSubType = Constants.DPF,
                dataImport = File.Exists(idfFile) ? new DataImport(idfFile) { IED = ied } : null,
                dataUnit = devicePreferences,
                relatedSCL = ied.RelatedSCL,
                ShowResultWindow = showResultWindow
            };
            EventAggregator.GetEvent<ImportConfigEvent>().Publish(info);
        }

        #endregion

        #region Helpers

        private static _Format GetExportFormat(IED ied, string name)
        {
            return ied?.Header?.SupportedExportFormats?.Formats?.FirstOrDefault(f => f.Name == name);
        }

        private static void Export(IED ied, string fileName, _Format format, bool showResultWindow, string typeInfo = "")
        {
            LoadLogicBuild();
            EventAggregator.GetEvent<ExportConfigEvent>().Publish(new ExportInfo
            {
                UnIED = ied,
                RutaDest = fileName,
                FormatoExport = format.Name,
                Template = format.Template,
                ShowResultWindow = showResultWindow,
                TypeInfo = typeInfo ?? string.Empty
            });
        }

        private static void LoadLogicBuild()
        {
            UnitySingleton.Container.Resolve<IModuleManager>().LoadModule(LogicBuildModule);
        }

        private static void NotifyEnd(bool success, string fileType)
        {
            EventAggregator.GetEvent<EndOperationEvent>().Publish(new ResultOpInfo { success = success, fileType = fileType });
        }

        private static void ReportSave(bool saved, string fileName)
        {
            string message = UITextLookupConverter.Traduccion(saved ? "FileSavedSuccessfully" : "FileSaveFAILED") + " " + fileName;
            CentralConsoleAndErrorManager.ToConsoleTimeStamp(message);
            if (!GlobalVariables.CLIMode)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, message, "", MessageBoxButton.OK,
                    saved ? MessageBoxImage.Asterisk : MessageBoxImage.Exclamation);
            }
        }

        private static void ReportUnsupported(string format)
        {
            string message = UITextLookupConverter.Traduccion("UnableToExportConfig") + Constants.NewLineString + format + ": " + UITextLookupConverter.Traduccion("UnSupportedFormat");
            if (GlobalVariables.CLIMode)
                CentralConsoleAndErrorManager.AddErrorCLIMode(message);
            else
                CentralConsoleAndErrorManager.ThrowError(message);
        }

        #endregion
    }
}
