/*
 * Finds the files behind a model name and sorts the available profiles. In installable-models
 * mode, names are looked up in ProfilesPathsDicco, which FillProfilesPathsDicco fills with
 * model-to-folder entries; otherwise paths are built from Constants.IDFFolderPath and
 * Constants.ICDFolderPath. Most lookups try the name as given and then with its leading '#'
 * swapped for '_', or the reverse. IDF and ICD paths that point at compressed files are copied
 * into GlobalVariables.LocalAppDataProfilesFolder and decompressed there, so callers get a
 * readable path or an empty string. The profile lists are filled lazily from each IDF's IED
 * element and kept in static dictionaries shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Services.Compression;
using Cymemex.Common.ResourceLibrary;
using System.Diagnostics;
using Cymemex.Comon.XMLLibrary;
using Xceed.Wpf.Toolkit;

namespace Cymemex.Common.ICFDataManager.Operators
{
    public static class ProfilesFunctions
    {
        /// <summary>
        /// Maps a model name to the folder holding that model's data. Lookups here match it against
        /// the upper-cased, trimmed name, so in installable mode they depend on it being filled
        /// first.
        /// </summary>
        public static Dictionary<string, string> ProfilesPathsDicco = new Dictionary<string,string>();
        /// <summary>
        /// Set only by the installable-mode branch of FillProfilesPathsDicco and never reset here.
        /// </summary>
        private static bool _diccoIsFilled = false;
        /// <summary>
        /// Profile lists keyed by file name without extension, with the IED element's modeltype
        /// attribute as the value; PrecargaListasIDF fills all three in one pass.
        /// </summary>
        public static Dictionary<string, string> PerfilesIED = new Dictionary<string, string>();
        public static Dictionary<string, string> PerfilesUCS = new Dictionary<string, string>();
        public static Dictionary<string, string> PerfilesUnknown = new Dictionary<string, string>();

        /// <summary>
        /// Shared reader that AbreFichXML opens and ObtTipoIED reads and closes, so the two work as
        /// a pair on one file at a time.
        /// </summary>
        private static XmlTextReader LectorXML;

        /// <summary>
        /// Returns false after showing a dialog when the IDF folder is missing or when the fill
        /// throws; dialog texts go through UITextLookupConverter.Traduccion.
        /// </summary>
        public static bool FillProfilesPathsDicco()
        {
            string IDFFolderPath = Constants.IDFFolderPath;
            try
            {
                if (Constants.UseInstallableModelsMode)
                {
                    // ModelsDataMngr receives the shared dictionary and fills it in place.
                    ModelsDataMngr.GetListOfIDFFiles(ProfilesPathsDicco);
                    _diccoIsFilled = true; // After getting al the models
                }
                else
                {
                    // In folder mode nothing is added to the dictionary; this branch only confirms
                    // that the IDF folder exists.
                    if (Directory.Exists(IDFFolderPath))
                    {
                        string[] folders = Directory.GetFiles(IDFFolderPath, "*.idf", SearchOption.TopDirectoryOnly);
                    }
                    else
                    {
                        MessageBox.Show(IDFFolderPath + " " + UITextLookupConverter.Traduccion("Directory doesn't exist") + ". ");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including one raised while collecting the models, is shown in a
                // dialog and turned into false.
                MessageBox.Show(UITextLookupConverter.Traduccion("Unable to collect the information of all of the ieds in the database. Possible format error in the database?") + ". " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reports whether the installable-mode fill has completed.
        /// </summary>
        public static bool IsDiccoFilled
        {
            get { return _diccoIsFilled; }
        }

        /// <summary>
        /// Reads each IDF file and sorts it into the SCU, Relay or unknown list by its IEDType
        /// attribute.
        /// </summary>
        private static bool PrecargaListasIDF()
        {
            string IDFFolderPath = Constants.IDFFolderPath;
            string[] folderFiles = null;
            if (Constants.UseInstallableModelsMode)
            {
                folderFiles = ModelsDataMngr.GetListOfIDFFiles(null);
            }
            else
            {
                // Folder mode lists only the top-level *.idf files, not subfolders.
                folderFiles = Directory.GetFiles(IDFFolderPath, "*.idf", SearchOption.TopDirectoryOnly);
            }

            string Nombre;
            foreach (string fileName in folderFiles)
            {
                // Strips directory and extension, so dir\ABC.idf becomes ABC; only backslash is
                // treated as a separator.
                string tempFileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                tempFileName = tempFileName.Substring(0, tempFileName.LastIndexOf('.'));

                // Nombre receives the modeltype attribute, or an empty string when the file can't
                // be opened or has no IED element.
                string tipoIED = ObtTipoIED(fileName, out Nombre);
                switch (tipoIED)
                {
                    // A null type, from an unreadable file or a missing attribute, goes to the
                    // default branch.
                    case "SCU":
                        {
                            // When two files share a name, the first one seen is kept and later
                            // ones are skipped.
                            if (!PerfilesUCS.ContainsKey(tempFileName))
                                PerfilesUCS.Add(tempFileName, Nombre);
                            break;
                        }
                    case "Relay":
                        {
                            if(!PerfilesIED.ContainsKey(tempFileName))
                                PerfilesIED.Add(tempFileName, Nombre);
                            break;
                        }
                    default:
                        {
                            if (!PerfilesUnknown.ContainsKey(tempFileName))
                                PerfilesUnknown.Add(tempFileName, Nombre);
                            break;
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// Lazy accessor: an empty list triggers a full rescan, which also refills the other two
        /// lists. If no SCU profile exists, every call rescans.
        /// </summary>
        public static Dictionary<string, string> ObtListaPerfilesUCS()
        {
            if (PerfilesUCS.Count() == 0)
            {
                PrecargaListasIDF();
            }

            return PerfilesUCS;
        }

        /// <summary>
        /// Same lazy rule as ObtListaPerfilesUCS, triggered when the Relay list is empty.
        /// </summary>
        public static Dictionary<string, string> ObtListaPerfilesIED()
        {
            if (PerfilesIED.Count == 0)
            {
                PrecargaListasIDF();
            }
            return PerfilesIED;
        }

        public static Dictionary<string, string> ObtListaPerfilesIEDUnKnown()
        {
            if (PerfilesUnknown.Count == 0)
            {
                PrecargaListasIDF();
            }
            return PerfilesUnknown;
        }

        /// <summary>
        /// Opens the file into LectorXML, returning false instead of throwing when it can't be
        /// opened.
        /// </summary>
        private static bool AbreFichXML(string NomFich)
        {
            try
            {
                StreamReader sr = File.OpenText(NomFich);
                LectorXML = new XmlTextReader(sr);
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched.
                LectorXML.XmlResolver = null;
                LectorXML.Normalization = true;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Devuelve el tipo de IED del fichero XML pasado como parámetro.
        /// </summary>
        /// <param name="fullNomPerfil"></param>
        /// <returns>string tipo</returns>
        private static string ObtTipoIED(string fullNomPerfil,out string Nombre)
        {
            // Returns the IEDType attribute of the first IED element anywhere in the document. It
            // returns null when the file can't be opened, has no IED element, or parsing throws.
            try
            {
                if (!AbreFichXML(fullNomPerfil))
                {
                    Nombre = "";
                    return null;
                }

                string tipoIED = null;

                // ReadToFollowing moves forward past any earlier elements, at any depth, to the
                // first IED.
                if (LectorXML.ReadToFollowing("IED"))
                {
                    // GetAttribute returns null when the attribute is absent, so a missing IEDType
                    // yields null.
                    tipoIED = LectorXML.GetAttribute("IEDType");
                    Nombre = LectorXML.GetAttribute("modeltype");
                }
                else
                {
                    tipoIED = null;
                    Nombre = "";
                }

                // Closing here releases the file before the next call reopens LectorXML.
                LectorXML.Close();
                return tipoIED;
            }
            catch (System.Exception e)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("ObtTipoIED - Excepcion : " + e.Message + "\r\n" + e.StackTrace +"XML Line Number " + LectorXML.LineNumber);
                Nombre = "";
                return null;
            }

        }

        /// <summary>
        /// C20120718 We assume that the template has the modeltype name to make it work.
        /// </summary>
        /// <param name="templateName"></param>
        /// <param name="IDFName"></param>
        /// <returns></returns>
        public static string GetTemplateFullPathFromIDFName(string templateName, string IDFName)
        {
            // Resolves the model's path with GetFilteredModel, then looks for templateName in a
            // Common/Templates folder under that path. It climbs one directory at a time toward
            // the root and returns the first full path that exists, or an empty string.
            string modelName = string.Empty;
            string defaultValue = string.Empty;
            string idfPath = string.Empty;
            string strComparacion = string.Empty;

            // Built as separator + CommonFolderNameStr + separator + TemplatesFolderNameStr +
            // separator, so it is appended straight onto a path that has no trailing separator.
            string templatesFolderName = Constants.FolderSeparatorStr + Constants.CommonFolderNameStr + Constants.FolderSeparatorStr + Constants.TemplatesFolderNameStr + Constants.FolderSeparatorStr;
            try
            {
                // modelName receives the resolved path: the dictionary value in installable mode,
                // or the full IDF file path in folder mode.
                string model = GetFilteredModel(IDFName, ref modelName);
                if (!string.IsNullOrEmpty(model))
                {
                    idfPath = modelName;
                    if (idfPath.EndsWith(Constants.FolderSeparatorStr)) // Just to be cleaned up.
                    {
                        // Removes one trailing separator so that each climbing step below cuts off
                        // a whole directory.
                        idfPath = idfPath.Substring(0, idfPath.LastIndexOf(Constants.FolderSeparatorStr));
                    }
                    string[] splitPath = CYMEMEX_Path.SplitDirectories(modelName);
                    int size = splitPath.Count();

                    // We add the extension for finding the file.
                    if (string.IsNullOrEmpty(Path.GetExtension(templateName)))
                    {
                        // A bare name such as "Report" is looked up as "Report.xml"; a name that
                        // already has an extension is used as is.
                        templateName += ".xml";
                    }

                    // The counter only decreases, so the condition keeps holding; the loop is left
                    // through one of the returns inside it.
                    for (int i = size; i <= size; i--) // It assumes that the last path in the IED name is correct.
                    {
                        if (File.Exists(idfPath + templatesFolderName + templateName))
                        {
                            return idfPath + templatesFolderName + templateName;
                        }
                        else // Jump to the next folder upwards.
                        {
                            // Example: the path X\A\B is tried first, then X\A, then X. When the
                            // last separator is missing or at index 0, the search stops with an
                            // empty string.
                            int folderIndex = idfPath.LastIndexOf(Constants.FolderSeparatorStr);
                            if (folderIndex > 0)
                            {
                                idfPath = idfPath.Substring(0, folderIndex);
                            }
                            else
                            {
                                return defaultValue;
                            }
                        }
                    }
                }
                else
                {
                    // An unknown model shows a warning and ends with the empty default.
                    MessageBox.Show(IDFName + " -" + UITextLookupConverter.Traduccion("MsgProfileFileNotFound") + ". ", UITextLookupConverter.Traduccion("Warning"));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(templateName + " -" + UITextLookupConverter.Traduccion("TemplateNotFound") + ". " + e.Message, UITextLookupConverter.Traduccion("Error"));
            }
            return defaultValue;
        }

        /// <summary>
        /// With isCompleteTemplateName, the exact-name search above is used. Otherwise each
        /// Common/Templates folder on the way up is listed, and the first file whose name without
        /// extension contains templateName is returned.
        /// </summary>
        public static string TestExistanceOfTemplateFromIDFName(string templateName, string IDFName, bool isCompleteTemplateName)
        {
            string modelName = string.Empty;
            string defaultValue = string.Empty;
            string idfPath = string.Empty;
            string directory = string.Empty;
            string strComparacion = string.Empty;

            string templatesFolderName = Constants.FolderSeparatorStr + Constants.CommonFolderNameStr + Constants.FolderSeparatorStr + Constants.TemplatesFolderNameStr + Constants.FolderSeparatorStr;
            try
            {
                if (isCompleteTemplateName)
                {
                    return GetTemplateFullPathFromIDFName(templateName, IDFName);
                }
                else // only template name without extension.
                {
                    string model = GetFilteredModel(IDFName, ref modelName);
                    // Unlike GetTemplateFullPathFromIDFName, this branch returns the empty default
                    // for an unknown model without a dialog.
                    if (!string.IsNullOrEmpty(model))
                    {
                        idfPath = modelName;
                        if (idfPath.EndsWith(Constants.FolderSeparatorStr)) // Just to be cleaned up.
                        {
                            idfPath = idfPath.Substring(0, idfPath.LastIndexOf(Constants.FolderSeparatorStr));
                        }
                        string[] splitPath = CYMEMEX_Path.SplitDirectories(modelName);
                        string format = string.Empty;
                        int size = splitPath.Count();

                        for (int i = size; i <= size; i--) // It assumes that the last path in the IED name is correct.
                        {

                            directory = idfPath + templatesFolderName;
                            if (Directory.Exists(directory))
                            {
                                string[] files = Directory.GetFiles(directory);
                                if (files.Length > 0)
                                {
                                    foreach (string file in files)
                                    {

                                        // Contains is an ordinal, case-sensitive substring test,
                                        // so "Rep" matches "MyReport". With several matches, the
                                        // first in Directory.GetFiles order wins, and that order
                                        // is not specified.
                                        if (Path.GetFileNameWithoutExtension(file).Contains(templateName))
                                        {
                                            return file;
                                        }
                                    }
                                }
                            }
                            
                            // Jump to the next folder upwards.
                            int folderIndex = idfPath.LastIndexOf(Constants.FolderSeparatorStr);
                            // The climb also runs when a folder exists but holds no match, so a
                            // parent's Templates folder can still supply the file.
                            if (folderIndex > 0)
                            {
                                idfPath = idfPath.Substring(0, folderIndex);
                            }
                            else
                            {
                                return defaultValue;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(templateName + " -" + UITextLookupConverter.Traduccion("TemplateNotFound") + ". " + e.Message, UITextLookupConverter.Traduccion("Error"));
            }
            return defaultValue;
        }

        /// <summary>
        /// True when GetFilteredModel finds the model under either prefix form.
        /// </summary>
        public static bool IsIDFFileForModel(string model)
        {
            string modelName = string.Empty;

            if (string.IsNullOrEmpty(GetFilteredModel(model, ref modelName)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"> The model could or add the "#" or not.</param>
        /// <param name="idfPath"></param>
        /// <returns>Return model filtered with the correct "#" if necessary, or string.empty if file doesn't exists on the database.</returns>
        public static string GetFilteredModel(string model, ref string idfPath)
        {

            // Null or empty input returns empty and leaves idfPath untouched.
            if (string.IsNullOrEmpty(model))
            {
                return string.Empty;
            }

            string modelWithoutCurrentSufix = string.Empty;
            if (model.StartsWith("#"))
            {
                // Swaps the leading marker: "#abc " gives "_ABC", and "_abc" gives "#ABC". A name
                // with neither prefix leaves the alternate empty.
                modelWithoutCurrentSufix = "_" + model.Substring(1).ToUpper().Trim();
            }
            else if (model.StartsWith("_"))
            {
                modelWithoutCurrentSufix = "#" + model.Substring(1).ToUpper().Trim();
            }

            if (Constants.UseInstallableModelsMode)
            {
                // The first match returns the model exactly as passed, not upper-cased. A miss
                // through TryGetValue sets idfPath to null, so if both lookups miss, idfPath ends
                // as null.
                if (ProfilesPathsDicco.TryGetValue(model.ToUpper().Trim(), out idfPath))
                {
                    return model;
                }
                else if (ProfilesPathsDicco.TryGetValue(modelWithoutCurrentSufix, out idfPath))
                {
                    return modelWithoutCurrentSufix;
                }
            }
            else
            {
                // In folder mode idfPath is set to the candidate file even when that file doesn't
                // exist, so after a miss it holds the last path tried.
                idfPath = Constants.IDFFolderPath + model + "." + Constants.IDFFileExtension;
                if (File.Exists(Constants.IDFFolderPath + model + "." + Constants.IDFFileExtension))
                {
                    return model;
                }
                else
                {
                    idfPath = Constants.IDFFolderPath + modelWithoutCurrentSufix + "." + Constants.IDFFileExtension;
                    if (File.Exists(Constants.IDFFolderPath + modelWithoutCurrentSufix + "." + Constants.IDFFileExtension))
                    {
                        return modelWithoutCurrentSufix;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a readable ICD path: the stored file when it is uncompressed, or a decompressed
        /// copy in GlobalVariables.LocalAppDataProfilesFolder. It returns an empty string when the
        /// file is missing or the copy fails.
        /// </summary>
        public static string GetICDFile(string model)
        {
            string icdFilePathInBBDD = GetICDFileFromBBDD(model);
            if (!string.IsNullOrEmpty(icdFilePathInBBDD))
            {
                if (File.Exists(icdFilePathInBBDD))
                {
                    // 0- Verificar si ICD File esta comprimido.
                    if (GZip.IsCompress(icdFilePathInBBDD)) // New file path (it's compressed).
                    {
                        // The copy keeps the stored file name, so two models whose ICD files share
                        // a name also share one local copy.
                        string tempIED = GlobalVariables.LocalAppDataProfilesFolder + Path.GetFileName(icdFilePathInBBDD);
                        if (CopyAndDecompressProfileToTemp(icdFilePathInBBDD, tempIED))
                        {
                            return tempIED;
                        }
                    }
                    else
                    {
                        return icdFilePathInBBDD;
                    }
                }
            }
            return string.Empty; // !!!OJO!!! Estoy retornando string vacio si no he encontrado el archivo!!!
        }

        /// <summary>
        /// model must not be null, because StartsWith is called on it with no check.
        /// </summary>
        public static string GetICDFileFromBBDD(string model)
        {
            string completePathOfModel = string.Empty;
            string pathOfICDFile = string.Empty;
            string modelWithoutCurrentSufix = string.Empty;
            bool foundOnTemporalFolder = false; // While is checked the BBDD

            if (model.StartsWith("#"))
            {
                modelWithoutCurrentSufix = "_" + model.Substring(1).ToUpper().Trim();
            }
            else if (model.StartsWith("_"))
            {
                modelWithoutCurrentSufix = "#" + model.Substring(1).ToUpper().Trim();
            }

            if (Constants.UseInstallableModelsMode)
            {
                // The dictionary key is the upper-cased, trimmed name, but the ICD file name below
                // is built from model as passed.
                if (ProfilesPathsDicco.TryGetValue(model.ToUpper().Trim(), out completePathOfModel))
                {
                    foundOnTemporalFolder = true;
                }
                else if (ProfilesPathsDicco.TryGetValue(modelWithoutCurrentSufix, out completePathOfModel))
                {
                    foundOnTemporalFolder = true;
                }

                if (foundOnTemporalFolder)
                {
                    // The path is the model folder, then IECFolderName, then model.icd. The
                    // swapped-prefix name is tried next, whichever key matched.
                    pathOfICDFile = completePathOfModel + Constants.FolderSeparatorStr + Constants.IECFolderName + Constants.FolderSeparatorStr + model + ".icd"; ;
                    if (File.Exists(pathOfICDFile))
                    {
                        return pathOfICDFile;
                    }
                    pathOfICDFile = completePathOfModel + Constants.FolderSeparatorStr + Constants.IECFolderName + Constants.FolderSeparatorStr + modelWithoutCurrentSufix + ".icd"; ;
                    if (File.Exists(pathOfICDFile))
                    {
                        return pathOfICDFile;
                    }
                }
            }
            else
            {
                // CASE 2: File is located in the central ICD folder. no IEC_Data folders.

                if (File.Exists(Constants.ICDFolderPath + model + "." + Constants.ICDFileExtension))
                {
                    return Constants.ICDFolderPath + model + "." + Constants.ICDFileExtension;
                }
                else if (File.Exists(Constants.ICDFolderPath + modelWithoutCurrentSufix + "." + Constants.ICDFileExtension))
                {
                    return Constants.ICDFolderPath + modelWithoutCurrentSufix + "." + Constants.ICDFileExtension;
                }
            }
            // Also reached in installable mode when neither ICD file exists in the IEC folder.
            return string.Empty;
            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        /// <returns>String vacio si no ha encontrado el fichero IDF!</returns>
        public static string GetIDFFile(string model)
        {
            // Works like GetICDFile but also requires DataSource.CompareVersions to accept the
            // readable file. A rejected file yields an empty string, just as a missing one does.
            string tempIED;
            bool isFileLoaded = false;

            string idfFilePathInBBDD = GetIDFFileFromBBDD(model);
            if (!string.IsNullOrEmpty(idfFilePathInBBDD))
            {
                if (File.Exists(idfFilePathInBBDD))
                {
                    //Check whether the IDF File is compressed or not
                    if (GZip.IsCompress(idfFilePathInBBDD)) // New file path (it's compressed).
                    {
                        // Decompressed copies go to the local profiles folder under the same file
                        // name.
                        tempIED = GlobalVariables.LocalAppDataProfilesFolder + Path.GetFileName(idfFilePathInBBDD);
                        if (CopyAndDecompressProfileToTemp(idfFilePathInBBDD, tempIED))
                        {
                            isFileLoaded = true;
                        }
                    }
                    else
                    {
                        isFileLoaded = true;
                        tempIED = idfFilePathInBBDD; //uncompressed IDF file loaded from BBDD
                    }

                    if (isFileLoaded)
                    {
                        // Only a path that passes CompareVersions is returned.
                        if (DataSource.CompareVersions(tempIED))
                        {
                            return tempIED;
                        }
                    }
                }
            }

            return string.Empty; // !!!OJO!!! Estoy retornando string vacio si no he encontrado el archivo!!!
        }

        /// <summary>
        /// Resolves the stored IDF path without decompressing it, and returns empty when no file
        /// exists.
        /// </summary>
        public static string GetIDFFileFromBBDD(string model)
        {
            string pathOfIDFFile = string.Empty;
            string modelWithoutCurrentSufix = string.Empty;
            string completePathOfModel = string.Empty;
            bool foundOnTemporalFolder = false; // While is checked the BBDD

            if (model.StartsWith("#"))
            {
                modelWithoutCurrentSufix = "_" + model.Substring(1).ToUpper().Trim();
            }
            else if (model.StartsWith("_"))
            {
                modelWithoutCurrentSufix = "#" + model.Substring(1).ToUpper().Trim();
            }

            if (Constants.UseInstallableModelsMode)
            {
                if (ProfilesPathsDicco.TryGetValue(model.ToUpper().Trim(), out completePathOfModel))
                {
                    foundOnTemporalFolder = true;
                }
                else if (ProfilesPathsDicco.TryGetValue(modelWithoutCurrentSufix, out completePathOfModel))
                {
                    // When only the swapped name matches, it also becomes the file name, so the
                    // .idf name agrees with the key that was found.
                    model = modelWithoutCurrentSufix;
                    foundOnTemporalFolder = true;
                }

                if (foundOnTemporalFolder)
                {
                    // The path is the model folder, then IDFFolderName, then model.idf.
                    pathOfIDFFile = completePathOfModel + Constants.FolderSeparatorStr + Constants.IDFFolderName + Constants.FolderSeparatorStr + model + ".idf";
                }
            }
            else
            {
                pathOfIDFFile = Constants.IDFFolderPath + model + "." + Constants.IDFFileExtension;
                if (!File.Exists(pathOfIDFFile))
                {
                    // Falls back to the swapped name; if that file is missing too, the check below
                    // returns empty.
                    pathOfIDFFile = Constants.IDFFolderPath + modelWithoutCurrentSufix + "." + Constants.IDFFileExtension;
                }
            }
            //Check whether the IDF filePathInBBDD exists
            if (File.Exists(pathOfIDFFile))
            {
                return pathOfIDFFile;
            }

            return string.Empty; // !!!OJO!!! Estoy retornando string vacio si no he encontrado el archivo!!!
        }

        /// <summary>
        /// Returns true when a decompressed local copy already exists, or after copying and
        /// decompressing a compressed source. Any exception is swallowed and gives false.
        /// </summary>
        public static bool CopyAndDecompressProfileToTemp(string filePath, string tempProfilePath) // Copy file to temp folder, if compressed, the file is decompressed
        {
            try
            {
                // An existing local copy that is already decompressed is reused without comparing
                // it to the source.
                if (File.Exists(tempProfilePath)) // IED en local ya esta.
                {
                    if (!GZip.IsCompress(tempProfilePath))
                    {
                        return true;
                    }
                }
                // Overwrites any local copy that is still in compressed form.
                File.Copy(filePath, tempProfilePath, true);
                if (File.Exists(tempProfilePath))
                {
                    // 1- Quitar los flags read only heredados del file Server o de los ficheros de SmarTEST.
                    CYMEMEXFileMngr.RemoveReadOnlyAttribute(tempProfilePath);

                    //Check to determine if the file is compressed
                    if (GZip.IsCompress(tempProfilePath))
                    {
                        // Decompress is given only the local path, and callers then read that same
                        // path.
                        GZip.Decompress(tempProfilePath);    //Decompress the file for reading
                        return true;
                    }
                }
            }
            catch
            {

            }
            // Also reached when the copied file turns out not to be compressed.
            return false;
        }

        /// <summary>
        /// Throws an Exception with a translated message when no ICD file resolves; otherwise loads
        /// the file with CIDLoader.LoadCID.
        /// </summary>
        public static SCL LoadICD(string model)
        {
            string pathICD = GetICDFile(model);
            if (string.IsNullOrEmpty(pathICD))
            {
                throw new Exception(UITextLookupConverter.Traduccion("WarningICDFileDoesntExists"));
            }
            
            return Cymemex.Common.ICFDataManager.ModelsCID.CIDLoader.LoadCID(pathICD, true);
        }

        public static void InitializeSCLDataIfModelIs61850(IED ied)
        {
            string pathOfICD = string.Empty;
            string cymemexSCLPrefix = null;    //Access to the defined prefix used for the Cymemex sections
            // GetICDFile returns an empty string on a miss, and File.Exists is false for it, so a
            // model with no ICD file is left unchanged.
            string pathICD = GetICDFile(ied.ModelType);
            if (File.Exists(pathICD))    //Verificar que el archivo exista!
            {
                SCL scl = Cymemex.Common.ICFDataManager.ModelsCID.CIDLoader.LoadCID(pathICD, ref pathOfICD, ref cymemexSCLPrefix, true);
                if (scl != null)
                {
                    // The prefix is updated on each successful load. RelatedSCL is set and
                    // synchronized through InitializeCID only when the IED has none yet, so an
                    // existing SCL is kept.
                    ied.CymemexNamespacePrefixSCL = cymemexSCLPrefix;
                    if (ied.RelatedSCL == null)
                    {
                        ied.RelatedSCL = scl;
                        Cymemex.Common.ICFDataManager.ModelsCID.SyncIEDWithCID.InitializeCID(ied);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the model's IEC folder path with a trailing separator, or an empty string. It
        /// reads ProfilesPathsDicco in both modes, so in folder mode it finds a folder only if the
        /// dictionary has entries.
        /// </summary>
        public static string GetIECFolder(string model)
        {
            string dataPath = string.Empty;

            string completePathOfModel = string.Empty;
            string pathOfFolder = string.Empty;
            string modelWithoutCurrentSufix = string.Empty;
            bool foundOnTemporalFolder = false; // While is checked the BBDD

            if (model.StartsWith("#"))
            {
                modelWithoutCurrentSufix = "_" + model.Substring(1).ToUpper().Trim();
            }
            else if (model.StartsWith("_"))
            {
                modelWithoutCurrentSufix = "#" + model.Substring(1).ToUpper().Trim();
            }

            if (ProfilesPathsDicco.TryGetValue(model.ToUpper().Trim(), out completePathOfModel))
            {
                foundOnTemporalFolder = true;
            }
            else if (ProfilesPathsDicco.TryGetValue(modelWithoutCurrentSufix, out completePathOfModel))
            {
                foundOnTemporalFolder = true;
            }

            if (foundOnTemporalFolder)
            {
                {
                    pathOfFolder = completePathOfModel + Constants.FolderSeparatorStr + Constants.IECFolderName + Constants.FolderSeparatorStr;
                    if (Directory.Exists(pathOfFolder))
                    {
                        return pathOfFolder;
                    }
                }

            }

            return string.Empty;
        }
    }
}
