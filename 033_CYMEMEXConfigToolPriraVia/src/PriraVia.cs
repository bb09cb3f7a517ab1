/*
 * Hands the protection settings of a selected IED to the external program IxnebexComPlus.exe and
 * reads the returned settings back into the model. The constructor subscribes LaunchZIVercomplus
 * to section-view change events. For the "PriraVia" module that handler checks the tool and either
 * starts it bare or goes through LaunchZIVercomplusWithConfiguration. That method computes
 * checksums, builds an exchange CSV from the model CSV or from the element's external-file
 * description, exports a CFP file, starts the tool with a long argument list and applies any
 * return file afterwards. The static dictionaries csvSettingsDicco, privateSettingsDicco and
 * userSettingsDicco, keyed by acronym, are shared state. They are cleared, then filled while the
 * exchange file is written, and the Update* helpers later look settings up in them. Those helpers
 * convert each returned value between the ZP text format and the CID format and write it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Input;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;

using Microsoft.Practices.Unity;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;

using LogicBuildSpace;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.Services;
using System.Windows;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using System.Data;
using System.Diagnostics;
using Cymemex.Common.Infrastructure.Services.ExternalApplicationService;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Utils;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ICFDataManager.ModelsCID;
using static Cymemex.Common.ICFDataManager.Models.Setting;
using Cymemex.Common.ResourceLibrary.ConversionFunctions;
using ApplicationOptionsManager;
using Cymemex.Common.TracerScreen;

namespace CYMEMEX.ConfigTool.PriraVia
{
	[Module(ModuleName = "PriraVia", OnDemand = true)]
	public partial class PriraVia : IModule
	{
		#region Constructor
        /// <summary>
        /// Resolves the Prism event aggregator from the shared Unity container rather than by
        /// constructor injection, then registers the handler that does all of this module's work.
        /// </summary>
        public PriraVia()
            : base()
        {
            this.eventAggregator = Cymemex.Common.Infrastructure.DependencyInjection.UnitySingleton.Container.Resolve<IEventAggregator>();

            // PublisherThread runs the handler synchronously on the publishing thread, which the
            // handler needs because it changes the cursor and the main window. Passing true keeps
            // a strong reference, so this instance stays subscribed for as long as the aggregator
            // lives.
            this.eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Subscribe(LaunchZIVercomplus, ThreadOption.PublisherThread, true);
        }
		#endregion
		#region Overrides

       public  enum SettingTypeEnum
       {
           Protection,
           Private,
           User
       };

		/// <summary>
		/// Notifies the module that it has be loaded.
		/// </summary>
        public void Initialize()
        {
        }

		#endregion

		#region Private Methods

        /// <summary>
        /// Event handler. It shows a wait status, checks for the external tool and launches it.
        /// With no protection settings element selected, the tool is started with the language
        /// only. With an element selected, the tool is started with the full exchange files. Any
        /// detected problems are shown in a dialog, and the cursor, the status and the selection
        /// are always reset at the end.
        /// </summary>
        private void LaunchZIVercomplus(InfoSource entryInfo) 
        {
            string pathplus = string.Empty;
            // Each launch starts with parameter-revision updates switched on. The Update* helpers
            // and ModifyActiveTableIfNeeded read this shared flag before calling
            // CIDOperators.UpdateParamRev.
            updateParamRev = true;
            List<string> ixnebexComPlusErrors = new List<string>();

                // All three dictionaries are emptied first because the gathering methods add
                // entries with duplicate checks. Leftovers from an earlier launch or another IED
                // would otherwise be reported as duplicates or written into the new exchange file.
                csvSettingsDicco.Clear();
                privateSettingsDicco.Clear();
                userSettingsDicco.Clear();
                // The event goes to every module, so only events naming this module are handled;
                // other events still clear the dictionaries above.
                if (entryInfo.ModuleName == "PriraVia")
                {
                    // A null SelectedElement stays null after the cast and selects the bare launch
                    // below. An element of another type would throw InvalidCastException here.
                    ProtectionSettings protecSettings = (ProtectionSettings)entryInfo.SelectedElement;

                    Mouse.OverrideCursor = Cursors.Wait;
                    string languageName = Setting.GetZplusLanguageID();
                    Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.UpdateAppStatus("ZIVercomplus");
                    Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.UpdateBarVisibility("Visible");
                    // A result of 0 is the only case treated as success, and pathplus then holds
                    // the folder that IxnebexComPlus.exe is started from. Any other result leaves
                    // the reasons in ixnebexComPlusErrors.
                    if (Setting.CheckExistanceOfZIvercomplusAndVersion(out pathplus, ref ixnebexComPlusErrors,false) == 0)
                    {
                        Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.Reset();
                        if (protecSettings == null)
                        {
                            // The main window is minimised while the tool is started and put back
                            // in its earlier state (normal or maximised) once the launch call
                            // returns. It is then reactivated so focus comes back to this
                            // application.
                            System.Windows.WindowState oldMainWindowState=GlobalVariables.MainWindow.WindowState;
                            GlobalVariables.MainWindow.WindowState = System.Windows.WindowState.Minimized;
                            ExternalApplicationService.LaunchExternalExe(pathplus + @"\IxnebexComPlus.exe",languageName);
                            GlobalVariables.MainWindow.WindowState = oldMainWindowState;
                            if (GlobalVariables.MainWindow.IsActive == false)
                                GlobalVariables.MainWindow.Activate();
                        }
                        else
                        {

                            // The bool result is ignored; failures have already been reported to
                            // the user inside the called method.
                            LaunchZIVercomplusWithConfiguration(pathplus, protecSettings,languageName);

                        }
                    }
                    else
                    {
                        // A failed check that gathered no messages ends silently, with no dialog.
                        if (ixnebexComPlusErrors.Count > 0)
                        {
                            VentAvisoImport window1 = new VentAvisoImport(UITextLookupConverter.Traduccion("Msg_DetectedProblems"), ixnebexComPlusErrors, false, "ZIVIMASD");
                            window1.Owner = GlobalVariables.MainWindow;
                            window1.ShowDialog();
                        }
                    }

                    Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.Reset();
                    Mouse.OverrideCursor = null;
                    // The null-conditional call covers the bare-launch case, where no element was
                    // selected.
                    protecSettings?.DeselectMe();
                }
        }
        private static Version minZplusVersion = new Version("2.13");
        /// <summary>
        /// Mapped protection settings, keyed by acronym. They are filled from the model CSV or from
        /// the external-file lines. FillMappedSettingsIntoCSVFile caches each resolved DAIHandler
        /// here, and Update61850Data reads it back.
        /// </summary>
        static Dictionary<string, SettingFormat> csvSettingsDicco = new Dictionary<string, SettingFormat>();
        /// <summary>
        /// Settings stored as children of the SCL Private block "cymemex_PrivateSettings", keyed by
        /// acronym. Each entry holds its XmlNode so UpdatePrivateSettings can write into it.
        /// </summary>
        static Dictionary<string, SettingFormat> privateSettingsDicco = new Dictionary<string, SettingFormat>();
        /// <summary>
        /// User settings gathered from the model's resources, keyed by the acronym built by
        /// GetUserSettingAcronym. Each entry holds its "Value" Attrib.
        /// LaunchZIVercomplusWithConfiguration does not clear this one, so only the event handler
        /// resets it.
        /// </summary>
        static Dictionary<string, SettingFormat> userSettingsDicco = new Dictionary<string, SettingFormat>();

        /// <summary>
        /// When true, every value written back into the CID also calls CIDOperators.UpdateParamRev
        /// for that path.
        /// </summary>
        static bool updateParamRev=true;
        private static List<string> tipos_numericos = new List<string> { "INT8","INT16","INT24","INT32","INT128","INT8U","INT16U","INT24U","INT32U","FLOAT32","FLOAT64","Enum" };
        /// <summary>
        /// Reference expression resolved by DataOperators.GetReferencedElement to reach the
        /// container of user settings.
        /// </summary>
        const string USERSETTINGSREFERENCE = "%$.Resources.Settings%";

        /// <summary>
        /// Shared build engine. ResetBuild and InitializeBuildProccess must run before
        /// CargaBuildFile, and CalculateIEDChecksumCMP reads from it only after a build file has
        /// loaded.
        /// </summary>
        private static LogicBuild cmpBuild = new LogicBuild();

        /// <summary>
        /// Runs the configured launch: it prepares checksums and exchange files, exports the CFP,
        /// starts the tool and applies its return file. It returns false when preparation or export
        /// fails, or when any exception is caught; the user then sees a translated failure message.
        /// </summary>
        private static bool LaunchZIVercomplusWithConfiguration(string pathplus, ProtectionSettings protecSettings,string languageId) 
        {
            try
            {
                // Starts empty; SacaBytesPara_CMP fills it when a CPT build file is loaded.
                byte[] cmpInfo = new byte[0];
                // 0 means no CMP resume checksum, and checksumresume then falls back to the plain
                // checksum string.
                ushort checksumCMPcFile = 0;

                string buildPath = string.Empty;
                string checksumresume = string.Empty;

                csvSettingsDicco.Clear();
                privateSettingsDicco.Clear();

                String SettingsFromCIDToZivercomPlus;
                String SettingsFromZivercomPlusToCID;


                IED IED_Actual = protecSettings.GetParent<IED>();
                // buildPath is passed by reference here. The export format's template below
                // overrides it whenever the IED header lists a "CPT" format. SingleOrDefault
                // throws if "CPT" is listed twice.
                cmpBuild.ResetBuild(IED_Actual, "CPT", ref buildPath);
                cmpBuild.InitializeBuildProccess();

                _Format cptFormat = IED_Actual.Header.SupportedExportFormats.Formats.SingleOrDefault(format => format.Name == "CPT");
                if (cptFormat != null)
                {
                    buildPath = cptFormat.Template;
                }

                // The CMP checksum is only computed when there is a template path and the build
                // file loads; otherwise checksumCMPcFile stays 0.
                if (!String.IsNullOrEmpty(buildPath) && cmpBuild.CargaBuildFile(buildPath) == true)
                {
                    checksumCMPcFile = CalculateIEDChecksumCMP(ref cmpInfo,IED_Actual);
                }


                //Checksum to send:ConfigName_Version_ResumeCMP_CRCIED
                DataUnit configInfo = IED_Actual.Header.Info.Groups.Single(grp => grp.Name == "ConfigInfo");
                // Single throws when the ConfigInfo group or its "configName" attribute is missing
                // or duplicated. The catch below then turns that into the failure message.
                string configName = configInfo.getAllChildren.OfType<Attrib>().Single(at => at.Name == "configName").Value.ToString();
                // Refreshes the ICF checksum in memory before it is read into the checksum string,
                // without saving the file.
                ExtMethodsForICF.UpdateChecksumWithoutSaving(DataSource.ICF);
                // The checksum is built as name, version, ".00" and the IED checksum. For example,
                // name "CFG", version "3" and checksum "4711" give "CFG_3.00_4711".
                string checksum = configName + "_" + configInfo.getAllChildren.OfType<Attrib>().Single(at => at.Name == "configVersion").Value?.ToString() + ".00_" + Checksum.ChecksumAttrib(IED_Actual).Value?.ToString();
                if (checksumCMPcFile == 0)
                    checksumresume = checksum;
                else
                {
                    // Stores the CMP value in the IED's resume attribute. checksumresume is then
                    // built like the checksum above but ends in that stored value.
                    Checksum.ChecksumResumeCMPAttrib(IED_Actual).Value = checksumCMPcFile.ToString() ?? "";
                    checksumresume = configName + "_" + configInfo.getAllChildren.OfType<Attrib>().Single(at => at.Name == "configVersion").Value?.ToString() + ".00_" + Checksum.ChecksumResumeCMPAttrib(IED_Actual).Value?.ToString();
                }

                string iecFolder = ProfilesFunctions.GetIECFolder(IED_Actual.ModelType.Trim());
                
                // Two exchange modes. With no external file, or one named
                // "SettingsFromCIDToZivercomPlus", CSV exchange paths are used; any other name
                // uses the file-set paths. The same test is repeated when the return file is
                // applied, so the matching reader parses it.
                if(protecSettings.externalFile==null ||protecSettings.externalFile.name== "SettingsFromCIDToZivercomPlus")
                {
                    SettingsFromCIDToZivercomPlus = GlobalVariables.SettingsFromCIDToZivercomPlus;
                    SettingsFromZivercomPlusToCID = GlobalVariables.SettingsFromZivercomPlusToCID;
                }
                else
                {
                    SettingsFromCIDToZivercomPlus = GlobalVariables.SettingsFromCIDToFileSet;
                    SettingsFromZivercomPlusToCID = GlobalVariables.SettingsFromFileSetToCID;
                }

                

                // Both paths are passed by reference because preparation blanks them when the IED
                // has no related SCL. The tool then receives two empty quoted arguments.
                if (!PrepareSettingFileForZIVercomplus(IED_Actual, protecSettings, iecFolder, ref SettingsFromCIDToZivercomPlus,ref SettingsFromZivercomPlusToCID))
                    return false;

                string iedsCompatibleChecksums = IED_ModelData_utility.GetIEDsCompatibleChecksums(IED_Actual);

                System.Windows.WindowState oldMainWindowState = GlobalVariables.MainWindow.WindowState;
                GlobalVariables.MainWindow.WindowState = System.Windows.WindowState.Minimized;

                ExportInfo cfpInfo = new ExportInfo();
                // The CFP is written to the local temporary folder under the configuration name,
                // e.g. "CFG.cfp".
                cfpInfo.RutaDest = GlobalVariables.LocalAppDataTempFolder + configName + ".cfp";
                cfpInfo.UnIED = IED_Actual;

               
                // When the export reports errors, the launch is abandoned and the method returns
                // false.
                if (!CreateCFPToSendToZIVercomplus(ref cfpInfo))
                    return false;
                // The argument order is: language, model type, checksum, quoted send file, quoted
                // return file, quoted IEC folder without a trailing backslash, quoted compatible
                // checksums, then the quoted CFP path (only when that file exists) and
                // checksumresume. An export skipped for the "DBC" family can leave no CFP, which
                // selects the shorter form below.
                if (System.IO.File.Exists(cfpInfo.RutaDest))
                    ExternalApplicationService.LaunchExternalExe(pathplus + @"\IxnebexComPlus.exe", languageId + " " + IED_Actual.ModelType.Trim() + " " + checksum + " \"" + SettingsFromCIDToZivercomPlus + "\" \"" + SettingsFromZivercomPlusToCID + "\" \"" + iecFolder.TrimEnd(@"\".ToCharArray()) + "\" \"" + iedsCompatibleChecksums + "\" \"" + cfpInfo.RutaDest + "\" " + checksumresume);
                else
                    ExternalApplicationService.LaunchExternalExe(pathplus + @"\IxnebexComPlus.exe", languageId + " " + IED_Actual.ModelType.Trim() + " " + checksum + " \"" + SettingsFromCIDToZivercomPlus + "\" \"" + SettingsFromZivercomPlusToCID + "\" \"" + iecFolder.TrimEnd(@"\".ToCharArray()) + "\" \"" + iedsCompatibleChecksums + "\" " + checksumresume);
                GlobalVariables.MainWindow.WindowState = oldMainWindowState;
                if (GlobalVariables.MainWindow.IsActive == false)
                    GlobalVariables.MainWindow.Activate();

                // The return file is applied only if the tool wrote it; the preparation step
                // deleted any earlier copy. If the tool exits without writing it, the model stays
                // unchanged.
                if (System.IO.File.Exists(SettingsFromZivercomPlusToCID))
                {
                    if (protecSettings.externalFile == null || protecSettings.externalFile.name == "SettingsFromCIDToZivercomPlus")
                    {
                        RefreshSettingsFromZivercomPlusToCID(SettingsFromZivercomPlusToCID, IED_Actual);
                    }
                    else
                    {
                        // The non-CSV mode reads the return file with the file-set reader instead.
                        fileSet.RefreshSettingsFromFileSet(SettingsFromZivercomPlusToCID, IED_Actual);
                    }

                }
            
            
                // Sets the application option "AUTO_RELATEDELEMENTS" to "true" after a completed
                // run.
                ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", "true");
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("FailedToLaunchZIVercomplus"));
                // Logs the message and the throwing method to the trace screen, then reports
                // through the central error manager before returning false.
                Cymemex.Common.TracerScreen.TracerScreen.WriteLine("exc={0}, metodo={1}",ex.Message, ex.TargetSite.Name);
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowError("Failed to launch ZIVercomplus " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes both exchange files and then chooses one of four ways to build the send file.
        /// With no related SCL, both paths are blanked. With no external file, the file comes from
        /// the model CSV plus private settings. With the named external file, it comes from the
        /// external-file lines plus private and user settings. Otherwise a file set is created. It
        /// returns false only on an exception, after telling the user.
        /// </summary>
        private static bool PrepareSettingFileForZIVercomplus(IED ied, ProtectionSettings protecSettings, string iecFolder,ref String SettingsFromCIDToZivercomPlus,ref String SettingsFromZivercomPlusToCID)
        {
            try
            {

                // Deleting both files first means a return file left by an earlier run can never
                // be mistaken for a fresh result.
                if (System.IO.File.Exists(SettingsFromCIDToZivercomPlus))
                    System.IO.File.Delete(SettingsFromCIDToZivercomPlus);
                if(System.IO.File.Exists(SettingsFromZivercomPlusToCID))
                    System.IO.File.Delete(SettingsFromZivercomPlusToCID);
                if (ied.RelatedSCL == null)
                {
                    SettingsFromCIDToZivercomPlus = string.Empty;
                    SettingsFromZivercomPlusToCID = string.Empty;
                }
                else if (protecSettings.externalFile == null)
                {
                    // Private settings without an external file go with the model CSV's settings.
                    if (protecSettings.privateSettings != null)
                        GetPrivateSettingsInfo(ied, protecSettings, privateSettingsDicco);
                    // The private settings gathered just above are written into the same exchange
                    // file by WriteCSVFileForZIVercomplus, after the CSV-mapped settings.
                    CreateCSVExchangeFileFromCSVFile(ied, iecFolder);

                }
                else if (protecSettings.externalFile.name == "SettingsFromCIDToZivercomPlus")
                {
                    CreateCSVExchangeFileFromDataInIDF(ied, protecSettings);

                }
                else
                {
                    Cymemex.Common.ICFDataManager.Models.fileSet.CreateFileSet(ied, null);
                }
                // It also returns true when the chosen builder only reported an error internally,
                // because those builders do not rethrow.
                return true;
            }
            catch(Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("FailedToLaunchZIVercomplus") + " " + ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Exports the IED as a CFP through a new LogicBuild, using the "BuildCFP" template and
        /// showing the result window. For the model family "DBC" no export is attempted and the
        /// method returns true.
        /// </summary>
        private static bool CreateCFPToSendToZIVercomplus(ref ExportInfo cfpInfo)
        {
            bool exportNotErrors = true;
            cfpInfo.FormatoExport = "CFP";
            cfpInfo.ShowResultWindow = true;
            cfpInfo.Template = "BuildCFP";
            LogicBuild build = new LogicBuild();
            // The cast assumes UnIED holds an IED, which the caller always sets.
            if((cfpInfo.UnIED as IED).ModelFamily!="DBC")
                exportNotErrors=build.ExportCFP(cfpInfo);
            if(!exportNotErrors)
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("UnabledToGenerateConfigToSendToZIVercomplus"));
            return exportNotErrors;
        }

        /// <summary>
        /// Fills the resource dictionary and extracts the CMP bytes into cmpInfo. When extraction
        /// succeeds, it returns the number already stored in the ConfigInfo attribute "ResumeCmp".
        /// It returns 0 when extraction fails or the attribute is absent or empty. For example,
        /// "4660" gives 4660; text outside 0 to 65535 or non-numeric text throws FormatException or
        /// OverflowException, which the caller's catch handles.
        /// </summary>
        private static UInt16 CalculateIEDChecksumCMP(ref byte[] cmpInfo, IED ied)
        {
            String checksumCMP = String.Empty;
            cmpBuild.FillResourcesDicco(LogicBuild.diccos);
            if (cmpBuild.SacaBytesPara_CMP(ref cmpInfo) == true)
            {                
                DataUnit configInfo = ied.Header.Info.Groups.Single(grp => grp.Name == "ConfigInfo");
                // GetAllChildrenDeep is evaluated twice, and SingleOrDefault throws if two
                // descendants are named "ResumeCmp".
                if (configInfo.GetAllChildrenDeep().SingleOrDefault(at => at.Name == "ResumeCmp") != null)
                    checksumCMP = configInfo.GetAllChildrenDeep().OfType<Attrib>().Single(at => at.Name == "ResumeCmp").Value.ToString();

            }
            if (String.IsNullOrEmpty(checksumCMP))
            {
                return 0;
                
            }
            else
            {
                return Convert.ToUInt16(checksumCMP);
            }
        }

        /// <summary>
        /// Computes a CRC and stores it in the "ProtectionSetting" child of the complex attribute
        /// "chkCIDAtt" in header group 0, creating that attribute when it is missing. With
        /// IsFileSet, the CRC covers the bytes of the named file; otherwise the string is passed to
        /// the string overload. It returns the CRC in decimal, or "" when the target attribute
        /// cannot be created or is not an Attrib.
        /// </summary>
        private static string CalculateIEDChecksumProtectionSettings(String file, IED IED_Actual, bool IsFileSet)
        {

            DataUnit chkAttrib = null;
            ushort checksumIDCFile = 0;
            if (IsFileSet)
                checksumIDCFile = Checksum.OperacionCRC(FileUtils.File2ByteArray(file));
            else
                checksumIDCFile = Checksum.OperacionCRC(file);
            IICFElement chksumCIDAtt = ZpathOperators.ZPathEvaluateGetFirst("#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCIDAtt']#", IED_Actual);
            IICFElement IEDfchkAttrib = ZpathOperators.ZPathEvaluateGetFirst("#./Header/Info/Group[@id='0']#", IED_Actual);
            if (checksumIDCFile != 0)
            {
                if (chksumCIDAtt == null)
                {
                    // The missing checksum attribute is added under group 0 as a new data unit of
                    // type "tchkCIDAtt".
                    DataUnit newAttrib = DataOperators.AddDataUnit(IEDfchkAttrib as DataUnit, "tchkCIDAtt");
                    if (newAttrib == null)
                        return "";
                    chkAttrib = newAttrib.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "ProtectionSetting");
                }
                else
                    chkAttrib = chksumCIDAtt.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "ProtectionSetting");


                // Only a plain Attrib can hold the numeric CRC value.
                if (chkAttrib.GetType() != typeof(Attrib))
                    return "";
                (chkAttrib as Attrib).Value = checksumIDCFile;
            }
            else if (IEDfchkAttrib != null)
            {
                chkAttrib = chksumCIDAtt.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "ProtectionSetting");
                if (chkAttrib != null)
                    (chkAttrib as Attrib).Value = 0;

            }

            return checksumIDCFile.ToString();

        }

       

        /// <summary>
        /// Splits a numeric string into a normalised integer part and fraction part. Characters
        /// other than digits, '.' and '-' are dropped. Leading zeros are trimmed from the integer
        /// part and trailing zeros from the fraction, so equal numbers compare equal as text.
        /// Examples: "0012.500" gives "12" and "5"; "7" gives "7" and "0"; ".25" gives "0" and
        /// "25"; "1.2.3" or "abc" returns false.
        /// </summary>
        private static bool ExtraerEntDecDeCadena(string cadena_numerica, out string cadena_ent, out string cadena_dec)
        {
            int aux;

            cadena_ent = "";
            cadena_dec = "";

            // Units or other text around the number are removed here, so "12.5 ms" is treated like
            // "12.5".
            cadena_numerica = string.Join("", cadena_numerica.Where(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            if (String.IsNullOrEmpty(cadena_numerica))
                return false;
            string[] partes = cadena_numerica.Split(".".ToArray());
            // More than one dot produces three or more parts and is rejected.
            if ((partes.Length < 1) || (partes.Length > 2))
                return false;

            if (String.IsNullOrEmpty(partes[0]))
                cadena_ent = "0";
            else
            {
                // Each part must fit an Int32, so an integer part beyond about 2.1 billion, or a
                // fraction longer than nine or ten digits, makes the whole value unparsable.
                if (!Int32.TryParse(partes[0], out aux))
                    return false;
                cadena_ent = partes[0].TrimStart("0".ToCharArray());
                if (String.IsNullOrEmpty(cadena_ent))
                    cadena_ent = "0";		// si era "0" o  "00"
            }

            if (partes.Length == 1)
                cadena_dec = "0";
            else
            {
                // Trailing zeros are removed before the empty check, so "3.000" ends with fraction
                // "0".
                partes[1] = partes[1].TrimEnd("0".ToCharArray());
                if (String.IsNullOrEmpty(partes[1]))
                    cadena_dec = "0";
                else
                {
                    if (!Int32.TryParse(partes[1], out aux))
                        return false;
                    cadena_dec = partes[1];
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the model CSV for the IED's model type. In installable-models mode it comes from
        /// the IEC folder; otherwise it comes from the ICD folder. For example, model type "ABC" in
        /// the ICD folder gives that folder followed by "ABC.csv". The send file is then built from
        /// it.
        /// </summary>
        private static void CreateCSVExchangeFileFromCSVFile(IED ied, string iecFolder)
        {
            string path_csv_61850;
            if (Cymemex.Common.ResourceLibrary.Constants.UseInstallableModelsMode==true)
            {
                path_csv_61850 = iecFolder + ied.ModelType.Trim() + ".csv";
            }else{
                path_csv_61850 = Cymemex.Common.ResourceLibrary.Constants.ICDFolderPath.Trim() + ied.ModelType.Trim() + ".csv";
                iecFolder = Constants.ICDFolderPath.Trim();

            }
           

            CreateSettingsFromCIDToZivercomPlus(ied, path_csv_61850);
        }


        /// <summary>
        /// Gets 61850 datamodel paths from csv file to settings dictionary
        /// </summary>
        /// <param name="ied"></param>
        /// <param name="path_csv_61850"></param>
        private static void CreateSettingsFromCIDToZivercomPlus(IED ied,string path_csv_61850 )
        {
            if (fileCFG.Abre(path_csv_61850) == false)
                return;
            ReadSettingsFromMapeo_IECSection();
            CompleteSettingsInfoFromAjustesSection();
            fileCFG.Cierra();

            WriteCSVFileForZIVercomplus(ied);
        }

        /// <summary>
        /// Scans the [MAPEO_IEC] section until the next bracketed header or the end of the file. It
        /// keeps rows whose column 1 is "SP", "SG" or "SE". Column 0 becomes the mms path and
        /// column 2 the acronym, and conversion fields start empty. For example, a row
        /// "X/LN$SG$A$setVal, SG, ACR1" adds entry ACR1.
        /// </summary>
        private static void ReadSettingsFromMapeo_IECSection()
        {

            string[] seccionesSettings = new string[] { "SP", "SG", "SE" };
            long pos_old = 0;
            string fc = string.Empty;
            bool first=true;
            fileCFG.JumpToSection("[MAPEO_IEC]", out pos_old);

            while (fileCFG.TerminoFichero() == false)
            {
                // The first pass does not read a new line, because JumpToSection leaves the reader
                // on the line to process first.
                if (first == true)
                {
                    first = false;
                }
                else
                    fileCFG.ReadLine();
                string CSVPath = fileCFG.GetElementInLine(0).Trim();
                if(((CSVPath.StartsWith("[")) && (CSVPath.EndsWith("]"))))
                    break;
                fc=fileCFG.GetElementInLine(1);
                if (seccionesSettings.Contains(fc))
                {

                    SettingInfo data = new SettingInfo();
                    data.fc = fc;
                    data.mmsPath = CSVPath;
                    data.acronym = fileCFG.GetElementInLine(2);
                    data.nFunConv = "0";
                    data.paramFunconv = string.Empty;
                    data.nparamsFunConv = 0;
                    // A repeated acronym is reported as a developer error and the first row is
                    // kept.
                    if (csvSettingsDicco.ContainsKey(data.acronym) == true)
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Duplicated acronym in csv file: " + fileCFG.NombreFich + " line: " + fileCFG.ObtNumLinea().ToString() + " acronym: " + data.acronym);
                    else
                        csvSettingsDicco.Add(data.acronym, new SettingFormat(data));
                }


            }
        }

        /// <summary>
        /// Completes each [MAPEO_IEC] entry from [AJUSTES] rows, matched by the acronym in column
        /// 0. Column 2 becomes the conversion function, and columns 3 onward are joined with commas
        /// as its parameters and counted. For example, "ACR1, x, BITMOVE, 0, 2, 0, 8, 1, 9" gives
        /// six parameters, "0,2,0,8,1,9". Acronyms not mapped are warned about and skipped.
        /// </summary>
        private static void CompleteSettingsInfoFromAjustesSection() 
        {
            long pos_old = 0;
            string acronym = string.Empty;
            bool first = true;
            fileCFG.JumpToSection("[AJUSTES]", out pos_old);

            try
            {
                while (fileCFG.TerminoFichero() == false)
                {
                    if (first == true)
                    {
                        first = false;
                    }
                    else
                        fileCFG.ReadLine();
                    string acroPath = fileCFG.GetElementInLine(0).Trim();
                    if (((acroPath.StartsWith("[")) && (acroPath.EndsWith("]"))))
                        break;
                    acronym = fileCFG.GetElementInLine(0);

                    if (csvSettingsDicco.TryGetValue(acronym, out SettingFormat aux) == true)
                    {
                        csvSettingsDicco[acronym].setting.nFunConv = fileCFG.GetElementInLine(2);
                        // A second [AJUSTES] row for the same acronym is warned about and its
                        // count restarted. The parameter text is also replaced, because column 3
                        // always overwrites instead of appending.
                        if (csvSettingsDicco[acronym].setting.nparamsFunConv > 0)
                        {
                            CentralConsoleAndErrorManager.ThrowWarningDeveloper("Acronym duplicated in [AJUSTES] section in csv file: " + fileCFG.NombreFich + " line: " + fileCFG.ObtNumLinea().ToString() + " acronym: " + acronym);
                            csvSettingsDicco[acronym].setting.nparamsFunConv = 0;
                        }
                        for (int nParams = 3; ((nParams < fileCFG.numElementsInLine)); nParams++)
                        {
                            if (nParams == 3)
                                csvSettingsDicco[acronym].setting.paramFunconv = fileCFG.GetElementInLine(nParams);
                            else
                                csvSettingsDicco[acronym].setting.paramFunconv = csvSettingsDicco[acronym].setting.paramFunconv + "," + fileCFG.GetElementInLine(nParams);
                            csvSettingsDicco[acronym].setting.nparamsFunConv++;
                        }
                    }
                    else
                    {
                        //No se encontro en la seccion de MAPEO_IEC por tanto no hay referencia en CID
                        CentralConsoleAndErrorManager.ThrowWarningDeveloper("Acronym not found in [MAPEO_IEC] section in csv file: " + fileCFG.NombreFich + " line: " + fileCFG.ObtNumLinea().ToString() + " acronym: " + acronym);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
               
                CentralConsoleAndErrorManager.ThrowError("Unexpected format in csv file " + fileCFG.NombreFich + " line: " + fileCFG.ObtNumLinea().ToString() + ex.Message);
                
            }

        }

        /// <summary>
        /// Writes format for ZIVercomplus export 
        /// </summary>
        /// <param name="ied"></param>
        /// <param name="multipleLD"></param>
        private static void WriteCSVFileForZIVercomplus(IED ied, bool multipleLD=false)
        {
            try
            {
                // The target is always the global CSV send path, which is the path the CSV modes
                // chose in LaunchZIVercomplusWithConfiguration.
                using (FileStream fs = new FileStream(GlobalVariables.SettingsFromCIDToZivercomPlus, FileMode.Create, FileAccess.Write))
                {
                    if (fs == null)
                        return;

                    using (StreamWriter sw = new StreamWriter(fs))
                    {

                        sw.WriteLine("############################################");
                        sw.WriteLine("#  mmspath, #Tabla, valor en formato CID,  acrónimo , nFunConv, nParamsFunConv, paramsFuncConv   #");
                        sw.WriteLine("############################################");


                        FillMappedSettingsIntoCSVFile(sw, ied);
                        FillPrivateSettingsIntoCSVFile(sw, ied, privateSettingsDicco);
                        FillPrivateSettingsIntoCSVFile(sw, ied, userSettingsDicco);
                        AddActiveTableAsSetting(sw, ied, multipleLD);


                    }
                }
            }
            catch(Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowError("Exception creating file: " + GlobalVariables.SettingsFromCIDToZivercomPlus + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the send file from the external-file description. Protection settings go into
        /// csvSettingsDicco, private settings are added when present, user settings are always
        /// added, and all are written with per-logical-device lookup. A parse failure, such as a
        /// non-numeric table count, is reported to developers and no send file is written.
        /// </summary>
        static private void CreateCSVExchangeFileFromDataInIDF(IED ied, ProtectionSettings protecSettings)
        {
            try
            {

                GetProtectionSettingsInfo(ied, protecSettings, csvSettingsDicco);
                if (protecSettings.privateSettings != null)
                    GetPrivateSettingsInfo(ied, protecSettings, privateSettingsDicco);
                GetUserSettingsInfo(ied, userSettingsDicco);
                WriteCSVFileForZIVercomplus(ied, true);
            }
            catch(Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error parsing ExternalFile section " + ex.Message);
            }
  

        }

        /// <summary>
        /// Active settings active table
        /// </summary>
        /// <param name="ied"></param>
        private static void AddActiveTableAsSetting(StreamWriter sw, IED ied,bool multipleLD=false )
        {
            Object activeTable;
            string activePath = string.Empty;
            string numActiveTable = "1";
            string path = "%$.References.61850.SYS.SGCB.Features.ID_TABLAACTIVA%";
            string IEDName = DataOperators.GetIEDName_FromIED(ied);

            DataUnit activeTableElement;
            // Every '#' in the IED name becomes '_' in the written path. For example, IED "#R1"
            // with logical device "PROT" gives "_R1/PROT/LN0$SP$SGCB$actSG".
            string iedNameIED = IEDName.StartsWith("#") ? IEDName.Replace("#", "_") : IEDName;

            string LD1 = "LD1";
            if (multipleLD)
            {
                activeTableElement = DataOperators.GetReferencedElement(path, ied);
                if (activeTableElement == null)
                {
                    path = "%$.Features.AJS.GTABLAACTIVA.ID_TABLAACTIVA%";
                    activeTableElement = DataOperators.GetReferencedElement(path, ied);
                }
                if (activeTableElement != null)
                {
                    Attrib activeTableAttrib = activeTableElement as Attrib;
                    numActiveTable = activeTableAttrib.Value.ToString();
                    string sclPathActiveTableAttrib = activeTableAttrib.SolveSCLPath();
                    if(string.IsNullOrEmpty(sclPathActiveTableAttrib)==false)
                        LD1 = sclPathActiveTableAttrib.GetLDeviceInstFromSclpath();
                }
                activeTable = ied.FindEquivalentInSCL("IED[@name='" + IEDName + "']/AccessPoint/Server/LDevice[@inst='" + LD1 + "']/LN0/SettingControl");
                activePath = iedNameIED + "/" + LD1 + "/LN0$SP$SGCB$actSG";
            }
            else
            {
                activeTable = ied.FindEquivalentInSCL("IED[@name='" + IEDName + "']/AccessPoint/Server/LDevice/LN0/SettingControl");
                activePath = iedNameIED + "/LN0$SP$SGCB$actSG";
            }


            if (activeTable != null)
            {
                numActiveTable =  (activeTable as tSettingControl).actSG.ToString();
                // The path is left-aligned in 100 characters, followed by ",-1", then the table
                // number, acronym, 0, 0 and an empty field, each after a comma and a tab. The -1
                // index is what separates this row from per-table setting rows.
                sw.WriteLine("{0,-" + 100 + "}" + ",{1}" + ",\t{2}" + ",\t{3}"+",\t{4}" + ",\t{5}" + ",\t{6}", activePath, -1, numActiveTable, ACTIVETABLEACRONYM, 0, 0, "");
            }
        }

        /// <summary>
        /// Cross the DataModel to get all settings setting
        /// </summary>
        /// <param name="ied"></param>
        static private void GetProtectionSettingsInfo(IED ied, ProtectionSettings protecSettings, Dictionary<string, SettingFormat> settingsDicco)
        {
            foreach (string line in protecSettings.externalFile.lines)
            {

                string[] parts = line.Split(",".ToCharArray());
                SettingInfo data = new SettingInfo();
                data.ValuesInZplusFormat = new List<string>();
                data.type = Setting.SettingTypeEnum.Protection;
                data.mmsPath = DataOperators.GetIEDName_FromIED(ied) + parts[0];
                data.acronym = parts[1];
                // A missing or non-numeric table count throws here and aborts the whole gathering
                // in CreateCSVExchangeFileFromDataInIDF.
                data.numTablas = Convert.ToUInt16(parts[2]);
                Setting.FillConvFuncInfo(parts, ref data, 3);
                if (settingsDicco.ContainsKey(data.acronym) == true)
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Duplicated acronym in csv file: " + fileCFG.NombreFich + " line: " + fileCFG.ObtNumLinea().ToString() + " acronym: " + data.acronym);

                else
                    settingsDicco.Add(data.acronym, new SettingFormat(data));
            }
        }

        /// <summary>
        /// Reads private settings from the "cymemex_PrivateSettings" block of the first access
        /// point of the first SCL IED. Each description line gives the name, acronym, ZP type and
        /// table count, and conversion data from part 4. The matching XML child supplies the CID
        /// type and one value per setting group, converted into ZP format. Unknown names and
        /// duplicate acronyms are reported and skipped.
        /// </summary>
        static private void GetPrivateSettingsInfo(IED ied, ProtectionSettings protecSettings, Dictionary<string, SettingFormat> settingsDicco)
        {
            if (ied.RelatedSCL.IED[0].AccessPoint[0].Private == null)
                return;

            // Only the cymemex_PrivateSettings private block of the first access point is used.
            IEnumerable<tPrivate> privOfInterest = ied.RelatedSCL.IED[0].AccessPoint[0].Private.Where((tPriv) => tPriv.type == "cymemex_PrivateSettings");
            if (privOfInterest == null)
                return;


            tPrivate priv = privOfInterest.FirstOrDefault();
            if (priv == null || privOfInterest.Any() == false)
                return;

            foreach (string privateSetting in protecSettings.privateSettings.settings)
            {

                string[] parts = privateSetting.Split(",".ToCharArray());
                SettingInfo settingInfo = new SettingInfo();
                settingInfo.type = Setting.SettingTypeEnum.Private;
                settingInfo.mmsPath = parts[0];
                settingInfo.acronym = parts[1];
                settingInfo.zpDataType = parts[2];
                settingInfo.numTablas = Convert.ToUInt16(parts[3]);
                Setting.FillConvFuncInfo(parts, ref settingInfo, 4);
              
                //Get tag in SCL.
                XmlNode setting = priv.Any.SingleOrDefault(any => any.Attributes["name"].Value == settingInfo.mmsPath);
                if (setting == null)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Private Setting does not exist sclpath: " + settingInfo.mmsPath + " setting acronym: " + settingInfo.acronym);
                    continue;
                }

                settingInfo.refToSettingInCID = setting;
                settingInfo.dataType = setting.Attributes["bType"].Value;




                // One slot per table is prepared before values are read, "null" in ZP format and
                // empty in CID format. Groups with no Val child therefore travel to the tool as
                // the text "null".
                if (settingInfo.ValuesInZplusFormat == null && settingInfo.numTablas > 0)
                {
                    settingInfo.ValuesInZplusFormat = new List<string>(settingInfo.numTablas);
                    for (int i = 0; i < settingInfo.numTablas; i++)
                    {
                        settingInfo.ValuesInZplusFormat.Add("null");
                    }
                }

                if (settingInfo.ValuesInCIDFormat == null && settingInfo.numTablas > 0)
                {
                    settingInfo.ValuesInCIDFormat = new List<string>(settingInfo.numTablas);
                    for (int i = 0; i < settingInfo.numTablas; i++)
                    {
                        settingInfo.ValuesInCIDFormat.Add(String.Empty);
                    }
                }

                // nGroup is not reset per child. A Val without "sGroup" takes the group of the
                // previous child, or group 1 for the first child.
                int nGroup=1;
                if (setting.ChildNodes.Count > 0)
                {
                    foreach (XmlNode child in setting.ChildNodes)
                    {
                        if (child.Attributes["sGroup"] != null)
                            nGroup = Convert.ToInt16(child.Attributes["sGroup"].Value);

                        string val = child.InnerText;

                        if (val != null)
                        {
                            // Groups beyond the declared table count are reported and dropped.
                            // With a table count of 0, every value is dropped and the ZP list
                            // stays null.
                            if (nGroup > settingInfo.numTablas)
                            {
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of tables in CID setting acronym: " + settingInfo.mmsPath);
                                continue;
                            }
                            // sGroup is 1-based while the list is 0-based: a Val with sGroup "2"
                            // fills slot 1.
                            string normalized_Value = NormalizePrivateSettingValueFromCIDToZP(val, settingInfo, nGroup - 1);
                            settingInfo.ValuesInZplusFormat[(nGroup - 1)] = normalized_Value;
                        }

                    }
                }
                if (settingsDicco.ContainsKey(settingInfo.acronym) == true)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Duplicated acronym in csv file: " + fileCFG.NombreFich + " line: " + fileCFG.ObtNumLinea().ToString() + " acronym: " + settingInfo.acronym);
                    continue;
                }
                settingsDicco.Add(settingInfo.acronym, new SettingFormat(settingInfo));

            }
        }

        /// <summary>
        /// Returns the CID text for one group of a private setting. With several tables, it gives
        /// the first child whose sGroup equals nGroup (children without sGroup count as the
        /// previous group, starting at 1). With one table, it gives the first child's text. It
        /// returns null when there are no tables, no children or no match.
        /// </summary>
        private static string GetValueFromPrivateSettingInCID(XmlNode setting,ref SettingInfo settingInfo,bool convertToZPAndAddToInfo,int nGroup)
        {
            int nGroup_CID=1;
            if (settingInfo.numTablas > 0 && setting.ChildNodes.Count>0)
            {
                if (settingInfo.numTablas > 1)
                { 
                    foreach (XmlNode child in setting.ChildNodes)
                    {
                        if (child.Attributes["sGroup"] != null)
                            nGroup_CID = Convert.ToInt16(child.Attributes["sGroup"].Value);
                        if(nGroup_CID== nGroup)
                            return child.InnerText;
                    }

                }else {
                    return  setting.FirstChild.InnerText;
                }
            }
            return null;

        }
        /// <summary>
        /// Walks the user-settings container two levels deep: resources, then the settings inside
        /// each. Each setting becomes a single-table entry whose CID and ZP values are the same raw
        /// text from its "Value" Attrib. That Attrib is kept so UpdateUserSettings can write the
        /// returned value straight into it. A missing or empty container adds nothing.
        /// </summary>
        private static void GetUserSettingsInfo(IED ied, Dictionary<string, SettingFormat> settingsDicco)
        {
            string val=null;
            DataUnit userSettings = DataOperators.GetReferencedElement(USERSETTINGSREFERENCE, ied);
            if (userSettings == null || userSettings.getAllChildren.Count()==0)
             return;

            foreach (DataUnit resourceSetting in userSettings.getAllChildren)
            {
                foreach (DataUnit setting in resourceSetting.getAllChildren)
                {
                    SettingInfo settingInfo = new SettingInfo();
                    settingInfo.type = Setting.SettingTypeEnum.User;
                    settingInfo.mmsPath = DataOperators.GetReferenceToElement(setting, ied);
                    settingInfo.acronym = GetUserSettingAcronym(setting);

                   
                    settingInfo.numTablas = 1;
                    // Single throws when a setting has no "Value" Attrib or more than one.
                    Attrib valueAtrib = setting.getAllChildren.OfType<Attrib>().Single(at => at.Id == "Value");
                    if(valueAtrib.Value!=null)
                        val = valueAtrib.Value.ToString();
                    else
                        val = null;
                    settingInfo.ValuesInCIDFormat = new List<string>(settingInfo.numTablas);

                    settingInfo.ValuesInCIDFormat.Add(val);
                    settingInfo.ValuesInZplusFormat = new List<string>(1);
                    settingInfo.ValuesInZplusFormat.Add(val);

                    settingInfo.refToSettingInCID = valueAtrib;


                    if (settingsDicco.ContainsKey(settingInfo.acronym) == true)
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Duplicated acronym in csv file: " + fileCFG.NombreFich + " line: " + fileCFG.ObtNumLinea().ToString() + " acronym: " + settingInfo.acronym);
                    else
                        settingsDicco.Add(settingInfo.acronym, new SettingFormat(settingInfo));
                }
            }
        }

        /// <summary>
        /// Creates file with ZIVercomplus format
        /// </summary>
        static private void FillMappedSettingsIntoCSVFile(StreamWriter sw, IED ied)
        {
            // Writes one row per setting group for each mapped setting. The DAIHandler is resolved
            // from the SCL path once and cached in the dictionary entry, and Update61850Data later
            // reuses that cached handler. Settings whose DAI cannot be resolved are reported and
            // left out of the file.
            xpath_items infoPath=new xpath_items();
            foreach (KeyValuePair<String, SettingFormat> kvp in csvSettingsDicco)
            {
                
                    string csvpath = kvp.Value.setting.mmsPath;
                    string sclpath = Cymemex.Common.ICFDataManager.Models.Setting.ObtenSclpathDeCsvpath(csvpath, out infoPath);
                    string acronym = kvp.Value.setting.acronym;
                    DAIHandler dai;
                    if (kvp.Value.setting.refToSettingInCID == null)
                    {
                        dai = new DAIHandler(ied, sclpath, true);
                        if (dai.Valid == false)
                        {
                            CentralConsoleAndErrorManager.ThrowError("dai does not exist sclpath: " + sclpath + " setting acronym: " + acronym);
                            continue;
                        }
                        kvp.Value.setting.refToSettingInCID = dai;
                    }
                    else
                    {
                        dai = kvp.Value.setting.refToSettingInCID as DAIHandler;
                    }

                    int nTables = dai.GetNumberOfSettingsInSG();
                    for (int i = 0; i < nTables; i++)
                    {
                        string newDataValue = dai.GetValue(i);
                        
                        // A missing value is sent as the text "null", and a BOOLEAN "true" or
                        // "false" as "1" or "0", so the tool only sees numbers for flags.
                        if (newDataValue== null)
                            newDataValue = "null";
                        else
                        {
                            if (dai.Btype == "BOOLEAN" && bool.TryParse(newDataValue, out bool boolresult)==true)
                                newDataValue=(boolresult ? "1" : "0");
                        }



                        // The path is left-aligned in 128 characters and the index is 0-based. The
                        // value, acronym, function and parameter count are right-aligned in 16
                        // characters, followed by the parameter list. For example, table 2 of a
                        // setting gives index 1.
                        sw.WriteLine("{0,-" + 128 + "}" + ",{1}" + ",{2," + 16 + "}" + ",{3," + 16 + "}"+",{4," + 16 + "}" + ",{5," + 16 + "}" + ",{6}", csvpath, i, newDataValue, acronym, kvp.Value.setting.nFunConv, kvp.Value.setting.nparamsFunConv, kvp.Value.setting.paramFunconv);

                    }
               
            }
        }

        /// <summary>
        /// Writes private or user settings, one row per table that has a ZP value slot. The
        /// function columns are always 0, 0 and empty, and an extra last column carries the CID
        /// data type. Private values were already converted when read, and user values are passed
        /// through unchanged. A null value is written as "null".
        /// </summary>
        static private void FillPrivateSettingsIntoCSVFile(StreamWriter sw, IED ied, Dictionary<string, SettingFormat> SettingsDicco)
        {
            string data;

            foreach (KeyValuePair<String, SettingFormat> kvp in SettingsDicco)
            {
                for (int i = 0; i < kvp.Value.setting.numTablas; i++)
                {
                    if (kvp.Value.setting.ValuesInZplusFormat.Count() > i)
                    {
                        data = kvp.Value.setting.ValuesInZplusFormat[i];

                        
                        if (data == null)
                        {
                            data = "null";
                        }
                        sw.WriteLine("{0,-" + 128 + "}" + ",{1}"  +",{2," + 16 + "}" + ",{3," + 16 + "}" + ",{4," + 16 + "}" + ",{5," + 16 + "}" + ",{6},{7}", kvp.Value.setting.mmsPath,i, data, kvp.Value.setting.acronym,0,0,string.Empty,kvp.Value.setting.dataType);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one returned row to a mapped setting. The row holds path, 0-based table index,
        /// ZP value and acronym. The value is normalised by CID data type and written only if it
        /// differs from the current value or that value is empty or unparsable. Fractional values
        /// for integer types are recorded in l_errores instead. The acronym must already be in
        /// csvSettingsDicco, or the lookup throws.
        /// </summary>
        static private void Update61850Data(string csvpath, string[] linea, IED iedSCL, StringBuilder sb
                        , UpdateDelegate updateStatusDelegate, ref List<string> l_errores, int ind, int tot_lins
                        , ref SortedDictionary<string, string> tipos)
        {
            xpath_items parts = new xpath_items();
            string sclpath = ObtenSclpathDeCsvpath(csvpath, out parts);

            //actualiza el DataStatus
            int pos_000_1000 = (ind * 1000) / tot_lins;
            sb.Clear();
            sb.Append(UITextLookupConverter.Traduccion("SynchronisingSettingsInCID") + "\t" + (pos_000_1000 / 10).ToString() + "." + (pos_000_1000 % 10).ToString() + "%\n");
            sb.Append(UITextLookupConverter.Traduccion("Setting") + ":\t" + parts.ToStringBarra());
            updateStatusDelegate(sb.ToString());

            string acronym = linea[3];
            
            int numTablac;
            // The handler comes from the cache filled when the send file was written. An acronym
            // whose DAI was never resolved gives null here.
            DAIHandler dai = csvSettingsDicco[acronym].setting.refToSettingInCID as DAIHandler; 
            bool resultSet = int.TryParse(linea[1], out numTablac); // extracts the index tables request    1   2   3
            // The file's index is 0-based, while SetValue with the group flag expects a 1-based
            // group.
            int numTabla = numTablac+1;//DAIHandler start with 1 
            string valorZP =linea[2];


            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\n{0}-{1}", ind, linea[3]);
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tsclpath   = {0}",sclpath);
            
            // Each distinct type met is recorded in tipos so CompleteTraceScreen can list them.
            string data_type =  ExtMthds.DataTypeFromXPath(parts, iedSCL, iedSCL.RelatedSCL.DataTypeTemplates);
            if( tipos.ContainsKey(data_type) == false ) 
            	tipos.Add(data_type, data_type);

            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tdata_type = {0}",data_type);
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\ttabla     = {0}",numTablac);
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tvalorZP   = {0}",valorZP);

            string value_normalizado = NormalizaCadena(data_type, valorZP);

            // Hay cadenas que en ZIVercom representan enteros que en el CID son citrings o booleanos. Casos comprobados:
            //      OPMOOABL BOOLEAN en CID con valor ZP=1 --> debe escribirse true
            //      OPMOOABL BOOLEAN en CID con valor ZP=0 --> debe escribirse false
            if (data_type == "BOOLEAN") 
            {
                if(iedSCL.EnumValuesToCID==true)
                {
                    value_normalizado = (valorZP == "1" ? "true" : (valorZP == "0" ? "false" : valorZP));
                }
            }
            // A numeric value that cannot be split into parts is skipped, with only a trace line
            // and no entry in l_errores.
            if (value_normalizado == null)
            {
            	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("Cadena del ZP={0} no normalizable", valorZP);
                return;
            }

            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tvalue_ZP_normalizado= {0}",value_normalizado);
            
            // no es posible aumentar de granularidad
            if (Setting.es_tipo_numerico(data_type) && value_normalizado.Split(".".ToArray())[1] != "0" && Setting.es_tipo_entero(data_type))
            {
                    StringBuilder sbNoAvanceGran = new StringBuilder();
                    sbNoAvanceGran.AppendFormat(
                        "Ajuste {0,-24} tabla {1} con valor {2,-8} en ZivercomPlus no concuerda formato con tipo destino {3,-12} en el CID. Path IEC: {4}",
                        linea[3], numTablac, value_normalizado, data_type, linea[0]
                        );
                	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("error: " + sbNoAvanceGran.ToString());
                    l_errores.Add(sbNoAvanceGran.ToString() );
                return;
            }

            // The comparison is done on normalised text. For example, a current "10" and a
            // returned "10.00" both become "10.0", so nothing is written.
            string oldValue = dai.GetValue(numTablac);
            if (string.IsNullOrEmpty(oldValue))
            {
            	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tvalue_ICD es null");
                string value_re_normalizado = RenormalizaCadena(data_type, value_normalizado);
                // Tabled settings are written by 1-based group with the group flag. Others are
                // written at the 0-based index without it.
                if(csvSettingsDicco[acronym].setting.numTablas > 0)
                {
                    resultSet = dai.SetValue(value_re_normalizado, numTabla, true);
                } else 
                {
                	resultSet = dai.SetValue(value_re_normalizado, numTabla-1, false);
                }
                
				// The parameter revision is bumped only after a successful write and only while
				// the shared flag is on.
				if(resultSet==true && updateParamRev==true)
				{
                    resultSet = CIDOperators.UpdateParamRev(iedSCL, sclpath);
                }

                
                Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t value_ZP_renormalizado={0}, SI WRITE!", value_re_normalizado);
                return;
            }

            string oldConsecutiveValue = NormalizaCadena(data_type, oldValue);
            if (oldConsecutiveValue == null)
            {
            	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tvalue_CID_normalizado es null");
                string value_re_normalizado = RenormalizaCadena(data_type, value_normalizado);
                if(csvSettingsDicco[acronym].setting.numTablas > 0)
                {
                    resultSet = dai.SetValue(value_re_normalizado, numTabla, true);
                } else 
                {
					resultSet = dai.SetValue(value_re_normalizado, numTabla-1, false);
                }

				if(resultSet==true  && updateParamRev==true)
				{
                    resultSet = CIDOperators.UpdateParamRev(iedSCL, sclpath);
                }
                

                Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t value_ZP_renormalizado={0}, SI WRITE!", value_re_normalizado);
                return;
            }
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tvalue_CID_normalizado= {0}",oldConsecutiveValue);

            if (value_normalizado != oldConsecutiveValue)
            {
            	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tvalue_ZP_normalizado:{0}!=value_CID_normalizado:{1}",value_normalizado,oldConsecutiveValue);
                string value_re_normalizado = RenormalizaCadena(data_type, value_normalizado);

                if(csvSettingsDicco[acronym].setting.numTablas > 0)
                {
                	resultSet = dai.SetValue(value_re_normalizado, numTabla, true);
                } else 
                {
					resultSet = dai.SetValue(value_re_normalizado, numTabla-1, false);
                }

				if(resultSet==true && updateParamRev==true)
				{
                    resultSet = CIDOperators.UpdateParamRev(iedSCL, sclpath);
                }
				
                Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t value_ZP_renormalizado={0}, SI WRITE!", value_re_normalizado);
                return;
            }
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\tNO WRITE!");
        }

        /// <summary>
        /// Writes the distinct data types seen and the collected errors to the trace screen, each
        /// as a titled block.
        /// </summary>
        private static void CompleteTraceScreen(SortedDictionary<string, string> tipos,List<string> l_errores)
        {
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("TIPOS");
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("=====");
        	foreach( string data_type in tipos.Keys )
        	{
        		Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t{0}", data_type);
        	}
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("-----");
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("");
        	
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("ERRORES");
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("=======");
        	foreach( string error in l_errores )
        	{
        		Cymemex.Common.TracerScreen.TracerScreen.WriteLine("\t{0}", error);
        	}
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("-----");
        	Cymemex.Common.TracerScreen.TracerScreen.WriteLine("");

        }

        /// <summary>
        /// Applies one returned row to a private setting. It reports progress like Update61850Data,
        /// converts the ZP value to CID format and writes it into the stored XML node. A
        /// non-numeric index leaves the table index at 0. An acronym missing from
        /// privateSettingsDicco throws KeyNotFoundException.
        /// </summary>
        static private void UpdatePrivateSettings(string csvpath, string[] linea, IED iedSCL, StringBuilder sb
                        , UpdateDelegate updateStatusDelegate, ref List<string> l_errores, int ind, int tot_lins)
        {
            // actualiza el DataStatus
            int pos_000_1000 = (ind * 1000) / tot_lins;
            sb.Clear();
            sb.Append(UITextLookupConverter.Traduccion("SynchronisingSettingsInCID") + "\t" + (pos_000_1000 / 10).ToString() + "." + (pos_000_1000 % 10).ToString() + "%\n");
            sb.Append(UITextLookupConverter.Traduccion("Setting") + ":\t" + csvpath);
            updateStatusDelegate(sb.ToString());

            int numTablac;
            int.TryParse(linea[1], out numTablac);
            string valorZP = linea[2];
            string acronym = linea[3];
           SettingFormat settingFormat = privateSettingsDicco[acronym];

            string zpValueConvertedToCIDFormat = ConvertAndNormalizeValue(valorZP, settingFormat.setting, numTablac);


            // Settings whose XML node was not found while gathering have no reference and are
            // skipped here.
            if (settingFormat.setting.refToSettingInCID != null)
            {
                SetValueInPrivateSetting(ref settingFormat.setting,zpValueConvertedToCIDFormat, numTablac);
            }

        }

        /// <summary>
        /// Writes a value into the XML node of a private setting; index is 0-based. With several
        /// tables, it uses the child whose sGroup equals index+1, searching only when there are at
        /// least two children. With one table, it uses the first child. When no child fits, a new
        /// element is created and appended, with sGroup set to index+1 when there are several
        /// tables. It returns false only on an exception.
        /// </summary>
        static public bool SetValueInPrivateSetting(ref SettingInfo setting, string newValue, int index = 0)
        {
            XmlNode node=null;
            int nTables = setting.numTablas;
            try
            {
                if (setting.refToSettingInCID != null && setting.refToSettingInCID is XmlNode)
                {
                    if (nTables > 1)
                    {
                        if ((setting.refToSettingInCID as XmlNode).ChildNodes.Count > 1)
                        {
                            foreach (XmlNode tDAIVal in (setting.refToSettingInCID as XmlNode).ChildNodes)
                            {
                                if (tDAIVal.Attributes["sGroup"] != null)
                                {
                                    if (Convert.ToInt16(tDAIVal.Attributes["sGroup"].Value) == index + 1)
                                    {
                                        node = tDAIVal;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                       
                        node= (setting.refToSettingInCID as XmlNode).FirstChild;
                    }
                    if (node != null)
                    {
                        node.InnerText = newValue;

                    }
                    else
                    {
                        XmlDocument xmlDoc = (setting.refToSettingInCID as XmlNode).OwnerDocument;
                        node = xmlDoc.CreateNode(XmlNodeType.Element, "eziv", "Val");
                        if (node != null)
                        {
                            if (nTables == 1)
                            {
                                node.InnerText = newValue;
                            }
                            else
                            {
                                XmlAttribute sGroup = xmlDoc.CreateAttribute("sGroup");
                                // The new child's group is 1-based: index 2 produces sGroup "3".
                                sGroup.Value = (index + 1).ToString();
                                node.Attributes.Append(sGroup);
                                node.InnerText = newValue;
                            }
                            (setting.refToSettingInCID as XmlNode).AppendChild(node);
                        }
                        else
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to create new 'Val' Node");
                        }

                    }
                }
                // It also returns true when the reference is not an XmlNode, in which case nothing
                // is written.
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.Developer, "Error assigning value to tDAI. " + ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Applies one returned row to a user setting by storing the raw ZP value in the setting's
        /// "Value" Attrib, with no conversion. An index below 1 is reported and treated as 1. An
        /// acronym missing from userSettingsDicco throws.
        /// </summary>
        static private void UpdateUserSettings(string csvpath, string[] linea, IED iedSCL, StringBuilder sb
                        , UpdateDelegate updateStatusDelegate, ref List<string> l_errores, int ind, int tot_lins)
        {
            // actualiza el DataStatus
            int pos_000_1000 = (ind * 1000) / tot_lins;
            sb.Clear();
            sb.Append(UITextLookupConverter.Traduccion("SynchronisingSettingsInCID") + "\t" + (pos_000_1000 / 10).ToString() + "." + (pos_000_1000 % 10).ToString() + "%\n");
            sb.Append(UITextLookupConverter.Traduccion("Setting") + ":\t" + csvpath);
            updateStatusDelegate(sb.ToString());

            int numTablac; //Column indicate "Setting index" to work with multiple tables
            int.TryParse(linea[1], out numTablac);
            if (numTablac < 1)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid indexTable " + numTablac.ToString());
                numTablac = 1;
            }
            string valorZP = linea[2];
            string acronym = linea[3];
            SettingFormat settingFormat = userSettingsDicco[acronym];
            if (settingFormat.setting.refToSettingInCID != null && settingFormat.setting.refToSettingInCID is Attrib)
            {
                (settingFormat.setting.refToSettingInCID as Attrib).Value = valorZP;
            }

        }

        /// <summary>
        /// Turns normalised text back into CID text. Integer types keep only the integer part, e.g.
        /// "12.0" becomes "12"; other types keep "integer.fraction", e.g. "1.5". The value must not
        /// be null for integer types.
        /// </summary>
        private static string RenormalizaCadena(string data_type, string value_normalizado)
        {
            if (Setting.es_tipo_entero(data_type))
                return value_normalizado.Split(".".ToArray())[0];
            else
            {
                return value_normalizado;
            }
        }

        /// <summary>
        /// Numeric types become "integer.fraction" through ExtraerEntDecDeCadena, or null when
        /// unparsable. Other types are returned unchanged, including null.
        /// </summary>
        private static string NormalizaCadena(string data_type, string value)
        {
            if (Setting.es_tipo_numerico(data_type))
            {
                string ent, dec;
                if (!ExtraerEntDecDeCadena(value, out ent, out dec))
                    return null;
                return ent + "." + dec;
            }

            return value;
        }

        private static string ConvertAndNormalizeValue(string oldValue, SettingInfo data, int ntable)
        {
            return NormalizePrivateSettingValueFromZP(oldValue, data, ntable);
        }

        /// <summary>
        /// Converts a returned private value to CID format. Numeric CID types are normalised and
        /// renormalised; for example, FLOAT32 "01.50" gives "1.5". Otherwise the ZP type decides:
        /// dotted decimal bytes become hex for OCTET4, dashed hex bytes become hex for OCTET6, and
        /// INT into an octet type goes through the conversion function or a hex word. All other
        /// cases return the value unchanged.
        /// </summary>
        private static string NormalizePrivateSettingValueFromZP(string sourceValue, SettingInfo data, int ntable)
        {
            string convertedValue = sourceValue;
            if (Setting.es_tipo_numerico(data.dataType) == true)
            {
                convertedValue = NormalizaCadena(data.dataType, sourceValue);
                convertedValue = RenormalizaCadena(data.dataType, convertedValue);
            }
            else
            {
                switch (data.zpDataType)
                {
                    case "DIRIP":
                        if (data.dataType.ToUpper() == "OCTET4")
                        {
                            StringBuilder converted = new StringBuilder();
                            // Each decimal part becomes two hex digits, e.g. 255 becomes "FF" and
                            // 1 becomes "01". A part that is not a byte is copied as it is.
                            string[] zpip = sourceValue.Split(".".ToCharArray());
                            for (int i = 0; i < zpip.Length; i++)
                            {
                                string val = zpip[i];
                                byte octet;
                                if (byte.TryParse(val, out octet))
                                    converted.AppendFormat("{0:X2}", octet);
                                else
                                    converted.Append(val);
                            }
                            return converted.ToString();
                        }
                        break;
                    case "MAC":
                        if (data.dataType.ToUpper() == "OCTET6")
                        {
                            StringBuilder converted = new StringBuilder();
                            // Each dash-separated part is read as hex and written back as two
                            // uppercase digits, e.g. "a-1b" gives "0A1B". A part that is not a
                            // byte is copied as it is.
                            string[] zpmac = sourceValue.Split("-".ToCharArray());
                            for (int i = 0; i < zpmac.Length; i++)
                            {
                                string val = zpmac[i];
                                byte octet;
                                if (byte.TryParse(val, System.Globalization.NumberStyles.HexNumber, null, out octet))
                                    converted.AppendFormat("{0:X2}", octet);
                                else
                                    converted.Append(val);
                            }
                            return converted.ToString();
                        }
                        break;
                    case "HORA24":
                        if (data.dataType.ToUpper() == "DATE")
                        {
                            // The X3 specifier has no effect on a string argument, so the value is
                            // returned as it came.
                            return string.Format("{0:X3}", sourceValue);
                        }
                        break;
                    case "INT":

                        if (data.dataType.ToUpper().StartsWith("OCTET"))
                        {
                            // A conversion function counts as absent when it is empty, "NULL",
                            // "null" or "0".
                            if (string.IsNullOrEmpty(data.nFunConv) == false && data.nFunConv != "NULL" && data.nFunConv != "null" && data.nFunConv != "0")
                            {
                                convertedValue = ConvertValueZPToCIDFormat(data.nFunConv, sourceValue, data, ntable);

                            }
                            else
                            {
                                
                                // Without a function, the value is read as one hex word, e.g. "1A"
                                // is 26, and turned into an octet string. A value above FFFF
                                // throws OverflowException.
                                UInt16 numValue = Convert.ToUInt16(sourceValue, 16);
                                convertedValue = TypeConversions.HexUIn16ArrayToOctectString(new UInt16[] { numValue });

                            }
                        }
                        break;
                    default:
                        convertedValue = sourceValue;
                        break;
                }

            }

            return convertedValue;
        }

        /// <summary>
        /// Normalize value coming from CID to ZP format
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string NormalizePrivateSettingValueFromCIDToZP(string sourceValue, SettingInfo data,int ntable)
        {
            string convertedValue = sourceValue;

            if (data.dataType.ToUpper() == "DATE")
            {
                if (data.zpDataType.ToUpper() == "HORA24")
                {
                    byte[] value = TypeConversions.OctetStringToByteArray(sourceValue);
                    return string.Format("{0:X3}", value);
                }
            }
            else if (data.dataType.ToUpper().StartsWith("OCTET"))
            {
                StringBuilder convertedAux = new StringBuilder();
                UInt16 arraySize = Convert.ToUInt16(data.dataType.ToUpper().Replace("OCTET", ""));
                switch (data.zpDataType.ToUpper())
                {
                    case "DIRIP":
                        {
                            
                            byte[] value = TypeConversions.OctetStringToByteArray(sourceValue);
                            convertedAux.AppendFormat("{0:D}.{1:D}.{2:D}.{3:D}", value[0], value[1], value[2], value[3]);
                        }
                        break;
                    case "MAC":
                        {
                            
                            byte[] value = TypeConversions.OctetStringToByteArray(sourceValue);
                            // Each byte is written as two uppercase hex digits joined by dashes,
                            // e.g. bytes 10 and 27 give "0A-1B".
                            convertedAux.AppendFormat("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", value[0], value[1], value[2], value[3], value[4], value[5]);
                        }
                        break;
                    case "INT":
                        {
                            UInt16[] value;
                            if (string.IsNullOrEmpty(data.nFunConv) == false && data.nFunConv != "0" && data.nFunConv.ToUpper() != "NULL")
                            {
                                // Only the bit move takes the CID bytes and gives words; the other
                                // functions take the CID text and give the editor's text.
                                if (data.nFunConv != "BITMOVE")
                                    return (string)ConvertValueCIDToZPFormat(data.nFunConv, sourceValue, data, ntable);
                                value = (UInt16[])ConvertValueCIDToZPFormat(data.nFunConv, TypeConversions.OctetStringToByteArray(sourceValue), data,ntable);
                            }
                            else
                            {
                                value = TypeConversions.OctetStringToUInt16Array(sourceValue);

                            }
                            // Words are joined without separators, so the words 1 and 23 give
                            // "123".
                            for (int i = 0; i < value.Length; i++)
                            {
                                convertedAux.AppendFormat("{0:G}", value[i]);
                            }
                        }
                        break;
                    default:
                        {
                            byte[] value = TypeConversions.OctetStringToByteArray(sourceValue);
                            // Each of the first arraySize bytes is written in decimal with no
                            // separator; a shorter byte array throws IndexOutOfRangeException.
                            for (int i = 0; i < arraySize; i++)
                            {
                                convertedAux.AppendFormat("{0:G}", value[i]);
                            }
                        }
                        break;

                }
                return convertedAux.ToString();
            }
            return convertedValue;
        }

        /// <summary>
        /// Converts a ZP value to a CID octet string with a conversion function, starting from the
        /// setting's current CID value. The parameter text is split on commas and must hold at
        /// least nparamsFunConv items, or the result is null. BITMOVE and WORDMOVE read a pair
        /// count from item 1 and then pairs from item 2 on, each pair being a ZP position followed
        /// by a CID position.
        /// </summary>
        private static string ConvertValueZPToCIDFormat(string convFuncName, string valueToConvert, SettingInfo data,int ntable=0)
        {
            
            string[] funParams = null;
            string val = GetValueFromPrivateSettingInCID(data.refToSettingInCID as XmlNode, ref data, false, ntable);
            uint numParams = data.nparamsFunConv;
            
            if (data.paramFunconv != null)
            {
                funParams = data.paramFunconv.Split(",".ToCharArray());
            }
            
            if (numParams > 0)
            {
                if (funParams == null || funParams.Length < numParams)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of parameters setting:" + data.acronym + " function:" + data.nFunConv);
                    return null;
                }

            }
            switch (convFuncName)
            {
                case "BITMOVE":
                    {
                        byte[] convertedValue = null;
                        // For example, "x,2,0,8,1,9" moves ZP bit 0 to CID bit 8 and ZP bit 1 to
                        // CID bit 9. Because the work starts from the current CID bytes, bits not
                        // listed keep their values.
                        UInt32 numBitstoMove = Convert.ToUInt32(funParams[1]);
                        UInt16 sourceBit;
                        UInt16 destinationBit;
                        if (val != null)
                        {
                            convertedValue = TypeConversions.OctetStringToByteArray(val);
                        }
                        else
                        {
                            // Without a current value, the bytes start at zero. GetArraySize
                            // matches the prefix "Octet" case-sensitively, so other spellings give
                            // an empty array.
                            convertedValue = new byte[GetArraySize(data)];
                        }
                            
                        // The ZP value for a bit move must be a decimal number that fits in 16
                        // bits.
                        UInt16[] orderValue = new UInt16[] { Convert.ToUInt16(valueToConvert) };

                        // The loop step is two, so i visits 2, 4, 6 and so on, and each pass uses
                        // one pair.
                        for (int i = 2; (i - 2) / 2 < numBitstoMove; i = i + 1, i = i + 1)
                        {
                            sourceBit = GetDecimalValueFromParam(funParams, i);
                            destinationBit = GetDecimalValueFromParam(funParams, i + 1);
                            BitMove(orderValue, ref convertedValue, sourceBit, destinationBit);
                        }
                        val = TypeConversions.ByteArrayToOctetString(convertedValue);
                    }
                    break;
                case "CONVERSIONENUMERADA":
                    {

                        // The enumeration table is every item from index 1 on, and true selects
                        // the ZP-to-CID direction.
                        string[] convertionArray = new string[funParams.Length - 1];
                        Array.Copy(funParams, 1, convertionArray, 0, funParams.Length - 1);
                        val = Cymemex.Common.ICFDataManager.Models.Setting.ConversionEnumerada(valueToConvert, convertionArray, true);
                    }
                    break;
                case "WORDMOVE":
                    {
                        uint puntosTabla = Convert.ToUInt32(funParams[1]);
                        UInt16 sourcePos;
                        UInt16 destinationPos;
                        UInt16[] convertedValue = null;
                        if (val != null)
                        {
                            convertedValue = TypeConversions.OctetStringToHexUInt16Array(val);
                        }
                        else
                            convertedValue = new UInt16[GetArraySize(data)];

                        // Both values are decoded as hex words. Each pair copies one word from a
                        // ZP position to a CID position, and words not listed keep their current
                        // CID value.
                        UInt16[] orderValue = TypeConversions.OctetStringToHexUInt16Array(valueToConvert);
                        for (int i = 2; (i - 2) / 2 < puntosTabla; i = i + 1, i = i + 1)
                        {
                            sourcePos = GetDecimalValueFromParam(funParams, i);
                            destinationPos = GetDecimalValueFromParam(funParams, i + 1);
                            Uint16Move(orderValue, ref convertedValue, sourcePos, destinationPos);
                        }
                        val = TypeConversions.HexUIn16ArrayToOctectString(convertedValue);
                    }
                    break;
                default:
                    val = valueToConvert;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Converts a CID value to ZP format with a conversion function, starting from the current
        /// ZP slot for that table. An empty function name returns the value as a string. It uses
        /// the same parameter text as ConvertValueZPToCIDFormat with pairs read in the same order
        /// (ZP position, then CID position), so one description serves both directions. BITMOVE
        /// returns a UInt16 array; the other functions return strings.
        /// </summary>
        private static object ConvertValueCIDToZPFormat(string convFuncName, object valueToConvert, SettingInfo data, int ntable=0)
        {
            string[] funParams = null;
            // Read before anything else, so a null ZP list or a table index past its end throws
            // here.
            string zpValue = data.ValuesInZplusFormat[ntable];
            if (string.IsNullOrEmpty(convFuncName) == true)
            {
                return valueToConvert as string;
            }

            if (string.IsNullOrEmpty(data.paramFunconv) == false)
            {
                funParams = data.paramFunconv.Split(",".ToCharArray());
            }
            uint numParams = data.nparamsFunConv;
            if (funParams != null && funParams.Length < numParams)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of parameters setting:" + data.acronym + " function:" + data.nFunConv);
                return null;
            }
            switch (convFuncName)
            {
                case "BITMOVE":
                    {
                        UInt16[] convertedValue = null;
                        if (funParams.Length < 3)
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of parameters setting:" + data.acronym + " function:" + data.nFunConv);
                            return null;
                        }
                        UInt32 numBitstoMove = Convert.ToUInt32(funParams[1]);
                        if (numBitstoMove > funParams.Length - 1)
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of parameters setting:" + data.acronym + " function:" + data.nFunConv);
                            return null;
                        }
                        if (zpValue != null && zpValue != "null")
                        {
                            // An existing ZP value is parsed as one decimal word. Otherwise
                            // GetZpArraySize gives the word count, 1 unless the ZP type starts
                            // with "Octet".
                            convertedValue = new UInt16[] { Convert.ToUInt16(zpValue) };
                        }
                        else
                        {
                            convertedValue = new UInt16[GetZpArraySize(data)];
                        }
                         
                        UInt16 sourceBit;
                        UInt16 destinationBit;
                        // i advances twice per pass, once in the body and once in the loop header.
                        // For example, "x,2,0,8,1,9" sets ZP bit 0 from CID bit 8 and ZP bit 1
                        // from CID bit 9.
                        for (int i = 2; (i - 2) < numBitstoMove*2; i = i + 1)
                        {
                            destinationBit = GetDecimalValueFromParam(funParams, i);
                            sourceBit = GetDecimalValueFromParam(funParams, ++i);
                            BitMove((byte[])valueToConvert, ref convertedValue, sourceBit, destinationBit);
                        }
                        return convertedValue;
                    }
                case "CONVERSIONENUMERADA":
                    {
                        if (funParams.Length < 3)
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of parameters setting:" + data.acronym + " function:" + data.nFunConv);
                            return null;
                        }
                        // This direction takes the enumeration table from item 2 on, whereas
                        // ZPToCID takes it from item 1. false selects the CID-to-ZP direction.
                        string[] convertionArray = new string[funParams.Length - 2];
                        Array.Copy(funParams, 2, convertionArray, 0, funParams.Length - 2);
                        zpValue = Cymemex.Common.ICFDataManager.Models.Setting.ConversionEnumerada((string)valueToConvert, convertionArray, false);
                    }
                    break;
                case "WORDMOVE":
                    {
                        
                        uint puntosTabla = Convert.ToUInt32(funParams[1]);
                        UInt16 sourcePos;
                        UInt16 destinationPos;
                        if (puntosTabla > funParams.Length - 1)
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of parameters setting:" + data.acronym + " function:" + data.nFunConv);
                            return null;
                        }

                        UInt16[] convertedValue = null;

                        if (funParams.Length < 3)
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid number of parameters setting:" + data.acronym + " function:" + data.nFunConv);
                            return null;
                        }

                        if (zpValue != null && zpValue != "null")
                        {
                            convertedValue = TypeConversions.OctetStringToHexUInt16Array(zpValue);
                        }
                        else
                            convertedValue = new UInt16[GetZpArraySize(data)];

                        UInt16[] cidvalue = TypeConversions.OctetStringToHexUInt16Array((string)valueToConvert);

                        // Mirrors the BITMOVE loop: each pair copies one CID word into one ZP
                        // word.
                        for (int i = 2; (i - 2) < puntosTabla*2; i=i+1)
                        {
                            destinationPos = GetDecimalValueFromParam(funParams, i);
                            sourcePos = GetDecimalValueFromParam(funParams,++i);
                            Uint16Move(cidvalue, ref convertedValue, sourcePos, destinationPos);
                        }
                        if(convertedValue!=null)
                        zpValue = TypeConversions.HexUIn16ArrayToOctectString(convertedValue);

                    }
                    break;
                default:
					zpValue = (string)valueToConvert;
                    break;
            }
            return zpValue;
        }

        /// <summary>
        /// Copies one bit from the ZP words into the CID bytes, setting or clearing the destination
        /// bit to match the source. An invalid bit position is reported to developers and leaves
        /// the destination unchanged.
        /// </summary>
        private static void BitMove(UInt16[] sourceValue, ref byte[] destinationValue, UInt16 sourceBit, UInt16 destinationBit)
        {
            try
            {
                if (sourceValue.IsBitSet(sourceBit) == true)
                {
                    CYMEMEXTools.SetBit(destinationValue, destinationBit);


                }
                else
                {
                    CYMEMEXTools.UnSetBit(destinationValue, destinationBit);
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid parameters in BitMove function " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Reverse of the method above: copies one bit from the CID bytes into the ZP words, with
        /// the same error handling.
        /// </summary>
        private static void BitMove(byte[] sourceValue, ref UInt16[] destinationValue, UInt16 sourceBit, UInt16 destinationBit)
        {
            try
            {
                if (sourceValue.IsBitSet(sourceBit) == true)
                {
                    destinationValue.SetBit(destinationBit);

                }
                else
                {
                    destinationValue.UnSetBit(destinationBit);
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid parameters in BitMove function " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Byte count of a CID octet type, e.g. "Octet16" gives 16. Only the exact prefix "Octet"
        /// is recognised; anything else gives 0.
        /// </summary>
        private static UInt16 GetArraySize(SettingInfo data)
        {
            if (data.dataType.StartsWith("Octet"))
            {
                return Convert.ToUInt16(data.dataType.Replace("Octet", ""));
            }
            return 0;
        }

        /// <summary>
        /// Word count of a ZP octet type. It defaults to 1 so a plain value still has one word to
        /// receive bits.
        /// </summary>
        private static UInt16 GetZpArraySize(SettingInfo data)
        {
            if (data.zpDataType.StartsWith("Octet"))
            {
                return Convert.ToUInt16(data.zpDataType.Replace("Octet", ""));
            }
            return 1;
        }

       
        /// <summary>
        /// Reads a position parameter in decimal, or in hex when it has a "0x" prefix. For example,
        /// "0x1F" gives 31 and "12" gives 12. Text that does not fit in 16 bits, or an index past
        /// the end of the array, throws.
        /// </summary>
        private static UInt16 GetDecimalValueFromParam(string[] funParams, int index)
        {
            if (funParams[index].StartsWith("0x"))
            {
                return Convert.ToUInt16(funParams[index],16);
            }
            return Convert.ToUInt16(funParams[index]);
        }

        /// <summary>
        /// Copies one word from a source position to a destination position. An out-of-range
        /// position is reported to developers and nothing is copied.
        /// </summary>
        private static void Uint16Move(UInt16[] sourceValue, ref UInt16[] destinationValue, UInt16 sourcePos, UInt16 destinationPos)
        {
            try
            {
                UInt16 val = sourceValue[sourcePos];
                destinationValue[destinationPos] = val;

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid parameters in Uint16Move function " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Applies the returned active-table row. Column 0 holds the path and column 2 the group
        /// number. When the number parses and a SettingControl exists, actSG changes only if it
        /// differs and does not exceed numOfSGs, bumping the revision while updateParamRev is on.
        /// The active-table feature is then resynced from the SCL value even when nothing changed.
        /// </summary>
        static private void ModifyActiveTableIfNeeded(IED iedSCL, string[] tableInfo)
        {
            string IEDName = DataOperators.GetIEDName_FromIED(iedSCL);
            string settingControlPath = "IED[@name='" + IEDName + "']/AccessPoint/Server/LDevice/LN0/SettingControl";
            DataUnit element;
            // A path with more than one '/' names a logical device. For example,
            // "_R1/PROT/LN0$SP$SGCB$actSG" split on '/' and '$' gives "PROT" as part 1, which
            // selects that LDevice's SettingControl.
            if (tableInfo[0].Count(ch => ch == '/') > 1)
            {
                string[] parts_all = tableInfo[0].Split("/$".ToCharArray());
                string LD1 = parts_all[1];
                settingControlPath = "IED[@name='" + IEDName + "']/AccessPoint/Server/LDevice[@inst='" + LD1 + "']/LN0/SettingControl";
            }
            object tSetControl = iedSCL.FindEquivalentInSCL(settingControlPath);
            UInt16 activeTable = 1;
            if (UInt16.TryParse(tableInfo[2], out activeTable) == true)
            {
                if (tSetControl is tSettingControl)
                {
                    if ((tSetControl as tSettingControl).actSG != activeTable)
                    {

                        if ((tSetControl as tSettingControl).numOfSGs >= activeTable)
                        {
                            (tSetControl as tSettingControl).actSG = activeTable;
                            if (updateParamRev == true)
                            {
                                CIDOperators.UpdateParamRev(iedSCL, settingControlPath);
                            }
                        }
                        else
                            CentralConsoleAndErrorManager.ThrowError("Invalid value for active table:" + activeTable + " Value out of range");
                    }
                    element = DataOperators.GetReferencedElement("%$.References.61850.SYS.SGCB.Features.ID_TABLAACTIVA%", iedSCL);
                    if(element != null)
                    {
                        Attrib featureAttrib = element as Attrib;
                        object numTabla = featureAttrib.SCLConvFromCID();
                        // The feature is overwritten only when its trimmed text differs from the
                        // value converted from the CID.
                        if (numTabla != null && featureAttrib.Value.ToString().Trim() != numTabla.ToString().Trim())
                            featureAttrib.Value = numTabla.ToString();
                    }


                }
            }
            else
            {
                // A failed TryParse sets the out value to 0, so the message shows 0 rather than
                // the returned text.
                CentralConsoleAndErrorManager.ThrowError("Invalid value for active table:" + activeTable + " Value is not an integer");
            }
        }

        /// <summary>
        /// Receives the progress text that the Update* helpers build for the status display.
        /// </summary>
        private delegate void UpdateDelegate(string s);

        /// <summary>
        /// Builds a user-setting acronym: "CFG", then Order when it is 0 or more (otherwise Id),
        /// then "_" and the upper-cased "name" attribute. For example, Order 3 and name "Trip" give
        /// "CFG3_TRIP". A missing name attribute makes ToUpper throw if the lookup returns null.
        /// </summary>
        private static string GetUserSettingAcronym(DataUnit setting)
        {
            string acronym = "CFG";
            if (setting.Order > -1)
            {
                acronym += setting.Order.ToString();
            }
            else
                acronym +=setting.Id;

            acronym = acronym + "_" + setting.GetAttributeValue("name").ToUpper();
            return acronym;
        }
        #endregion
        #region Private members

        /// <summary>
        /// Set once in the constructor; the subscription made through it is what routes
        /// section-view events to LaunchZIVercomplus.
        /// </summary>
        private IEventAggregator eventAggregator;
        private const string USERSETTINGSTEREOTYPE = "tSetting::tUserSetting_IRV::tUserSettingWithCVal";
        #endregion
    }
}
