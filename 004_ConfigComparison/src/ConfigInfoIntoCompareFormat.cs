/*
 * Converts one configuration file into a single ConfigToCompare XML document in the comparison
 * temp folder, and reports status through a result text file in the same folder.
 * GetConfigInfoInCompareFormat chooses a path by file extension. XML files are routed by their
 * root element to the preferences or file-set handlers, TCF archives are first unpacked to an SCL
 * file, and CID, IID and ICD files are read directly. For SCL input it checks the model, has an
 * external tool convert the file to an ICF model, then builds header, CID, settings,
 * control-configuration, preferences and SoE sections, which CreateConfigToCompare joins in a
 * fixed order. Every helper logs to the static ResultFileName, so the public method must set that
 * field first; several helpers log a specific failure but return a broader code.
 */
using LogicBuildSpace;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services.ExternalApplicationService;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.XMLLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using ConfigToolCommons.Functions;

namespace ConfigComparison
{
    /// <summary>
    /// Stateless apart from the static ResultFileName, which the public entry method resets on each
    /// call and which all error logging here writes to.
    /// </summary>
    public class ConfigInfoIntoCompareFormat
    {
        /// <summary>
        /// Full path of the result text file for the current conversion. It is static, so it is
        /// shared by all instances, and helpers called before GetConfigInfoInCompareFormat assigns
        /// it would log to a stale or null path.
        /// </summary>
        private static string ResultFileName;

        /// <summary>
        /// Status codes returned by the methods in this class. Each one is a key of
        /// InternalErrorCode, which maps it to a text key that is translated before being written
        /// to the result file.
        /// </summary>
        private const int ERROR_NOERROR = 0;
        private const int ERROR_FILE_UNREACHABLE_NOTFOUND = 1;
        private const int ERROR_INVALIDCONFIGURATIONFILE = 2;
        private const int ERROR_MODEL_NOTDATABASE = 3;
        private const int ERROR_ZIVERCOMPLUS = 4;
        private const int ERROR_ZIVERCOMPLUSMODELNOTFOUND = 5;
        private const int ERROR_INTERNALERROR = 6;
        private const int ERROR_INVALIDFILETYPE = 7;
        private const int ERROR_ZIVERCOMPLUSVERSION = 8;
        private const int ERROR_EXTRACTCID = 9;
        private const int ERROR_CONFIGINFONOTFOUND = 10;
        private const int ERROR_CREATECFP = 11;
        private const int ERROR_CREATESETTINGWITHDESC = 12;
        private const int ERROR_CREATEZIVSETTING = 13;
        private const int ERROR_INVALIDSCL = 14;
        private const int ERROR_INVALIDICF = 15;
        private const int ERROR_INVALIDFILESET = 16;

        /// <summary>
        /// Maps each status code to a translation key for UITextLookupConverter.Traduccion. The
        /// indexer throws for a code with no entry, so every value that reaches a lookup must be
        /// one of 0 to 16.
        /// </summary>
        private static Dictionary<int, string> InternalErrorCode = new Dictionary<int, string>()
        {
            {0,"OK"},
            {1,"FileUnreachableOrNotFound"},
            {2,"InvalidConfigurationBinFile"},
            {3,"ModelNotAvaialbleDatabase"},
            {4,"ZIVercomplusNotInstalled"},
            {5,"ModelPrpNotFoundZivercomPlus"},
            {6,"InternalError"},
            {7,"InvalidFileType"},
            {8,"ZIVercomplusVersionNotSupportsIntelliTool"},
            {9,"OpeningCIDError"},
            {10,"ConfigInfoNotFound"},
            {11,"ErrorCreatingCFP"},
            {12,"ErrorCreatingSettingsWithDesc"},
            {13,"ErrorCreatingSettingsWithDesc"},
            {14, "InvalidSCL"},
            {15, "InvalidICF"},
            {16, "InvalidSettingFile"},
        };

        public ConfigInfoIntoCompareFormat()
        {
        }
        /// <summary>
        /// Converts the given file into the IToolComparison format. Valid types: "CID, IID, ICD, TCF, XML".
        /// </summary>
        /// <returns>Returns an integer with the code result of the function. If the code is not 0, the error message can be got in the resultFile from the path     
        /// GlobalVariables.IToolComparisonTempFolderPath+resultFileName</returns>
        public int GetConfigInfoInCompareFormat(string fullFileName, string newFileName, string resultFileName, bool clearTempCompareFolder)
        {
            // The per-format elements declared below start as null. A section whose element is
            // still null when CreateConfigToCompare runs is left out of the output.
            int errorCode = ERROR_NOERROR;
            SCL loadedSCL = null;
            string fileExtension = "", fileName = "", tmpPath = "";
            XElement elementICF = null;
            XElement elementXML = null;
            XElement elementTCF = null;
            string internalCode = null;
            string configName = string.Empty;
            string fileNameSCL = string.Empty;
            string cfpGenerator = string.Empty;
            XElement SettingsElements = null;
            XElement elementSoE = null;

            // Recreating the temp folder here removes outputs from earlier runs before the result
            // file is created inside it.
            if (clearTempCompareFolder)
                CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.IToolComparisonTempFolderPath, true, true);

            // The temp folder path is concatenated directly with resultFileName, with no separator
            // inserted, while the output path further down adds a backslash.
            ResultFileName = GlobalVariables.IToolComparisonTempFolderPath + resultFileName ;
            CentralConsoleAndErrorManager.CreateErrorFile(ResultFileName);

            // From this point every failure is written to the result file before a code is
            // returned.
            if (!File.Exists(fullFileName))
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_FILE_UNREACHABLE_NOTFOUND]));
                return ERROR_FILE_UNREACHABLE_NOTFOUND;
            }
            // SplitExtensionFromFilename fills fileName and fileExtension through ref parameters.
            // Upper-casing afterwards makes the check case-insensitive, so "cid" and "Cid" both
            // become "CID" and pass.
            CYMEMEX_Path.SplitExtensionFromFilename(fullFileName, ref fileName, ref fileExtension);

            //Check if filename or source file extension is valid
            fileExtension = fileExtension.ToUpper();
            if (fileExtension != "CID" && fileExtension != "IID" && fileExtension != "ICD" &&
                fileExtension != "TCF" && fileExtension != "XML")
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDFILETYPE]));
                return ERROR_INVALIDFILETYPE;
            }
            // The XML branches return directly from inside the switch. They skip the TCF cleanup,
            // and their result file does not get the status first line that AddErrorCodeFirstLine
            // writes at the end.
            if (fileExtension == "XML")
            {
                elementXML = XElement.Load(fullFileName);
                if (elementXML != null)
                {
                    var root = elementXML.Name.ToString();
                    switch (root)
                    {
                        // A root named "device" is handled as a device-preferences file; a root
                        // named "fileSetCYMEMEX" is handled as a settings file set. Any other root
                        // is rejected as an invalid file type.
                        case "device":
                            errorCode = CheckDPFConfigFile(elementXML, newFileName);
                            return errorCode;
                        case "fileSetCYMEMEX":
                            errorCode = CheckFilesetConfigFile(elementXML, fullFileName, newFileName);
                            return errorCode;
                        default:
                            CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDFILETYPE]));
                            return ERROR_INVALIDFILETYPE;
                    }
                }
            }
            else if (fileExtension == "TCF")
            {
                // For TCF input, the loader returns the embedded SCL name, the ICF element and the
                // TCF element. The ICF element is then saved to disk, and tmpPath points at that
                // file, so the SCL loader below can read it like a plain CID. elementTCF is kept
                // and later becomes the preferences section.
                if (TCFFunctions.LoadTCFAndGetElements(fullFileName, ref fileNameSCL, ref elementICF, ref elementTCF, true))
                    TCFFunctions.XElementSaveToFile(fileNameSCL, elementICF, "SCL", ref tmpPath);
                else
                {
                    CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDCONFIGURATIONFILE]));
                    // Every return from the TCF step onwards calls DeleteFilesIncludedInTCF with
                    // the original file name, whatever the input type was.
                    TCFFunctions.DeleteFilesIncludedInTCF(fullFileName);
                    return ERROR_INVALIDCONFIGURATIONFILE;
                }
            }
            else
                tmpPath = fullFileName;


            //Check if the given file is a valid SCL file
            loadedSCL = CIDLoader.LoadCID(tmpPath, ref cfpGenerator, ref internalCode, true);
            // At least one IED is required, because IsModelInDatabase and later steps read IED[0].
            if (loadedSCL == null || loadedSCL.IED == null || !loadedSCL.IED.Any())
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDCONFIGURATIONFILE]));
                TCFFunctions.DeleteFilesIncludedInTCF(fullFileName);
                return ERROR_INVALIDCONFIGURATIONFILE;
            }


            // The model has to be known locally before any conversion runs. This is checked on the
            // first IED only.
            if (!IsModelInDatabase(loadedSCL))
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_MODEL_NOTDATABASE]));
                TCFFunctions.DeleteFilesIncludedInTCF(fullFileName);
                return ERROR_MODEL_NOTDATABASE;
            }

            ICFModel loadedICFMain = null;
            // The ICF model comes from the external conversion tool, not from loadedSCL. Header,
            // control-configuration, settings and SoE data are all read from its first IED.
            errorCode = ExtractCIDInfo2ICF(tmpPath, ref loadedICFMain);
            if(errorCode == ERROR_NOERROR)
            {
                IED mainIED = loadedICFMain.IEDs[0];
                // Trimming extra IEDs before CreateLoadedSCL means the CID section holds only the
                // first IED.
                RemoveAllIEDsExceptMainIED(ref loadedSCL);
                XElement elementConfigData = null;
                // Each following step runs only if the one before it returned ERROR_NOERROR.
                // configName from this step is needed to name the .cfp file used when settings
                // descriptions are requested.
                errorCode = CreateConfigData(mainIED, out configName, out elementConfigData);
                if (errorCode == ERROR_NOERROR)
                {
                    errorCode = CreateSettingsData(mainIED, configName, ref SettingsElements);

                    if (errorCode == ERROR_NOERROR)
                    {
                        errorCode = CreateLoadedSCL(loadedSCL, out elementICF);

                        if (errorCode == ERROR_NOERROR)
                        {
                            // For CID, IID and ICD input elementTCF is still null, so
                            // CreateDPFData returns null and no preferences section is written.
                            // Only TCF input produces one here.
                            elementTCF = CreateDPFData(elementTCF);
                            errorCode = CreateSoEData(mainIED, out elementSoE);
                            XElement elementHeader = CreateHeader(mainIED);
                            
                            // The comparison file is written only after the CID section has been
                            // built successfully. A settings step that yields null simply leaves
                            // that section out.
                            CreateConfigToCompare(elementHeader, elementICF, elementTCF, SettingsElements, elementConfigData, elementSoE, 
                                GlobalVariables.IToolComparisonTempFolderPath + "\\" + newFileName);
                        }

                    }
                }
            }
            TCFFunctions.DeleteFilesIncludedInTCF(fullFileName);
            // The translated status text goes first in the result file, also on success. For
            // example, errorCode 0 looks up "OK", and that translated text heads the file.
            AddErrorCodeFirstLine(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[errorCode]));
            return errorCode;
        }

        /// <summary>
        /// Validates a preferences XML against the DPF subgroup schema and, if it is valid, writes
        /// a comparison file that contains only the DPF section.
        /// </summary>
        private int CheckDPFConfigFile(XElement elementXML, string newFileName)
        {
            int errorCode = ERROR_NOERROR;
            XDocument doc = new XDocument(elementXML);
            XmlSchemaValidator validator = new XmlSchemaValidator();
            if (validator.ValidXmlDoc(doc, Constants.DPFSubgroupSchemaPath))
            {
                var elementAux = CreateDPFData(elementXML);
                // The header and all other sections are passed as null. CreateConfigToCompare
                // still writes the file, because the DPF element is non-null.
                CreateConfigToCompare(null, null, elementAux, null, null, null, GlobalVariables.IToolComparisonTempFolderPath + "\\" + newFileName);
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDCONFIGURATIONFILE]));
                return ERROR_INVALIDCONFIGURATIONFILE;
            }
            return errorCode;
        }

        /// <summary>
        /// A "fileSetCYMEMEX" XML is passed to IxnebexComPlus as the settings source file itself. The
        /// header then carries only the model name.
        /// </summary>
        private int CheckFilesetConfigFile(XElement elementXML, string fullFileName, string newFileName)
        {
            int errorCode = ERROR_NOERROR;
            XElement settingsElement = null;
            XDocument doc = new XDocument(elementXML);
            XmlSchemaValidator validator = new XmlSchemaValidator();
            if (validator.ValidXmlDoc(doc, Constants.FileSetSchemaPath))
            {
                // Element("model") must exist in a document that passed the schema check;
                // otherwise .Value would be read from null. The model string is trimmed before it
                // goes to the external application.
                string modelStr = elementXML.Element("model").Value;
                // No ExportInfo is passed, so the command is built without a -config argument. The
                // original file is given as the settings source, in place of the default
                // SettingsFromCIDToFileSet path.
                errorCode = CallZivercomPlusToGetDesc(null, modelStr.Trim(), fullFileName);
                if (errorCode == ERROR_NOERROR)
                {
                    errorCode = GetSettingsElementWithDes(out settingsElement);
                    if (errorCode == ERROR_NOERROR)
                    {
                        // The header here holds only ModelName. CreateConfigToCompare writes the
                        // file because the header is non-null, even when settingsElement is null.
                        XElement elementHeaderData = new XElement("Header",
                            new XElement("ModelName", modelStr)
                        );
                        CreateConfigToCompare(elementHeaderData, null, null, settingsElement, null, null, GlobalVariables.IToolComparisonTempFolderPath + "\\" + newFileName);
                    }
                }
                // A failure from either inner call is logged here under its own code, so 5, 6 or 8
                // can be returned as they are.
                if (errorCode != ERROR_NOERROR)
                {
                    CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[errorCode]));
                    return errorCode;
                }
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDCONFIGURATIONFILE]));
                return ERROR_INVALIDCONFIGURATIONFILE;
            }
            return errorCode;
        }

        /// <summary>
        /// Passes the lines and index 0 to ForArray.Insert, then writes the returned array back
        /// over the file. Nothing happens if the file does not exist.
        /// </summary>
        private void AddErrorCodeFirstLine(string path, string internalCode)
        {
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);
                lines = ForArray.Insert(lines, 0, internalCode);
                File.WriteAllLines(path, lines);
            }
        }
        /// <summary>
        /// Runs the external conversion tool, found in the current working directory, with the
        /// CID2ICF command. It writes temp.icf into the temp folder, and that ICF is loaded into
        /// icfExtern.
        /// </summary>
        private int ExtractCIDInfo2ICF(string fileNameSCL, ref ICFModel icfExtern)
        {
            int errorCode = 0;
            string fileNameTempICF = GlobalVariables.IToolComparisonTempFolderPath + "temp.icf";
            string startupPath = Directory.GetCurrentDirectory();
            string arguments = " -app cli "
                    + " -cmd CID2ICF " +
                " -bn \"" + fileNameSCL + "\"" +
                " -fileName \"" + fileNameTempICF + "\"";

            //Create ICF from CID
            ExternalApplicationService.LaunchExternalExe(startupPath + "\\ZIVeNetTool.exe", arguments);
            // Success of the external run is judged only by whether the output file exists; the
            // exit status is not read here.
            if (File.Exists(fileNameTempICF))
            {
                using (ICFFileHandler loader = new ICFFileHandler(fileNameTempICF, true))
                {
                    if (!loader.Validate())
                    {
                        errorCode = ERROR_INVALIDICF;
                    }
                    else
                    {
                        // icfExtern is assigned before its IEDs are checked, so the caller can
                        // receive a non-null model even though an error code is returned.
                        icfExtern = DataSource.GetExternalICFFromFile(loader);
                        if (icfExtern == null || icfExtern.IEDs == null || icfExtern.IEDs[0] == null)
                        {
                            errorCode = ERROR_INVALIDICF;
                        }
                    }
                }
                // The temporary ICF is deleted after it has been read, including when validation
                // failed.
                File.Delete(fileNameTempICF);
            }
            else
            {
                errorCode = ERROR_EXTRACTCID;
            }
            // The specific cause is logged, then mapped to the general code. For example, a failed
            // Validate logs "InvalidICF" (15) and returns 2.
            if(errorCode != ERROR_NOERROR)
            { 
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[errorCode]));
                errorCode = ERROR_INVALIDCONFIGURATIONFILE;
            }
            return errorCode;
        }
        /// <summary>
        /// True only when the ICD file path found for the first IED's model exists on disk and
        /// ProfilesFunctions also accepts that model's IDF file.
        /// </summary>
        private bool IsModelInDatabase(SCL loadedSCL)
        {
            string zProtectiveDeviceType1 = CIDOperators.GetModel(loadedSCL.IED[0]);
            if (File.Exists(ProfilesFunctions.GetICDFile(zProtectiveDeviceType1)) && ProfilesFunctions.IsIDFFileForModel(zProtectiveDeviceType1))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Builds the Header section from IED[0] of the SCL linked to the ICF IED: type becomes
        /// ModelName, manufacturer becomes ModelFamily, and name becomes IEDName. DynamicModel
        /// comes from ExtMthdsICF.DynamicModel.
        /// </summary>
        private XElement CreateHeader(IED ied)
        {
            SCL loadedSCL = ied.RelatedSCL;
            var zProtectiveDeviceModel = loadedSCL.IED[0].type;
            var zProtectiveDeviceFamiliy = loadedSCL.IED[0].manufacturer;
            var iedName = loadedSCL.IED[0].name;
            loadedSCL.ShouldSerializeProcess();
            var isDynamic = ExtMthdsICF.DynamicModel(ied);
            XElement elementHeaderData = new XElement("Header",
                new XElement("ModelName", zProtectiveDeviceModel),
                new XElement("ModelFamily", zProtectiveDeviceFamiliy),
                new XElement("DynamicModel", isDynamic),
                new XElement("IEDName", iedName)
            );
            return elementHeaderData;
        }
        /// <summary>
        /// Serializes the "ConfigInfo" group of the IED header into a CtrlConfig element and
        /// returns the value of its configName attribute.
        /// </summary>
        private int CreateConfigData(IED ied, out string configName, out XElement elementConfigData)
        {
            int errorCode = ERROR_NOERROR;
            configName = "";
            elementConfigData = null;
            // Single throws unless the header group has exactly one child group named
            // "ConfigInfo".
            var group = (ied.Header.Info as Group)?.Groups.Single((grp) => grp.Name == "ConfigInfo");

            var ConfigInfoElements = group.GetAllChildrenDeep();
            // Every descendant with an empty _desc gets the value of Desc copied in, before the
            // group is serialized.
            foreach (var elem in ConfigInfoElements)
            {
                if (string.IsNullOrEmpty(elem._desc))
                {
                    elem._desc = elem.Desc;
                }
            }

            // Single throws unless exactly one Attrib named configName is found among the
            // descendants.
            configName = (ConfigInfoElements.OfType<Attrib>().Single((at => at.Name == "configName")).Value).ToString();
            elementConfigData = Xml_CYMEMEX_Extensions.ToXElement(group, true);
            if (elementConfigData != null)
            {
                elementConfigData.Name = "CtrlConfig";
                // Only the "id" attribute is dropped from the root. All other root attributes are
                // kept in their original order.
                var attributes = elementConfigData.Attributes().Where((grp) => grp.Name != "id");
                elementConfigData.ReplaceAttributes(attributes);
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_CONFIGINFONOTFOUND]));
                // The ConfigInfoNotFound text is logged, but the caller receives
                // ERROR_INTERNALERROR.
                errorCode = ERROR_INTERNALERROR;
            }
            return errorCode;
        }
        /// <summary>
        /// Renames the element to DPF, replaces all of its attributes with one translation-key desc
        /// attribute, and changes it in place. A null input is returned as null.
        /// </summary>
        private XElement CreateDPFData(XElement elementDPF)
        {
            if (elementDPF != null)
            {
                elementDPF.Name = "DPF";
                elementDPF.RemoveAttributes();
                XAttribute attrib = new XAttribute("desc", "trl:Preferences");
                elementDPF.Add(attrib);
            }
            return elementDPF;
        }
        /// <summary>
        /// Builds the SoE-FR section from the second entry under the header Checksums. It always
        /// returns ERROR_NOERROR; elementSoE stays null when Checksums is not a Group or that entry
        /// is not a ComplexAttrib.
        /// </summary>
        private int CreateSoEData(IED ied, out XElement elementSoE)
        {
            int errorCode = ERROR_NOERROR;
            elementSoE = null;

            var information = DataOperators.GetReferencedElement("%$.Header.Info.0.Checksums%", ied, false, true);
            if (information is Group)
            {
                var groupErrors = DataOperators.GetReferencedElement("%$.Header.Info.0.Checksums.1%", ied, false, true) as ComplexAttrib;
                if (groupErrors != null)
                {
                    elementSoE = Xml_CYMEMEX_Extensions.ToXElement(groupErrors, true);

                    if (elementSoE != null)
                    {
                        elementSoE.Name = "SoE-FR";
                        // Attributes are stripped and replaced by one desc translation key, as in
                        // the DPF section.
                        elementSoE.RemoveAttributes();
                        XAttribute attrib = new XAttribute("desc", "trl:SoEEvents");
                        elementSoE.Add(attrib);
                    }
                }                
            }
            return errorCode;
        }

        /// <summary>
        /// When LoadSettingsIfNecessary returns false, nothing runs, and ERROR_NOERROR is returned
        /// with SettingsElements left unchanged. The caller passes null, so the settings section is
        /// then left out.
        /// </summary>
        private int CreateSettingsData(IED ied, string configName, ref XElement SettingsElements)
        {
            int errorCode = ERROR_NOERROR;
            List<string> settingsGroupIds = new List<string>();
            // fileSet must be created before GetFileSetWithDesc asks IxnebexComPlus for
            // descriptions.
            if (fileSet.LoadSettingsIfNecessary(ied, ref settingsGroupIds))
            {
                fileSet.CreateFileSet(ied);
                errorCode = GetFileSetWithDesc(ied, configName);
                if(errorCode == ERROR_NOERROR)
                    errorCode = GetSettingsElementWithDes(out SettingsElements);

            }
            return errorCode;
        }

        /// <summary>
        /// Reads the file that IxnebexComPlus writes to SettingsFromFileSetToCID. If it holds no
        /// cymemex_Settings element, the result is ERROR_NOERROR with null.
        /// </summary>
        private int GetSettingsElementWithDes(out XElement SettingsElements)
        {
            int errorCode = ERROR_NOERROR;
            IEnumerable<XElement> querySettings = null;
            SettingsElements = null;
            if (File.Exists(GlobalVariables.SettingsFromFileSetToCID))
            {
                var docSettingsHandler = XElement.Load(GlobalVariables.SettingsFromFileSetToCID);
                if (docSettingsHandler != null)
                {
                    XDocument doc = new XDocument(docSettingsHandler);
                    XmlSchemaValidator validator = new XmlSchemaValidator();
                    if (validator.ValidXmlDoc(doc, Constants.FileSetSchemaPath))
                    {
                        // Only the first cymemex_Settings element found is used. It gains a desc
                        // translation key, the same way the DPF and SoE sections do.
                        XML_basics.LoadDocument(GlobalVariables.SettingsFromFileSetToCID);
                        querySettings = XML_basics.GetAllElementsWithName(docSettingsHandler, "cymemex_Settings");
                        SettingsElements = querySettings.FirstOrDefault();
                        if (SettingsElements != null)
                        {
                            XAttribute attrib = new XAttribute("desc", "trl:ProtectionAndControlSettings");
                            SettingsElements.Add(attrib);
                        }

                    }
                    else
                    {
                        CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDFILESET]));
                        errorCode = ERROR_INTERNALERROR;
                    }
                }
                else
                {
                    CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_CREATEZIVSETTING]));
                    errorCode = ERROR_INTERNALERROR;
                }
            }
            else
            {
                errorCode = ERROR_INTERNALERROR;
            }
            return errorCode;
        }
        /// <summary>
        /// Prepares the SCL for the CID section by removing module-private nodes and the Services
        /// element of the first IED, then serializing it. Both changes are made to the caller's
        /// object.
        /// </summary>
        private int CreateLoadedSCL(SCL loadedSCL, out XElement elementSCL)
        {
            CIDOperators.RemoveCYMEMEXModulePrivateNodes(loadedSCL);
            loadedSCL.IED[0].Services = null;//This is invalid with our schema file

            elementSCL = Xml_CYMEMEX_Extensions.ToXElement(loadedSCL, false);
            if (elementSCL == null)
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_INVALIDSCL]));
                return ERROR_INTERNALERROR;
            }
            return ERROR_NOERROR;
        }

        /// <summary>
        /// Writes the comparison document only when at least one of header, SCL, DPF or SoE is
        /// present; settings or control configuration alone are not enough, and the method then
        /// returns false without writing. Sections go in a fixed order (header, CID, settings,
        /// control configuration, preferences, SoE), each one preceded by an XML comment naming it.
        /// Callers here ignore the return value.
        /// </summary>
        private bool CreateConfigToCompare(XElement elementHeaderData, XElement elementSCL, XElement elementDPFInfo,
                            XElement elementSettings, XElement elementConfigInfo, XElement elementSoEInfo, string newFileName, string filenameCID = null)
        {
            if (elementSCL != null || elementDPFInfo != null || elementHeaderData != null || elementSoEInfo != null)
            {
                XComment xmlComment;
                XElement root = new XElement("ConfigToCompare");
                XDocument xmlDocToCompare = new XDocument(root);

                if (elementHeaderData != null)
                {
                    xmlComment = new XComment("Model Information section");
                    root.Add(xmlComment);
                    root.Add(elementHeaderData);
                }
                if (elementSCL != null)
                {
                    xmlComment = new XComment("CID section");
                    root.Add(xmlComment);
                    root.Add(elementSCL);
                }

                if (elementSettings != null)
                {
                    xmlComment = new XComment("Settings section");
                    root.Add(xmlComment);
                    root.Add(elementSettings);
                }
                if (elementConfigInfo != null)
                {
                    xmlComment = new XComment("Control Configuration section");
                    root.Add(xmlComment);
                    root.Add(elementConfigInfo);
                }
                if (elementDPFInfo != null)
                {
                    xmlComment = new XComment("Device Preferences section");
                    root.Add(xmlComment);
                    root.Add(elementDPFInfo);
                }

                if (elementSoEInfo != null)
                {
                    xmlComment = new XComment("SoE_FR section");
                    root.Add(xmlComment);
                    root.Add(elementSoEInfo);
                }

                fileXML.SaveToFileWithSettings(newFileName, xmlDocToCompare);
                return true;

            }
            return false;
        }
        /// <summary>
        /// Exports the IED to a .cfp file named after configName in the local temp folder, then
        /// asks the external application for the settings file set with descriptions. The .cfp
        /// export failing stops the request.
        /// </summary>
        private int GetFileSetWithDesc(IED ied, string configName)
        {
            int errorCode = ERROR_NOERROR;
            ExportInfo cfpInfo = new ExportInfo();
            cfpInfo.RutaDest = GlobalVariables.LocalAppDataTempFolder + configName + ".cfp";
            cfpInfo.UnIED = ied;
            if (!CreateCFPToSendToZIVercomplus(ref cfpInfo))
            {
                CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_CREATECFP]));
                errorCode = ERROR_INTERNALERROR;
            }

            if (errorCode == ERROR_NOERROR)
            {
                errorCode = CallZivercomPlusToGetDesc(cfpInfo, ied.ModelType.Trim());
            }


                return errorCode;
        }
        /// <summary>
        /// Runs the external settings application and reports success only if it produced the
        /// SettingsFromFileSetToCID file. When fileset is null the default SettingsFromCIDToFileSet
        /// path is used as the source.
        /// </summary>
        private int CallZivercomPlusToGetDesc(ExportInfo cfpInfo, string model, string fileset = null)
        {
            string ZPluspath = string.Empty;
            List<string> Warnings = new List<string>();
            string settingsSourceFile = null;
            int errorCode = ERROR_NOERROR;


            // Resets the shared GenericAppStatusInfo instance before each run.
            GenericAppStatusInfo.Instance.Reset();

            // ZPluspath and Warnings are filled by the check. A nonzero result skips the launch
            // entirely.
            var checkExistanceOfZIvercomplusAndVersion = Setting.CheckExistanceOfZIvercomplusAndVersion(out ZPluspath, ref Warnings);

            if (checkExistanceOfZIvercomplusAndVersion == ERROR_NOERROR)
            {
                if (File.Exists(ZPluspath + "\\" + "IxnebexComPlus.exe"))
                {
                    if (fileset == null)
                    {
                        settingsSourceFile = GlobalVariables.SettingsFromCIDToFileSet;
                    }
                    else
                    {
                        settingsSourceFile = fileset;
                    }
                    var CFPFilesetMem = GlobalVariables.SettingsFromFileSetToCID;
                    var fileResult = GlobalVariables.SettingsResults;
                    string arguments = "";
                    var ZivercomPlusLanguageId = Setting.GetZplusLanguageID();
                    // The model is trimmed and stripped of double quotes before being wrapped in
                    // quotes. For example, the input  AB"C  becomes "ABC".
                    string quotedModel = "\"" + model.Trim().Replace("\"", "") + "\"";
                    // Success is judged only by whether this file exists after the launch, so a
                    // copy left from an earlier run would look like success.
                    if (File.Exists(GlobalVariables.SettingsFromFileSetToCID))
                        File.Delete(GlobalVariables.SettingsFromFileSetToCID);//to avoid using this file by mistake

                    // The -config argument is added only when a .cfp file exists at RutaDest.
                    // Otherwise the same command runs without it.
                    if (cfpInfo != null && File.Exists(cfpInfo.RutaDest))
                    {
                        arguments = " -app cli " +
                            " -cmd getFileSETWithDesc " + 
                            " -model " + quotedModel + 
                            " -l " + ZivercomPlusLanguageId +
                            " -config \"" + cfpInfo.RutaDest + "\"" +
                            " -settingsfile \"" + settingsSourceFile + "\"" +
                            " -filePath \"" + CFPFilesetMem + "\"" +
                            " -r \"" + fileResult + "\"";
                    }
                    else
                    {
                        arguments = " -app cli " +
                            " -cmd getFileSETWithDesc " + 
                            " -model " + quotedModel +
                            " -l " + ZivercomPlusLanguageId +
                            " -settingsfile \"" + settingsSourceFile + "\""+
                            " -filePath \"" + CFPFilesetMem + "\"" +
                            " -r \"" + fileResult + "\"";
                    }
                        

                    ExternalApplicationService.LaunchExternalExe(ZPluspath + "\\IxnebexComPlus.exe", arguments);

                    if (File.Exists(GlobalVariables.SettingsFromFileSetToCID))
                    {
                        return ERROR_NOERROR;
                    }
                    else
                    {
                        errorCode = ERROR_INTERNALERROR;
                        if (File.Exists(fileResult))
                        {
                            // A model-not-found result from CheckResultFile is returned as code 5.
                            // Any other failure returns ERROR_INTERNALERROR, and in both cases the
                            // messages from the results file are copied into the result file.
                            if (fileSet.CheckResultFile(fileResult) == ERROR_ZIVERCOMPLUSMODELNOTFOUND)
                            {
                                errorCode = ERROR_ZIVERCOMPLUSMODELNOTFOUND;
                            }
                            CentralConsoleAndErrorManager.AddErrorsFromFile(GlobalVariables.SettingsResults, ResultFileName);
                        }
                        CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_CREATESETTINGWITHDESC]));
                        return errorCode;
                    }
                }
                else
                {
                    CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, UITextLookupConverter.Traduccion(InternalErrorCode[ERROR_ZIVERCOMPLUS]));
                    errorCode = ERROR_ZIVERCOMPLUS;
                }
            }
            else
            {
                // The warnings from the installation check are copied into the result file as they
                // are.
                foreach (var warning in Warnings)
                {
                    CentralConsoleAndErrorManager.AddErrorToFile(ResultFileName, warning);
                }
                // -1 from the check means the installed IxnebexComPlus version is not supported.
                if(checkExistanceOfZIvercomplusAndVersion == -1)
                {
                    return ERROR_ZIVERCOMPLUSVERSION;
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Sets the CFP export options and exports through LogicBuild. When ModelFamily is "DBC" no
        /// export runs, and OK stays true.
        /// </summary>
        private bool CreateCFPToSendToZIVercomplus(ref ExportInfo cfpInfo)
        {
            bool OK = true;
            cfpInfo.FormatoExport = "CFP";
            cfpInfo.ShowResultWindow = true;
            cfpInfo.Template = "BuildCFP";
            LogicBuild lb = new LogicBuild();
            if ((cfpInfo.UnIED as IED).ModelFamily != "DBC")
            {
                OK = lb.ExportCFP(cfpInfo);
            }
            if (!OK)
            {
                // A failed export shows a message box on the application main window, in addition
                // to the error that the caller logs.
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("UnabledToGenerateConfigToSendToZIVercomplus"));
            }
            return OK;
        }

        /// <summary>
        /// Searches all descendant Items of the IED resources for the given IntId and returns that
        /// item's Id, or null when there is no match. SingleOrDefault throws if more than one item
        /// has the same IntId.
        /// </summary>
        public string GetDescFromIntID(IED ied, string intID)
        {
            var item = ied.Resources.GetAllChildrenDeep().OfType<Item>().SingleOrDefault((i) => i.IntId == intID);
            if (item != null)
                return item.Id;
            return null;
        }

        /// <summary>
        /// Keeps only IED[0] and removes the data type templates of every other IED.
        /// </summary>
        private void RemoveAllIEDsExceptMainIED(ref SCL loadedSCL)
        {
            var amountOfIEDs = loadedSCL.IED.Count();
            if (amountOfIEDs > 1)
            {
                var iedUpdatedList = loadedSCL.IED.ToList();
                // Indexes the original array, which is only replaced after the loop, so positions
                // do not shift as items are removed. With three IEDs, i = 1 and i = 2 are removed,
                // leaving only IED[0].
                for (int i = 1; i < amountOfIEDs; i++)
                {
                    ExtMthds.RemoveDataTypeTemplatesFromtIED(loadedSCL.DataTypeTemplates, loadedSCL.IED[i]);
                    iedUpdatedList.Remove(loadedSCL.IED[i]);
                }
                loadedSCL.IED = iedUpdatedList.ToArray();
            }
        }
    }
}
