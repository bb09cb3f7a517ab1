/*
 * Imports configuration files into the tool's IED model and reports whether each import succeeded.
 * ImportCFP chooses a path from the import subtype. Subtype "I" loads the data through FileCPT,
 * patches command-origin masks, then syncs the IED with its SCL data. Subtype "Z" builds the IED
 * from the profile's IDF and attaches an SCL. It then extracts the CFG_MINOLIO database into temp
 * folders and restores it through a COM object. Finally it publishes ImportConfigEvent so a
 * subscriber in the LogicBuild module can finish the import. Both paths share ErrorList,
 * FlagEditMode and the services that Initialize resolves, so Initialize must run first.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.CentralError;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.DependencyInjection;
using System.IO;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Services.Compression;

namespace CYMEMEX.ConfigTool.CFPImporter
{
    /// <summary>
    /// Prism discovers the class as a module named "CFPImporter" and calls Initialize when it loads
    /// the module.
    /// </summary>
    [Module(ModuleName = "CFPImporter")]
    public class ImportCFPclass: IModule
    {
        /// <summary>
        /// Resolved in Initialize and used by the "Z" path to publish ImportConfigEvent once the
        /// database has been restored.
        /// </summary>
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Resolved in Initialize and used by the "Z" path to load the LogicBuild module before the
        /// event is published.
        /// </summary>
        private IModuleManager moduleManager;

        /// <summary>
        /// Replaced with a new list at the start of every "I" import, so it holds the messages from
        /// the latest one only. After a CID-family sync it points to SyncIEDWithCID.ErrorList, and
        /// a failed import appends one translated message.
        /// </summary>
        public List<string> ErrorList;

        //Inicializa el módulo
        public void Initialize()
        {
                // Both services come from the shared Unity container. Calls that reach the "Z"
                // path before this point would find the fields null.
                eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
                moduleManager = UnitySingleton.Container.Resolve<IModuleManager>();

                //Exponemos esta de clase, global a la aplicación
                ImportCFPclass.CFPImporter = this;
        }

        /// <summary>
        /// Set by Initialize to the instance being initialized, which exposes this importer across
        /// the application.
        /// </summary>
        public static ImportCFPclass CFPImporter { get; set; }

        public void ImportCPT(String configPath)
        {
            // Passes the path straight to FileCPT.InsertaCPT, without the subtype dispatch or
            // error handling that ImportCFP adds.
            FileCPT.InsertaCPT(configPath);
        }

        public bool ImportCFP(String cfpFile, String iedProfile, SCL scl, String sourceFile,
            Constants.fileType fileType, 
            String subType, 
            String cymemexNSprefixInSCL)
        {
            // Packs the loose arguments into an ImportInfo. ImportType is always "ImportTextFile",
            // and subType later selects the import path.
            var importInfo = new Cymemex.Common.ResourceLibrary.ImportInfo();
            importInfo.ConfigPath = cfpFile;
            importInfo.IEDProfile = iedProfile;
            importInfo.ImportType = "ImportTextFile";
            importInfo.ImportSubType = subType;
            importInfo.CIDsourceFile = sourceFile;
            importInfo.relatedSCL = scl;
            importInfo.importingFileExtension = fileType;
            importInfo.cymemexNSPrefixCID = cymemexNSprefixInSCL;
            return ImportCFP(importInfo);
        }

        /// <summary>
        /// Método principal para importar configuraciones
        /// </summary>
        public Boolean ImportCFP(ImportInfo CFPInfo)
        {
            try
            {
                // String.Compare here is case-sensitive, so only an exact "I" or "Z" is accepted.
                // A null subtype compares unequal to both and falls through to the unknown-subtype
                // error below.
                if (String.Compare(CFPInfo.ImportSubType, "I") == 0)
                {
                    return ImportCFP_IToolFormat(CFPInfo);
                }
                else
                {
                    if (String.Compare(CFPInfo.ImportSubType, "Z") == 0)
                    {
                        return ImportCFP_IxnebexComPlusFormat(CFPInfo);
                    }
                }                
            }
            catch(Exception ex)
            {
                // Message boxes are skipped in CLI mode because no main window exists to own them.
                if (!GlobalVariables.CLIMode)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, ex.Message);
                }
            }
            // Reached when the subtype is neither "I" nor "Z", and also after an exception from
            // either path has been caught above.
            CentralConsoleAndErrorManager.ThrowErrorDeveloper("ImportCFP - unknown file subtype");


            return false;
        }
        //rev2.8.6
        public bool FlagEditMode = true;

        /// <summary>
        /// Incorpora operadores con valor 9-Origin not checked y que no tienen el CmdOrigins
        /// Debido a que era un error
        /// 29/09/2021 - Se parcheará este resultado en este punto, para que sucia todo el código mismo, tán sólo los nuevos valores a las configuraciones las importaciones
        /// </summary>
        /// <param name="ied"></param>
        private static void CheckOrigins(IED ied)
        {
            try
            {
                // Each reference string is resolved against the IED. If either target is missing
                // or has a different type, the method returns without changing anything.
                string szCmdOrigins = "%$.Features.CmdOrigins%";
                string szCmdMask = "%$.Resources.DigCmds%";
                var origins = DataOperators.GetReferencedElement(szCmdOrigins, ied) as Group;
                if (origins == null) return;
                // The number of attributes in the CmdOrigins group is the length that each
                // CmdOriginsMask list is compared with.
                int OriginsNumber = origins.Attributes.Count();
                var mask = DataOperators.GetReferencedElement(szCmdMask, ied) as ReferenceGroup;
                if (mask == null) return;
                // Searches the whole DigCmds subtree, so every CmdOriginsMask list at any depth is
                // checked.
                var allMasksCmdOrigins = mask.GetAllChildrenDeep().OfType<DynamicListComplexAttrib>()
                    .Where((lst) => { return lst.Name == "CmdOriginsMask"; }).ToList();

                if (allMasksCmdOrigins == null) return;
                foreach (var cmdOri in allMasksCmdOrigins)
                {
                    // Each short list gets exactly one entry, not enough entries to reach the
                    // count. With 5 origins, a list of 3 entries grows to 4, and its new entry's
                    // first attribute is set to the "9-Origin not checked" value.
                    if (cmdOri.ComplexAttributes.Count() < OriginsNumber)
                    {
                        (DataOperators.AddDataUnit(cmdOri, "tCmdOriginMask_NPCP") as ComplexAttrib).Attributes[0]._value = "trl:9-Origin not checked";
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are only reported to the developer channel, so a failure here does not
                // stop the import that called it.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error checks origins " + ex.Message);
            }
        }

        private bool ImportCFP_IToolFormat(ImportInfo CFPInfo)
        {
            // Starts as true and is overwritten by the sync result on the success path. The
            // failure path returns false regardless.
            Boolean synced = true;
            try
            {
                //rev4.81
                ErrorList = new List<string>();

                Mouse.OverrideCursor = Cursors.Wait;
                // Reference checks on data-unit removal are switched off for the whole import.
                // Every exit path below switches them back on, including the catch block.
                DataOperators.CheckReferencesOnRemoveDataUnitEnabled = false;
                DataImport CFPDataImported = null;
                // InsertaCFP fills CFPDataImported through the ref argument. The IED is only
                // touched when the call returns true.
                if (FileCPT.InsertaCFP(CFPInfo.ConfigPath, CFPInfo.IEDProfile, ref CFPDataImported, CFPInfo.relatedSCL as SCL))
                {
                    CFPDataImported.IED.CymemexNamespacePrefixSCL = CFPInfo.cymemexNSPrefixCID;
                    // Runs before syncing, so the sync already sees the patched origin masks.
                    CheckOrigins(CFPDataImported.IED);

                    switch (CFPInfo.importingFileExtension)
                    {
                        case fileType.cid:
                        case fileType.iid:
                        case fileType.icd:
                        case fileType.scd:
                            // For cid, iid, icd and scd sources, the IED is synced from the CID
                            // data. FlagEditMode is passed through to the sync call.
                            synced = SyncIEDWithCID.SyncIEDWithCIDData(CFPDataImported.IED, CFPInfo.importingFileExtension, FlagEditMode);

                            //rev4.81
                            ErrorList = SyncIEDWithCID.ErrorList;
                            break;
                        default:
                            // Every other extension takes the opposite direction and syncs the
                            // related SCL from the ICF data.
                            synced = SyncIEDWithCID.SyncCIDwithICFData(CFPDataImported.IED, CFPInfo.relatedSCL as SCL);
                            break;
                    }
                    // FlagEditMode acts as a one-call setting. It is reset to true after use here
                    // and on the failure path, so a caller must set it before each import.
                    FlagEditMode = true;

                    Mouse.OverrideCursor = null;
                    // Runs after the sync, so the identifier and name checks see the final IED.
                    DataOperators.CheckUniqueIEDIdentifierAndName(CFPDataImported.IED, CFPDataImported.IED.ICF);
                    GenericAppStatusInfo.Instance.ProgressBarVisibility = "Hidden";
                    // The project file name changes only when a source file was given. A null or
                    // empty value keeps the existing name.
                    if (!string.IsNullOrEmpty(CFPInfo.CIDsourceFile))
                    {
                        //rev4.1
                        ICF_Data.props.ProjectFileName = CFPInfo.CIDsourceFile;
                    }
                    DataOperators.CheckReferencesOnRemoveDataUnitEnabled = true;
                    // Returns the sync result, so the import can load and still report false when
                    // syncing fails.
                    return synced;
                }
                // Reached when InsertaCFP returns false. Control then drops to the failure
                // handling below.
                DataOperators.CheckReferencesOnRemoveDataUnitEnabled = true;               
            }
            catch (Exception ex)
            {

                DataOperators.CheckReferencesOnRemoveDataUnitEnabled = true;                
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Internal, "ImportCFP - error: " + ex.Message);
            }

            // The shared failure path clears the cursor, shows the error box when not in CLI mode
            // and FlagEditMode is set, appends to ErrorList and returns false.
            Mouse.OverrideCursor = null;

            if (!GlobalVariables.CLIMode)
            {
                if (FlagEditMode)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorLoadingCID"), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            //rev4.81
            ErrorList.Add(UITextLookupConverter.Traduccion("ErrorControlConfiguration"));

            FlagEditMode = true;
            return false;
        }


        private Boolean ImportCFP_IxnebexComPlusFormat(ImportInfo CFPInfo)
        {
            // The namespace prefix is null until CIDLoader fills it through its ref argument in
            // the cid/scd branch.
            String m_szMainDLLNamespacePrefixSCL = null;
            try
            {
                var idfPath = ProfilesFunctions.GetIDFFile(CFPInfo.IEDProfile);


                // The IED is built from the profile's IDF file rather than from the CFP file,
                // which is read later by GetCFPDatabase.
                DataImport di = new DataImport(idfPath, null, CFPInfo.CIDsourceFile);
                di.IED.CymemexNamespacePrefixSCL = m_szMainDLLNamespacePrefixSCL;


                // Saves the current AUTO_RELATEDELEMENTS value before forcing it to "false" for
                // the import. The null-IED branch below writes the saved value back.
                String optionOldValue = ApplicationOptionsManager.AppOptionsManager.GetOptionValue("AUTO_RELATEDELEMENTS");
                ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", "false");

                if (di.IED == null)
                {
                    ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", optionOldValue);
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ImportCFP - ImportaDatosPara_CFP - IED a partir de perfil nulo");
                    return false;
                }

                // The DataImport travels inside CFPInfo, which is the payload published with
                // ImportConfigEvent at the end.
                CFPInfo.dataImport = di;
                DataOperators.SetHierarchy(di.IED.Parent as ICFModel);
                DataOperators.SetStereotypeModels(di.IED.Parent as ICFModel);

                // cid and scd imports relabel the subtype "CID" and load the profile's own ICD.
                // The caller's SCL is kept as backScl, and the loaded one becomes both scl and the
                // IED's RelatedSCL.
                if (CFPInfo.importingFileExtension == fileType.cid || CFPInfo.importingFileExtension == fileType.scd)
                {
                    CFPInfo.ImportSubType = "CID";
                    var icdPath = ProfilesFunctions.GetICDFile(CFPInfo.IEDProfile);

                    // A missing ICD file or a failed load is logged as an error, and the import
                    // carries on without replacing the SCL.
                    if (File.Exists(icdPath))
                    {
                        String m_szSystemXML = "";

                        SCL scl = CIDLoader.LoadCID(icdPath,
                            ref m_szSystemXML,
                            ref m_szMainDLLNamespacePrefixSCL);

                        if (scl != null)
                        {
                            di.backScl = CFPInfo.relatedSCL as SCL;
                            di.scl = scl;
                            (CFPInfo.dataImport as DataImport).IED.RelatedSCL = scl;
                            (CFPInfo.dataImport as DataImport).IED.CymemexNamespacePrefixSCL = m_szMainDLLNamespacePrefixSCL;
                        }
                        else
                            CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Import, "ImportCFP_IxnebexComPlusFormat - error loading ICF file <" + ProfilesFunctions.GetICDFile(CFPInfo.IEDProfile) + ">");

                    }
                    else
                        CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Import, "ImportCFP_IxnebexComPlusFormat - error. File <" + ProfilesFunctions.GetICDFile(CFPInfo.IEDProfile) + "> not found.");
                }
                else
                {
                    // Every other extension relabels the subtype "CFP" and uses the caller's SCL
                    // directly, with no back copy.
                    CFPInfo.ImportSubType = "CFP";
                    // En CID inyectaremos DataUnits de DATATYPE dentro del SCL de ddUnits que se engloban en DATATYPETEMPLATANS
                    (CFPInfo.dataImport as DataImport).backScl = null;
                    // The source name is trimmed and lower-cased before the check. For example,
                    // "Station.ICD " becomes "station.icd" and takes the InitializeCID branch; any
                    // other ending trims the SCL to the IED's minimum instances.
                    if (CFPInfo.relatedSCL != null)
                    {
                        (CFPInfo.dataImport as DataImport).scl = (SCL)CFPInfo.relatedSCL;
                        (CFPInfo.dataImport as DataImport).IED.CymemexNamespacePrefixSCL = CFPInfo.cymemexNSPrefixCID;

                        //rev2.6.2: Inyección para no incluir destino de referencias indefinidas
                        if (CFPInfo.CIDsourceFile != null && CFPInfo.CIDsourceFile.ToLower().Trim().EndsWith("icd"))
                            SyncIEDWithCID.InitializeCID(CFPInfo.relatedSCL as SCL, di.IED);
                        else
                            SyncIEDWithCID.RemoveExtraNodesFromCIDAccording2MinInstancesAtIED(CFPInfo.relatedSCL as SCL, di.IED);

                        (CFPInfo.dataImport as DataImport).IED.CymemexNamespacePrefixSCL = CFPInfo.cymemexNSPrefixCID;
                    }
                }
                // The CFP database must be extracted and restored before the event is raised. A
                // failure here ends the import without publishing.
                if (!GetCFPDatabase(CFPInfo.ConfigPath))
                    return false;

                // A LoadModule failure is handled separately so it can be reported by name and
                // stop the import before publishing.
                try
                {
                    //No hay necesidad de cargar el módulo, pero nos aseguramos sólo que esté disponible aquí que nos hace falta en el evento asociado su librería
                    moduleManager.LoadModule("LogicBuild");
                }
                catch (Exception ex)
                {

                    if (!GlobalVariables.CLIMode)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "Excepción al intentar cargar el módulo LogicBuild. " + ex.Message);
                    }
                    ex.GetBaseException();
                    return false;
                }

                // Returning true only means the payload was published. The rest of the import is
                // carried out by whichever subscriber handles ImportConfigEvent.
                eventAggregator.GetEvent<ImportConfigEvent>().Publish(CFPInfo);
            }
            catch (Exception ex)
            {
                // Every other exception on this path is reported as a failure to reach the
                // configuration database.
                CentralConsoleAndErrorManager.ThrowError("trl:Unable to connect to the database which contains the configuration to be imported " + ex.Message);
                return false;
            }
            return true;
        }

        private Boolean GetCFPDatabase(String CFP_Filename)
        {
            Byte[] configurationDataBase = new Byte[2000000];

            // Opening the file and finding the CFG_MINOLIO section must both succeed. A missing
            // section closes the file and returns false.
            if (!fileCFP.Abre(CFP_Filename))
                return false;

            // Revisa si la sección CFG_MINOLIO existe o no
            if (!fileCFP.BuscaSeccion("CFG_MINOLIO"))
            {
                if (!GlobalVariables.CLIMode)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MinolioInfoNotFound"), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                CentralConsoleAndErrorManager.ThrowError("trl:Unable to retrieve the configuration. trl:No CFG_MINOLIO section found");
                fileCFP.Cierra();
                return false;
            }

            // Obtenemos la bd
            configurationDataBase = fileCFP.LeeDatosEnHex();
            fileCFP.Cierra();
            // The section data is written to a fixed name in the local temp folder. File.Create
            // overwrites a file left by an earlier import.
            String tempDBCfileName = GlobalVariables.LocalAppDataTempFolder + "bdMinolio.zip";
            // Salvamos en un fichero temporal la bd
            FileStream fs = File.Create(tempDBCfileName);
            fs.Write(configurationDataBase, 0, configurationDataBase.Length);
            fs.Close();

            if (File.Exists(tempDBCfileName))
            {
                try
                {
                    // The Backup folder is deleted with its contents and recreated, so the unzip
                    // below starts from an empty folder.
                    if (Directory.Exists(GlobalVariables.PathTempDbfsConfigZlog + "Backup\\"))
                        Directory.Delete(GlobalVariables.PathTempDbfsConfigZlog + "Backup\\", true);

                    Directory.CreateDirectory(GlobalVariables.PathTempDbfsConfigZlog + "Backup\\");
                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.ThrowError("trl:Unable to retrieve the configuration. " + ex.Message);
                    return false;
                }

                // The archive's contents are unpacked into Backup, where RestoreBackup reads them
                // from under the same root.
                ZipUtils.UnZipFile(tempDBCfileName, GlobalVariables.PathTempDbfsConfigZlog + "\\Backup\\");

                // Creates the COM object from its ProgID. Passing true makes GetTypeFromProgID
                // throw when the ProgID is not registered, and the caller's outer catch handles
                // that.
                dynamic buildDDBBCOM = Activator.CreateInstance(Type.GetTypeFromProgID("importcfp.BuildDDBB", true));

                if (!Directory.Exists(GlobalVariables.PathTempDbfsConfigZlog + "dbfs\\"))
                    Directory.CreateDirectory(GlobalVariables.PathTempDbfsConfigZlog + "dbfs\\");

                // Copy from DataOutOfConfigTool to FreeTables
                DirectoryManagement.copyDirectory(Constants.PathConfigZlogFreetables, GlobalVariables.PathTempDbfsConfigZlog + "dbfs\\FreeTables", false);

                // Copy from DataOutOfConfigTool to Index
                DirectoryManagement.copyDirectory(Constants.PathConfigZlogIndex, GlobalVariables.PathTempDbfsConfigZlog + "dbfs\\Index\\", false);

                buildDDBBCOM.RestoreBackup(GlobalVariables.PathTempDbfsConfigZlog);
            }
            else
            {
                // Logged when the temporary zip could not be found after writing, in which case
                // the restore is skipped.
                CentralConsoleAndErrorManager.ThrowError("trl:Unable to retrieve the configuration. trl:bdMinolio not found");
            }

            return true;
        }

    }
}
