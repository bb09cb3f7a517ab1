using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

// FilesManagement - ReadFiles & DivideFilenames & ...
namespace Cymemex.Common.ResourceLibrary 
{
    // Class with auxiliary functions
    public static class CYMEMEXFileMngr
    {
        // Try to Copy one file and display message if not possible
        public static bool Try2FileCopy(string fullOrgFilename, string fullDestFilename, bool setAsNotReadOnly)
        { return CYMEMEXFileMngr.Try2FileCopy(fullOrgFilename, fullDestFilename, false, setAsNotReadOnly); }          // Call Copy without overwrite
        /// <summary>
        /// Two-argument form: never overwrites and leaves the read-only flag as it is, so an
        /// existing destination counts as success.
        /// </summary>
        public static bool Try2FileCopy(string fullOrgFilename,string fullDestFilename)
        { return CYMEMEXFileMngr.Try2FileCopy(fullOrgFilename,fullDestFilename,false,false); }          // Call Copy without overwrite
        // Try Copy and if it returns error display message and return error
        public static bool Try2FileCopy(string fullOrgFilename, string fullDestFilename, bool overWrite,
            bool setAsNotReadOnly)
        {
            // A missing source is logged and reported as false before the destination is touched.
            if (!System.IO.File.Exists(fullOrgFilename))
            {   // Origin file doesnt exists
                CentralConsoleAndErrorManager.AddError(
                    CentralConsoleAndErrorManager.ErrorType.ERROR, 
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, 
                    UITextLookupConverter.Traduccion("WarningFileDoesntExists") + " <" + fullOrgFilename + ">");
                return false;
            }
            // Only the immediate parent folder is checked. This method never creates folders, so
            // callers must create the path first.
            string dir = Path.GetDirectoryName(fullDestFilename);
            if (!Directory.Exists(dir))
            {   // Destination directory doesnt exists
                CentralConsoleAndErrorManager.AddError(
                    CentralConsoleAndErrorManager.ErrorType.ERROR, 
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, 
                    UITextLookupConverter.Traduccion("WarningDirectoryDoesntExists") + " <" + dir + ">");
                return false;
            }
            try
            {
                // When overwrite is off, an existing destination returns true without copying.
                // Callers cannot tell "copied" from "already there".
                if (!overWrite && System.IO.File.Exists(fullDestFilename))
                { // No overwrite follows, if File exists it must not copy it
                    return (true);
                }
                // The read-only flag is cleared before the copy because File.Copy with overwrite
                // fails on a read-only target. This also runs when overwrite is on and the target
                // exists.
                RemoveReadOnlyAttribute(fullDestFilename);
                
                // When setAsNotReadOnly is set, the copy's read-only flag is cleared, since
                // File.Copy carries the source's attributes to the new file.
                System.IO.File.Copy(fullOrgFilename, fullDestFilename, overWrite);
                // Removes ReadOnly Attribute from Destination file
                if (setAsNotReadOnly)
                {
                    // Set the new file without file attribute
                    System.IO.FileInfo fileInf = new System.IO.FileInfo(fullDestFilename);
                    fileInf.IsReadOnly = false;
                }
            }
            catch (System.UnauthorizedAccessException ex)
            {
                // Access denial returns false here, but the PathTooLong and PlatformNotSupported
                // branches below only log and then fall through to return true.
                CentralConsoleAndErrorManager.AddError(
                    CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS,
                    UITextLookupConverter.Traduccion("ErrorCopyingFile") + " <" + fullOrgFilename + "> <" + fullDestFilename + "> UnauthorizedAccess " + ex.Message);
                return (false);
            }
            catch (System.IO.PathTooLongException ex)
            {
                CentralConsoleAndErrorManager.AddError(
                    CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS,
                    UITextLookupConverter.Traduccion("ErrorCopyingFile") + " <" + fullOrgFilename + "> <" + fullDestFilename + "> PathTooLong " + ex.Message);
            }
            catch (System.PlatformNotSupportedException ex)
            {
                CentralConsoleAndErrorManager.AddError(
                    CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS,
                    UITextLookupConverter.Traduccion("ErrorCopyingFile") + " <" + fullOrgFilename + "> <" + fullDestFilename + "> PlatformNotSupported " + ex.Message);
            }
            catch (System.Exception ex)
            {
                CentralConsoleAndErrorManager.AddError(
                    CentralConsoleAndErrorManager.ErrorType.ERROR, 
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, 
                    UITextLookupConverter.Traduccion("ErrorCopyingFile") + " <" + fullOrgFilename + "> <" + fullDestFilename + "> " + ex.Message);
                return (false);
            }
            return true;
        }
        //----------------------------------------------------------
        // Removes ReadOnly Atribute from file
        public static void RemoveReadOnlyAttribute(string fullFileName)
        {
            // A missing file is quietly ignored, so this is safe to call before creating the file.
            if (File.Exists(fullFileName))
            {
                // Set the new file without file attribute
                System.IO.FileInfo fileInf = new System.IO.FileInfo(fullFileName);
                if (fileInf.IsReadOnly)
                    fileInf.IsReadOnly = false;
            }
        }
        //-------------------
        public static bool GrantAccess(string fullPath)
        {
            // Throws when the folder does not exist or its ACL cannot be read or written. There is
            // no catch here, so the return value is always true when the method returns at all.
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            // Adds a full-control allow rule for the Everyone SID. With ObjectInherit,
            // ContainerInherit and NoPropagateInherit, it reaches direct children only, not deeper
            // levels.
            dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

            dInfo.SetAccessControl(dSecurity);

            return true;
        }
        //-------------------
        public static System.Security.AccessControl.DirectorySecurity GetAccessControl(string fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            return dInfo.GetAccessControl();
        }
        //------------------------------------------------

        public static bool Try2FileCopyOtherFormats(string fullOrgFilename, string fullDestFilename, bool overWrite)
        {   // Used to copy files allowing transparency and reintegrating Image as PNG have to be with extension .PNG
            string OrgName = "", OrgExtension = "";
            List<string> listExtension = new List<string>() { ".BMP", ".SVG", ".PNG" , ".GIF" };

            // The split name and extension are not used afterwards. The check below appends each
            // extension to the full original name as given.
            CYMEMEX_Path.SplitExtensionFromFilename(fullOrgFilename, ref OrgName, ref OrgExtension);
            CYMEMEX_Path.ExtractFilenameFromFullPath(fullDestFilename);
            // Check if File with one of extensions aboye is present
            for (int i = 0; i < listExtension.Count; i++)
            {
                // Returns true if the path plus any of the listed extensions exists. For example,
                // "C:\a\logo" matches "C:\a\logo.PNG". Nothing is copied.
                if (File.Exists(fullOrgFilename + listExtension[i]))
                {
                    return true;
                }
            }
            return (false);
        }
        //------------------------------------------------
        // Check if a file can be opened
        public static bool CompruebaSiEsRutaValida(string Ruta)
        {
            // Records whether the file was there before, so that a file created only by this probe
            // can be removed again.
            bool fileExistsBefore = false;
            System.IO.FileStream stream;

            //there must be a preexistence of a file
            try
            {
                // OpenOrCreate makes the probe create the file when it is missing. This checks
                // both that the folder exists and that it is writable.
                if (System.IO.File.Exists(Ruta))
                    fileExistsBefore = true;

                //open the file
                stream = System.IO.File.Open(Ruta, System.IO.FileMode.OpenOrCreate);
            }
            catch (Exception)
            {
                // Any open failure counts as an invalid path: bad syntax, missing folder, access
                // denied, or a file held open elsewhere.
                return false;
            }

            //relaase the file
            stream.Close();

            //if the file do not exists it is deleted
            if (!fileExistsBefore)
                System.IO.File.Delete(Ruta);

            return true;
        }
        //-----------------------
        public static bool SaveAsDialog(ref string filename,string defaultExt, string filter, string title=null, bool CheckFileExists=false)
        {
            // As xml files are to be stored on CYMEMEX_ConfigFiles may be uneffective to use 
            // RutaConfigFiles as folder to store new file, but in the moment this is easy
            filename = filename.Replace(Constants.IDFFolderPath, Constants.RutaConfigFiles);
            // Paths under the IDF and ICD folders are redirected to the config files folder before
            // the dialog opens.
            filename = filename.Replace(Constants.ICDFolderPath, Constants.RutaConfigFiles);

            // The path is split so the dialog opens in that folder with only the file name
            // pre-filled.
            string appFolder = CYMEMEX_Path.ExtractPathFromFullPath(filename);
            filename = CYMEMEX_Path.ExtractFilenameFromFullPath(filename);
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.FileName = filename;
            dlg.InitialDirectory = appFolder;

            dlg.DefaultExt = defaultExt;
            dlg.Filter = filter;
            // Off by default, so the user can type a name for a new file that does not exist yet.
            dlg.CheckFileExists = CheckFileExists;
            if (title!=null)
                dlg.Title = title;
            // Show save file dialog box
            bool? result = dlg.ShowDialog();
            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                filename = dlg.FileName;
                // On OK, filename is replaced by the chosen full path. On cancel it is left as the
                // bare file name, without its folder.
                return true;
            }
            return false;
        }
        //------------------------------------------------
        // Copy all files from one directory to another one
        public static void CopyDirectoryContent2Directory(string sourcePath, string targetPath)
        {
            char[] trimchar = { '\\' };
            // The target is trimmed of trailing backslashes only for the existence test;
            // Path.Combine below uses it unchanged. Subfolders are not copied.
            if (Directory.Exists(sourcePath) && Directory.Exists(targetPath.TrimEnd(trimchar)))
            {
                foreach (string file in Directory.GetFiles(sourcePath))
                {
                    string name = System.IO.Path.GetFileName(file);
                    string dest = System.IO.Path.Combine(targetPath, name);
                    if (System.IO.File.Exists(dest))
                    {
                        // Identical files are skipped. A differing file is logged as a developer
                        // error and then overwritten anyway.
                        if (FileUtils.FilesAreEqual(sourcePath+@"\" + name, dest))
                            continue; //File seems to be exactly equal, copy not needed
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "Fichero destino: <" + dest + "> existe distinto de origen: <" + name + ">");
                    }
                    // Overwrite is on, and the read-only flag on the target is cleared inside the
                    // copy.
                    Try2FileCopy(file, dest, true, false);
                    int fbIndex = file.LastIndexOf('\\');
                    if (fbIndex != -1)
                    {
                        string fileName = file.Substring(fbIndex + 1);
                    }
                }
            }
        }
        //------------------------------------------------------------
        // Reads all files from a Directory with one extension and add them to a List<string>
        // Returns false if list of files is null or no file with that extension is found
        public static bool FillListWithFilesWithExtension(string directory, string extension, List<string> listOfFiles)
        {
            if (string.IsNullOrEmpty(extension) || listOfFiles == null)
                return false;
            if (Directory.Exists(directory))
            {
                // The extension is passed without a dot, for example "xml" becomes "*.xml".
                // Three-letter patterns also match longer extensions such as ".xmlx".
                foreach (string fichero in Directory.EnumerateFiles(directory, "*." + extension))
                {
                    // The directory prefix is cut off by length. If the directory has no trailing
                    // separator, each entry keeps a leading backslash.
                    string file = fichero.Substring(directory.Length);
                    listOfFiles.Add(file);
                }
                // The count includes entries that were already in the list, so a pre-filled list
                // returns true even when no new file was found.
                if (listOfFiles.Count!=0)
                    return true;
            }
            return false;
        }
        //------------------------------------------------------------
        // Save to File an Unzipped stream
        public static void SaveMemoryStream2File(System.IO.MemoryStream ms, string filename)
        {   // NO offset
            CYMEMEXFileMngr.SaveMemoryStream2File(ms, 0, filename);
        }
        //---------------------------------------------------------
        // Save to File an Unzipped stream
        public static void SaveMemoryStream2File(System.IO.MemoryStream ms, int offset, string filename)
        {   // With OffSet to remove an initial header
            using (System.IO.FileStream outStream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                // Writes from offset to the end, skipping a header of that many bytes. An offset
                // greater than the length throws.
                outStream.Write(ms.ToArray(), offset, ((int)ms.Length - offset));
                outStream.Close();
            }
        }
        //------------------------------------------------------------
        // Save to File an Unzipped buffer as byte[]
        public static void SaveArrayOfBytes2File(byte[] data, int offset, string filename)
        {   // With OffSet to remove an initial header
            using (System.IO.FileStream outStream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                outStream.Write(data, offset, (data.Length - offset));
                outStream.Close();
            }

        }
        //----------------------------
        public static void DeleteExtrasFolderContent()
        { 
            // Always wipes the main temp folder as well, then rebuilds all temp subfolders.
            CYMEMEXFileMngr.CreateTempDirectories(true,true);
        }
        public static void DeleteExtrasFolderContent(bool log)
        { 
            CYMEMEXFileMngr.CreateTempDirectories(true,log);
        }
        //----------------------------
        //Make sure TEMP and TEMP\config folders exist
        public static void CreateTempDirectories()
        {
            CYMEMEXFileMngr.CreateTempDirectories(true, true);
        }

        //Make sure TEMP and TEMP\config folders exist
        public static void CreateTempDirectories(bool removeMainTempDir, bool log)
        {
            // The main temp folder is recreated first, because deleting it would also remove the
            // subfolders created after it.
            if (removeMainTempDir) CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.LocalAppDataTempFolder, log);
            CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.IToolConfigTempFolderPath, log);
            CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.IToolTempImagesFolderPath, log);
            CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.IToolComparisonTempFolderPath, log);
            // Default images are copied only after the images folder has been recreated empty.
            CYMEMEX_HMI_ImgMngr.CopyDefaultSIPCOImages2TempDir(); 
        }

        //----------------------------
        //Delete directory with its content and create it again
        // (Without Verbose, just no error log)
        public static void ReCreateDirectory(string dir, bool log, bool removeRO = true)
        {
            if (Directory.Exists(dir))
            {
                try
                {
                    // Read-only items would make the recursive delete fail, so they are cleared
                    // first.
                    if (removeRO)
                    {
                        // delete Readonly bits in directory
                        Cymemex.Common.Infrastructure.ExtensionMethods.DirectoryManagement.ChangeReadOnlyState(
                           dir, false);
                    }
                    // A failed delete is only logged, and creation is still attempted. The folder
                    // can therefore survive with its old content.
                    Directory.Delete(dir, true);
                }
                catch (Exception ex)
                {
                    if (log)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                            CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION,
                            "ReCreateDirectory - Exception : " + ex.Message);
                    }
                }
            }
            try
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(dir);
            }
            catch (Exception ex)
            {
                if (log)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                        CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION,
                        "CreateTempDirectories - Exception : " + ex.Message);
                }
            }
        }
        // As above, with a failure logged, for callers that name the folder: path.ReCreateDirectory()
        public static void ReCreateDirectory(this string dir)
        {
            ReCreateDirectory(dir, true);
        }
        //---------------------------------------------------------
        // Return a List<string> with the extesion of all file names read from a directory
        public static List<string> GetAllFilesFromDirectory(string directory)
        {
            List<string> listImages = new List<string>();
            
            if (Directory.Exists(directory))
            {
                foreach (string file in Directory.GetFiles(directory))
                {
                    // Names are lower-cased, so callers must compare them in lower case.
                    string strTmp = CYMEMEX_Path.ExtractFilenameFromFullPath(file).ToLower();
                    listImages.Add(strTmp);
                }
            }
            return listImages;
        }

        //---------------------------------------------------------
        // Add Area / File targed as AREA_NAME\SUBAREA_NAME\FILENAME ( NOT STILL programmed \ AREA_NAME\SUBAREA_NAME\{FILENAME} )
        // IN: String of directory where area has to be created  e.g.C:\MyDirectory
        // IN: Relative filename e.g. AREA_NAME\SUBAREA_NAME\FILENAME
        public static void CreateDirectoryIfNotExist(string InicDir, string RelativeFileName)
        {
            string targetDirectory = InicDir;
            // The last segment is treated as the file name and skipped. For example, "A\B\f.xml"
            // under "C:\D" creates "C:\D\A" and "C:\D\A\B".
            string [] strSplit=RelativeFileName.Split('\\');
            for (int i = 0; i < strSplit.Length - 1; i++)
            {
                targetDirectory = targetDirectory + @"\" + strSplit[i];
                if (!Directory.Exists(targetDirectory))
                    Directory.CreateDirectory(targetDirectory);
            }
        }

        // END
    }
}
