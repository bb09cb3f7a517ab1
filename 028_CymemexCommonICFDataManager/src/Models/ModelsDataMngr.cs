/*
 * Scans the models database folder into a ModelsDataBase tree and provides file lookups over it.
 * LoadModelsDatabaseFolders runs the scan in a fixed order: devices from the root, then families
 * two folder levels under each device, then one model per family, then removal of families whose
 * model is empty. Other helpers read values from the IDF XML files of those models.
 * GetListOfIDFFiles rebuilds the whole tree on each call to collect IDF paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.XMLLibrary;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static class ModelsDataMngr
    {

        /// <summary>
        /// Families must receive their model before RemoveEmptyFamiliesFromDevice runs, because
        /// emptiness is judged from the model. Devices left with no family are kept. Any exception
        /// goes to ThrowErrorDeveloper with its stack trace, and whatever was loaded so far stays
        /// in the tree.
        /// </summary>
        public static void LoadModelsDatabaseFolders(ModelsDataBase dbaseModels)
        {
            /*
             * Will fill the database models structure searching in the appropriate folders at ModelsDatabase folder
             * The structue is: 
             *      ModelsDatabase
             *          Device Family Type
             *              Device Hardware Family (Family is not used at the moment and all Families are shown)
             *                  Device Model (Inside) 
             * 
             * This structure is defined in the Constants file.
             * The Models must have an IHF file with description and the IDF, IEC, HW, COMMON folders
             * 
             */


            try
            {
                //Set ModelsPath
                dbaseModels.modelsPath = ResourceLibrary.Constants.ModelsDatabaseFolder;

                //Fille Device List
                FillDeviceList(dbaseModels.modelsPath, dbaseModels.devices);

                //Fill Family/Model List for Devices
                for (int i = 0; i < dbaseModels.devices.Count; i++)
                {
                    //FIll Family List
                    FillFamilyListForDevice(dbaseModels.devices[i]);

                    //Fill Model List
                    for (int j = 0; j < dbaseModels.devices[i].families.Count; j++)
                    {
                        FillModelListForFamily(dbaseModels.devices[i].families[j]);
                    }

                    //Remove families without any model
                    RemoveEmptyFamiliesFromDevice(dbaseModels.devices[i]);

                }
                
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error loading Models database. " + ex.Message + " " + ex.StackTrace);

            }

            

        }

        /// <summary>
        /// Each subfolder of deviceHome becomes a device named after the folder. A folder named
        /// exactly "SCU" (case-sensitive) is skipped unless the license flag is set. A missing,
        /// unreadable or empty root raises a developer warning and adds nothing.
        /// </summary>
        public static void FillDeviceList(string deviceHome, List<DeviceInfoDataBase> devices)
        {
            /*
             * From the database path, given at the constants, all Devices are loaded:
             *  All subfolders from the root database folder are taken as devices;
             *  the SCU folder is only taken when licensed
             */

            string[] devs = GetSubDirectoriesForPath(deviceHome);

            if (devs == null || devs.Count() == 0)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowWarningDeveloper("No subfolders in device folder: " + deviceHome);
                return;
            }

            for (int i = 0; i < devs.Count(); i++)
            {
                DirectoryInfo tmp = new DirectoryInfo(devs[i]);
                if (!ResourceLibrary.GlobalVariables.Licensed && tmp.Name == "SCU")
                    continue;
                else
                    devices.Add(new DeviceInfoDataBase(tmp.FullName, tmp.Name));
            }
        }


        /// <summary>
        /// Families sit two levels below the device. Each first-level subfolder is only a grouping
        /// folder, and each of its subfolders becomes a family, with the grouping folder stored as
        /// its location. The COMMON check (ignoring case) applies only at the second level, so a
        /// first-level folder of that name is walked like any other. Grouping folders without
        /// subfolders add nothing.
        /// </summary>
        public static void FillFamilyListForDevice(DeviceInfoDataBase device)
        {
            /*
             * Once all Devices are loaded, each Device folder is check to find the subfolders
             *  Subfolders are stored at the Family list if they are different from the COMMON folder of each device.
             *  That common folder is the one where all documentation/drawings, etc.. of future models for that device can be stored
             *  to be shared for all of them
             */

            string[] families = GetSubDirectoriesForPath(device.devicePath);

            if (families == null || families.Count() == 0)
            {
                return;
            }

            for (int i = 0; i < families.Count(); i++)
            {
                string[] fams = GetSubDirectoriesForPath(families[i]);

                if (fams == null || fams.Count() == 0)
                    continue;
                else
                {
                    for (int j = 0; j < fams.Count(); j++)
                    {
                        DirectoryInfo tmp = new DirectoryInfo(fams[j]);
                        if (string.Compare(tmp.Name, ResourceLibrary.Constants.CommonFolderNameStr, true) != 0)
                        {
                            device.families.Add(new FamilyInfoDataBase(tmp.FullName, families[i], tmp.Name));
                        }
                    }

                }

            }



        }

        /// <summary>
        /// Empty families are collected first and removed afterwards, because removing them inside
        /// the index loop would skip the entry that moves into the freed slot. Each isEmpty read
        /// checks the disk for IDF files.
        /// </summary>
        public static void RemoveEmptyFamiliesFromDevice(DeviceInfoDataBase device)
        {
            List<FamilyInfoDataBase> tmpToRemove = new List<FamilyInfoDataBase> { };

            //Creamos lista de familia a eliminar
            for (int i = 0; i < device.families.Count(); i++)
            {
                if (device.families[i].isEmpty==true)
                    tmpToRemove.Add(device.families[i]);
            }



            //borramos las familias vacias
            for (int i = 0; i < tmpToRemove.Count(); i++)
            {
                device.families.Remove(tmpToRemove[i]);
            }

            tmpToRemove.Clear();
            tmpToRemove = null;

        }

        /// <summary>
        /// A model object is always attached, even when nothing matches, so the family's emptiness
        /// is left to ModelInfoDataBase.isEmpty. The IHF file is the first file in the family
        /// folder whose name equals the IHF constant, ignoring case. Subfolders matching the
        /// COMMON, HW, IDF or IEC constants, ignoring case, are stored with a trailing separator,
        /// so appending a file name, as GetSWVersionFromIDFFile does, gives the file's path.
        /// </summary>
        public static void FillModelListForFamily(FamilyInfoDataBase family)
        {
            /*
             * The Model information has to be searched in the FAMILY folder
             * 
             * It is considered a model when there is an IHF file at the Family Folder
             * and there is a subfolder that matches the constants. (IDF, IEC, HW, COMMON)
             * 
             * This subfolder list will be the Model Information
             */


            ModelInfoDataBase model = new ModelInfoDataBase(family.familyName);
            // GetFilesInPath returns null for a missing folder, which the null test below covers.
            string[] ihfFiles = GetFilesInPath(family.familyPath);

            if (ihfFiles != null && ihfFiles.Count() > 0)
            {
                for (int i = 0; i < ihfFiles.Count(); i++)
                {
                    FileInfo tmp = new FileInfo(ihfFiles[i]);
                    if (string.Compare(tmp.Name, ResourceLibrary.Constants.IHFFileName,true) == 0)
                    {
                        model.ihfFileName = ihfFiles[i];
                        break;
                    }
                }
            }

            string[] folders = GetSubDirectoriesForPath(family.familyPath);
            if (folders != null && folders.Count() > 0)
            {
                for (int i = 0; i < folders.Count(); i++)
                {
                    DirectoryInfo tmp = new DirectoryInfo(folders[i]);
                    if (string.Compare(tmp.Name, ResourceLibrary.Constants.CommonFolderNameStr,true) == 0)
                        model.commonFolderName = folders[i] + ResourceLibrary.Constants.FolderSeparatorStr;
                    else if (string.Compare(tmp.Name, ResourceLibrary.Constants.HwFolderNameStr,true) == 0)
                        model.hwFolderName = folders[i] + ResourceLibrary.Constants.FolderSeparatorStr;
                    else if (string.Compare(tmp.Name, ResourceLibrary.Constants.IdfFolderNameStr,true) == 0)
                        model.idfFolderName = folders[i] + ResourceLibrary.Constants.FolderSeparatorStr;
                    else if (string.Compare(tmp.Name, ResourceLibrary.Constants.IecFolderNameStr,true) == 0)
                        model.iecFolderName = folders[i] + ResourceLibrary.Constants.FolderSeparatorStr;

                }

            }

            family.modelInfo = model;

        }

        /// <summary>
        /// Returns null after logging when the folder is missing or access is denied; other errors,
        /// such as a null or malformed path, propagate to the caller.
        /// </summary>
        public static string[] GetSubDirectoriesForPath(string path)
        {
            string[] res = null;
            try
            {
                res = Directory.GetDirectories(path);
            }
            catch (UnauthorizedAccessException ex)
            {
                CentralError.CentralConsoleAndErrorManager.AddError(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.FILE_ERROR,
                    ex.Message + " Folder: <" + path + ">");
            }
            catch (DirectoryNotFoundException ex)
            {
                CentralError.CentralConsoleAndErrorManager.AddError(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.FILE_ERROR,
                    ex.Message + " Folder: <" + path + ">");
            }

            return res;
        }

        /// <summary>
        /// Returns null when the path is empty or does not exist, so callers must test for null;
        /// pattern uses Directory.GetFiles wildcards.
        /// </summary>
        public static string[] GetFilesInPath(string path, string pattern = "*")
        {
            string[] res = null;

            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                res = Directory.GetFiles(path, pattern);
            }

            return res;
        }

        /// <summary>
        /// Returns false when the folder is missing or holds no files. An empty type or the
        /// asterisk constant accepts any file. Otherwise a file matches when its full path ends
        /// with filetype, ignoring case, so ".xml" matches "Model.XML".
        /// </summary>
        public static bool IsThereAnyFileOfTypeInPath(string path, string filetype)
        {
            string[] files = null;

            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }
            files = Directory.GetFiles(path);
            if (files == null || files.Count() == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(filetype) || string.Compare(filetype, ResourceLibrary.Constants.AsteriskStr) == 0)
                return true;
            else
            {
                for (int i = 0; i < files.Count(); i++)
                {
                    if (files[i].EndsWith(filetype, true, ResourceLibrary.Constants.cultureNeutral))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same rules to several types. A null or empty list, or one holding only the
        /// asterisk constant, accepts any file. Otherwise the first file ending with any listed
        /// type returns true.
        /// </summary>
        public static bool IsThereAnyFileOfTypeInPath(string path, List<string> filetypes)
        {
            string[] files = null;

            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return false;
            }
            files = Directory.GetFiles(path);
            if (files == null || files.Count() == 0)
            {
                return false;
            }

            if (filetypes == null || filetypes.Count == 0 || (filetypes.Count == 1 && string.Compare(filetypes[0], ResourceLibrary.Constants.AsteriskStr) == 0))
                return true;
            else
            {
                for (int i = 0; i < files.Count(); i++)
                {
                    for (int j = 0; j < filetypes.Count(); j++)
                    {
                        if (files[i].EndsWith(filetypes[j], true, ResourceLibrary.Constants.cultureNeutral))
                            return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// path and file are joined without a separator, so path must end with one, as the model
        /// folder paths do. Returns the value of the element selected by the XPath. It returns an
        /// empty string when the file is missing, the element is absent or loading fails; a failure
        /// is also logged.
        /// </summary>
        public static string GetSWVersionFromIDFFile(string path, string file)
        {
            string myPath = path + file;
            string xPathSWRev = "ICF/IED/Header/Info/Group[@id='IEDInfo']/Group[@id='TechnicalData']/Item[@id='Identification']/ComplexAttrib[@id='Model']/Attrib[@name='SwRev']";

            try
            {
                if (File.Exists(myPath))
                {
                    XElement elem = XML_basics.GetSingleElement(ICF_Data.LoadICFXDocument(myPath), xPathSWRev);
                    if (elem != null && elem.Value!=null)
                        return elem.Value.ToString();
                }


            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.AddError(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.FILE_ERROR,
                    ex.Message + " No SwRev at file : <" + myPath + ">"); ;
            }

            return "";
        }

        /// <summary>
        /// Writes the modelFamily and IEDType attributes of the ICF/IED element into the ref
        /// arguments, which stay untouched when the file is missing. A missing attribute makes
        /// .Value throw, and the error is logged. Because family is written first, it may already
        /// hold the new value when IEDType is absent.
        /// </summary>
        public static void GetModelFamilyAndIEDTypeFromIDFFile(string path, string file, ref string family, ref string iedtype)
        {
            string myPath = path + file;
            string xPathIED = "ICF/IED";

            try
            {
                if (File.Exists(myPath))
                {
                    XElement elem = XML_basics.GetSingleElement(ICF_Data.LoadICFXDocument(myPath), xPathIED);
                    family = elem.Attribute("modelFamily").Value.ToString();
                    iedtype = elem.Attribute("IEDType").Value.ToString();

                }


            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.AddError(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.FILE_ERROR,
                    ex.Message + " No SwRev at file : <" + myPath + ">");
            }

        }


        /// <summary>
        /// Builds a fresh ModelsDataBase, so each call rescans the whole models folder. The
        /// families kept by that scan had an existing IDF folder at scan time, which is what keeps
        /// GetFilesInPath from returning null here. When profilesPathDicco is given, it maps each
        /// IDF file name, without extension, upper-cased and trimmed, to its family folder. On an
        /// outer failure the error goes to ThrowErrorDeveloper and an empty array is returned.
        /// </summary>
        public static string[] GetListOfIDFFiles(Dictionary<string, string> profilesPathDicco = null) //Parameter is used when we want to use it in the profile editor.
        {
            string[] ret;
            List<string> r = new List<string>();
            try
            {
                ModelsDataBase modelsDataBase = new ModelsDataBase();
                // An empty database only raises a warning; the loops then add nothing and an empty
                // array is returned.
                if (modelsDataBase.devices.Count() == 0)
                {
                    CentralError.CentralConsoleAndErrorManager.ThrowWarningDeveloper("No devices found in the database");
                }

                for (int i = 0; i < modelsDataBase.devices.Count(); i++)
                {
                    for (int j = 0; j < modelsDataBase.devices[i].families.Count(); j++)
                    {
                        string[] idfList = GetFilesInPath(modelsDataBase.devices[i].families[j].modelInfo.idfFolderName, ResourceLibrary.Constants.IDFFileSearchPattern);
                        r.AddRange(idfList);


                        //In case we want to get Dictionary with FileName/File Path for ADM Profile Search
                        if (profilesPathDicco != null && (idfList.Count() > 0))
                        {
                            try
                            {
                                foreach (var z in idfList)
                                {
                                    // The ContainsKey test keeps the first family for a repeated
                                    // name. If Add still throws, the catches below show a message
                                    // box and skip the rest of that family's files.
                                    if (!profilesPathDicco.ContainsKey(Path.GetFileNameWithoutExtension(z).ToUpper().Trim()))
                                        profilesPathDicco.Add(Path.GetFileNameWithoutExtension(z).ToUpper().Trim(), modelsDataBase.devices[i].families[j].familyPath);
                                    
                                }
                            }
                            catch (ArgumentException ex)
                            {
                                MessageBox.Show(ResourceLibrary.Translation.UITextLookupConverter.Traduccion("KeyAreadyExists") + " " + ex.Data, ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Error"));
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Error"));
                            }
                        }


                    }
                }
                ret = r.ToArray();
                r.Clear();
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper(ex.Message + " " + ex.StackTrace);
                ret = new string[0];
            }
            return ret;
        }



    }
}
