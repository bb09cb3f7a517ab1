using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ConfigToolCommons;
using IEDFeatures.ViewModels;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using SaveConfigFiles.ViewModels;
using SaveConfigFiles.Views;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using MainViewModel = SaveConfigFiles.ViewModels.MainViewModel;


namespace SaveConfigFiles
{
    /// <summary>
    /// Prism loads this module by name; the constructor subscribes to SaveConfigFilesEvent, so the
    /// dialog opens only when that event is published.
    /// </summary>
    [Module(ModuleName = "SaveConfigFiles")]
    public class SaveConfigFilesModule : IModule
    {
        #region Fields
        private MainViewModel mainViewModel;
        private ConfigFilesVM currentConfigFile;
        #endregion //Fields

        #region Constructors
        public SaveConfigFilesModule()
        {
            // Resolves from the shared Unity container rather than by injection, and stores the
            // result in a static field that the static Generate and CallExportEvent also use.
            EventAggregator = UnityContainerExtensions.Resolve<IEventAggregator>(Cymemex.Common.Infrastructure.DependencyInjection.UnitySingleton.Container);
            // All subscribers receive events in the UI thread. Typical UI thread operations include changes of properties that are data bound to UI elements.
            EventAggregator.GetEvent<SaveConfigFilesEvent>().Subscribe(Launch, ThreadOption.UIThread, true);
        }

        #endregion //Constructors

        #region Properties

        public static IModuleManager ModuleManager;
        public static IEventAggregator EventAggregator;
        #endregion //Properties


        #region Methods

        /// <summary>
        /// Handler for EndOperationEvent: logs the file just written, then starts the next one, so
        /// files are written one at a time, each after the previous export reports its end.
        /// </summary>
        private void SaveConfigFile(ResultOpInfo resInfo)
        {
            string msg = string.Empty;
            string parentFolder = string.Empty;


            //antes de continuar, registra el resultado en el log
            if (currentConfigFile != null)
            {
                // Marked compiled even when resInfo reports failure, so the next search skips this
                // file instead of retrying it forever.
                currentConfigFile.IsCompiled = true;
                // The project-wide ALLICF entry has no Parent, so its path in the log has no
                // device subfolder.
                if(currentConfigFile.Parent!=null)
                    parentFolder = currentConfigFile.Parent.Desc + "\\";
                if (resInfo.success)
                    msg = Translation.UITextLookupConverter.Traduccion("BuildingOk") + " " + mainViewModel.DestinationPath + "\\" + parentFolder + currentConfigFile.FileName + "." + currentConfigFile.Ext;
                else
                    msg = Translation.UITextLookupConverter.Traduccion("BuildingError") + " " + mainViewModel.DestinationPath + "\\" + parentFolder + currentConfigFile.FileName + "." + currentConfigFile.Ext;

                AddToLog(msg);
            }


            //localiza el siguiente elemento de la lista de ficheros de configuración a construir
            currentConfigFile = mainViewModel.IEDList.Where(eq => eq != null).SelectMany(fs => fs.ConfigFiles.Where(f => !string.IsNullOrEmpty(f.FileName)
                                                                                                    && !f.IsCompiled
                                                                                                    && !f.IsCompiledError
                                                                    )).FirstOrDefault();

            // The search looks only at per-device files; the project-wide entry in
            // mainViewModel.ConfigFiles is written only when it comes first in Launch.
            if (currentConfigFile != null)
            {
                //destination path by default are set on library ResourceLibrary
                string destinationPath = mainViewModel.DestinationPath + '\\';

                //Only Create a new folder when the IED ist not ALLICF. This IED handle a ALLICF for the current project
                if (currentConfigFile.Type!=Consts.ALLICF && mainViewModel.IEDList.Count > 1)
                {
                    // With more than one device, each device's files go to a subfolder named after
                    // its Desc; with a single device they go straight into DestinationPath.
                    destinationPath =  destinationPath + currentConfigFile.Ied.Desc + "\\";
                }


                //si no se subscribió antes para procesar el evento EndOperation, lo hace ahora
                if (!EventAggregator.GetEvent<EndOperationEvent>().Contains(SaveConfigFile))
                {
                    //subscribe to next Event when all files are compiled
                    EventAggregator.GetEvent<EndOperationEvent>().Subscribe(SaveConfigFile);
                }

                //Start to generate the current element
                Generate(currentConfigFile.Ied, currentConfigFile.Type, destinationPath, currentConfigFile.FileName);

            }
            else
            {
                //Esto no debería ser necesario, pero por si acaso, nos desapuntamos del evento
                EventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(SaveConfigFile);

                //disparar el aviso de resumen de operaciones
                Window window = new VentAvisoImport(Translation.UITextLookupConverter.Traduccion("MsgExcelExportResults"), results);
                // The summary is built from the static results list, which is never cleared, so a
                // second run in the same session also shows the lines from earlier runs.
                window.Owner = GlobalVariables.MainWindow;
                window.Width = window.MinWidth = SystemParameters.PrimaryScreenWidth - 200;
                window.ShowDialog();
                //finished
            }


        }
        /// <summary>
        /// Creates the folder if needed, then writes one file of the given type. Returns false only
        /// for an unknown type; export success is reported later through EndOperationEvent.
        /// </summary>
        public static bool Generate(IED ied, string configFileType, string destinationPath, string fileName)
        {
            if (!Directory.Exists(destinationPath)) {
                Directory.CreateDirectory(destinationPath);
            }


            switch (configFileType)
            {
                case Consts.CID:
                    // The file name is destinationPath + fileName + ".CID", so destinationPath
                    // must already end in a backslash.
                    GlobalCommands.SaveIED2CIDFile(ied, destinationPath + fileName + ".CID", false,true,true);

                    break;

                case Consts.ICF:
                    GlobalCommands.SaveIED2ICFFile(ied, destinationPath + fileName + ".ICF", false);

                    break;

                case Consts.ALLICF:
                    // Single throws unless exactly one ConfigInfo group and one configName
                    // attribute exist; configName is not used afterwards.
                    string configName = DataSource.ICF.Header.Info.getAllChildren.OfType<Group>().Single(grp => grp.Name == "ConfigInfo").getAllChildren.OfType<Attrib>().Single(at=> at.Id != null && at.Id == "configName").Value?.ToString() ?? string.Empty;
                    GlobalCommands.SaveICFFileCompressedAsCommand(destinationPath + fileName + ".ICF", true, true, null);

                    break;

                case Consts.CPT:
                    // Single throws if the device does not list exactly one CPT export format.
                    _Format formato = ied.Header.SupportedExportFormats.Formats.Single(f => f.Name == "CPT");

                    CallExportEvent(ied, destinationPath + fileName + ".CPT", formato);

                    break;

                case Consts.DPF:
                    string iEDTypeInfo = null;
                    DataUnit pref = ied.DevicePreferences;
                    if (pref != null) iEDTypeInfo = pref.Id;

                    _Format dpfFormat = ied.Header.SupportedExportFormats.Formats.Single(f => f.Name == "DPF");

                    // DPF output is written with the .XML extension, not .DPF; LRBAC below does
                    // the same.
                    CallExportEvent(ied, destinationPath + fileName + ".XML", dpfFormat, iEDTypeInfo);

                    break;

                case Consts.LRBAC:
                    iEDTypeInfo = null;
                    pref = ied.DevicePreferences;
                    if (pref != null)
                    {
                        // SingleOrDefault returns null when no LRBAC child exists, and
                        // iEDTypeInfo then stays null.
                        var LRBACPref = pref.GetAllChildrenDeep().SingleOrDefault(it=> it.Id=="LRBAC");
                        iEDTypeInfo = LRBACPref?.Id;
                    }

                    _Format LRBACFormat = ied.Header.SupportedExportFormats.Formats.Single(f => f.Name == "LRBAC");

                    CallExportEvent(ied, destinationPath + fileName + ".XML", LRBACFormat, iEDTypeInfo);

                    break;

                default:
                    return false;

            }

            return true;

        }

        /// <summary>
        /// The export runs through ExportConfigEvent with its result window suppressed, so the only
        /// per-file feedback is the log line written in SaveConfigFile.
        /// </summary>
        private static void CallExportEvent(IED ied, string localPath, _Format format, string typeInfo = null)
        {

            ExportInfo infoExp = new ExportInfo();
            infoExp.FormatoExport = format.Name;
            infoExp.RutaDest = localPath;
            infoExp.UnIED = ied;
            infoExp.Template = format.Template;
            infoExp.ShowResultWindow = false;
            if (typeInfo != null) infoExp.TypeInfo = typeInfo;

            EventAggregator.GetEvent<ExportConfigEvent>().Publish(infoExp);
        }

        /// <summary>
        /// Static, so it is shared by every instance and lasts for the whole process.
        /// </summary>
        private static List<string> results = new List<string>();
        /// <summary>
        /// Returns a list with all appended lines
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static List<string> AddToLog(string msg)
        {
            results.Add(msg);
            return results;
        }


        /// <summary>
        /// Opens the dialog and, when confirmed, writes the first file; each later file is started
        /// from SaveConfigFile once the previous one ends.
        /// </summary>
        private void Launch(object obj)
        {
            mainViewModel = new MainViewModel();            
            MainView mainView = new MainView(mainViewModel);

            bool? dialogResult = mainView.ShowDialog();


            if (dialogResult == true)
            {
                // Stops here when FileDialogs.TestEmptyDirectory returns false for the
                // destination.
                if(!FileDialogs.TestEmptyDirectory(mainViewModel.DestinationPath)) return;

                //se predeterminan los elementos a compilar, de forma individual o como un único fichero de proyecto
                currentConfigFile = mainViewModel.ConfigFiles.Concat(mainViewModel.IEDList.Where(eq => eq != null).SelectMany(fs => fs.ConfigFiles.Where(f => !string.IsNullOrEmpty(f.FileName)
                                                                                                                                                            && !f.IsCompiled 
                                                                                                                                                            && !f.IsCompiledError
                                                                                                                            )
                                                                                               )
                                    ).FirstOrDefault();

                // The project-wide ALLICF entry goes before the device files, so it is written
                // first when it exists.
                if (currentConfigFile != null)
                {
                    //la subscripción a EndOperation se evalúa en cada iteración de una compilación. si ya se ha evaluado, no se evalúa de nuevo
                    if (!EventAggregator.GetEvent<EndOperationEvent>().Contains(SaveConfigFile))
                    {
                        //subscribe to next Event when all files are compiled
                        EventAggregator.GetEvent<EndOperationEvent>().Subscribe(SaveConfigFile);
                    }

                    //destination path by default are set on library ResourceLibrary
                    string destinationPath = mainViewModel.DestinationPath + '\\';

                    //Only Create a new folder when the IED ist not ALLICF. This IED handle a ALLICF for the current project
                    if (currentConfigFile.Type != Consts.ALLICF && mainViewModel.IEDList.Count > 1)
                    {
                        destinationPath = destinationPath + currentConfigFile.Ied.Desc + "\\";
                    }

                    Generate(currentConfigFile.Ied, currentConfigFile.Type, destinationPath, currentConfigFile.FileName);
                }
            }
        }



        #endregion //Methods

        #region IModule Members

        public void Initialize()
        {
        }

        #endregion
    }
}
