using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Cymemex.Common.Infrastructure.Services;

namespace Cymemex.Common.ResourceLibrary
{
    /// <summary>
    /// Helper methods to get Filenames , Paths, extensions or simple really helpers operations
    /// </summary>
    public static class CYMEMEX_Path
    {
        /// <summary>
        /// Update the extension in a complete filename . Ex: image.svg => image.png
        /// </summary>
        /// <param name="fullFileName"></param>
        /// <param name="newExt"></param>
        public static void ReplaceFileExtension(ref string fullFileName, string newExt)
        {
            // Stays empty when there is no dot, and then newExt is appended to the name.
            string name = "", extension = "";
            SplitExtensionFromFilename(fullFileName, ref name, ref extension);
            // newExt must include its own leading dot. Only the extension at the end of the path
            // is changed; folder names are left as they are.
            if (fullFileName.EndsWith("." + extension))
                fullFileName = fullFileName.Substring(0, fullFileName.Length - extension.Length - 1) + newExt;
            else
                fullFileName = fullFileName + newExt;
        }

        /// <summary>
        /// Split extension from a complete filename ex: c:\Users\file.txt => name = file , extension = txt
        /// </summary>
        /// <param name="fullFileName"></param>
        /// <param name="name"></param>
        /// <param name="extension"></param>
        public static void SplitExtensionFromFilename(string fullFileName, ref string name, ref string extension)
        {
            // Every dot splits the name. For "a.b.c", the name is rebuilt as "a.b" and the
            // extension is "c".
            string[] nameExtension = ExtractFilenameFromFullPath(fullFileName).Split('.');
            if (nameExtension.Length >= 2)
            {
                // When there is no dot, extension keeps the value the caller passed in.
                extension = nameExtension[nameExtension.Length-1];
            }
            name = nameExtension[0];
            for (int i = 1; i < nameExtension.Length-1; i++)
            {
                name += "." + nameExtension[i];
            }
        }

        /// <summary>
        /// Get the filename from a full path
        /// </summary>
        /// <param name="fullFile"></param>
        /// <returns></returns>
        public static string ExtractFilenameFromFullPath(string fullFile)
        {
            if (string.IsNullOrEmpty(fullFile)) // Filename is not null  empty
                return "";

            int lastSlash = fullFile.LastIndexOf("\\");

            // A backslash at index 0 is handled as if there were no separator, and the whole
            // string is returned.
            if (lastSlash <= 0)  // Not Filename found (maybe path ?)
                return fullFile;

            return fullFile.Substring(lastSlash + 1);
        }

        /// <summary>
        /// Sometimes in the Uri the separated expression is not \ but / Example : image:file:resources/ref_symbols/folder/image.bmp
        /// </summary>
        /// <param name="fullFile"></param>
        /// <returns></returns>
        public static string ExtractFilenameFromUri(string fullFile)
        {
            if (string.IsNullOrEmpty(fullFile)) // Filename is not null  empty
                return "";

            int lastSlash = fullFile.LastIndexOf("/");

            // A slash at position 0 is treated the same as no slash at all, so the input comes
            // back unchanged.
            if (lastSlash <= 0)  // Not Filename found (maybe path ?)
                return fullFile;

            return fullFile.Substring(lastSlash + 1);
        }


        /// <summary>
        /// Extract path from filename. c:\Users\file.txt => return ONLY c:\Users
        /// </summary>
        /// <param name="fullFile"></param>
        /// <returns></returns>
        public static string ExtractPathFromFullPath(this string fullFile)
        {
            if (string.IsNullOrEmpty(fullFile)) // Filename is not null  empty
                return "";

            int lastSlash = fullFile.LastIndexOf("\\");

            // When there is no separator, there is no path and an empty string is returned.
            if (lastSlash < 0)
                return "";

            if (lastSlash <= 0)  // Not Filename found (maybe path ?)
                return fullFile;

            return fullFile.Substring(0, lastSlash);
        }

        /// <summary>
        /// Copy image file to temporal dir to be used as temporal storage 
        /// </summary>
        /// <param name="fullFileName"></param>
        /// <returns></returns>
        public static string CopyImageFile2TempDir(string fullFileName)
        {
            string tmpFilename = ExtractFilenameFromFullPath(fullFileName);
            string tmpPath = GlobalVariables.IToolTempImagesFolderPath;
            string tmpFileFullName = tmpPath + tmpFilename;
            // The comparison ignores case. A file already inside the temp folder is returned as-is
            // and not copied onto itself.
            if (string.Compare(fullFileName, tmpFileFullName, true) == 0)  // Is the same file (NO COPY . Without pointless the source is target
            {
                return tmpFileFullName;
            }
            try
            {
                // Check dir exists
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }
                if (!File.Exists(tmpFileFullName)) // File did no exists
                {
                    // When the plain copy fails, a format-aware copy is tried instead. Neither
                    // result is checked before the path is returned.
                    if (!CYMEMEXFileMngr.Try2FileCopy(fullFileName, tmpFileFullName, true, false))
                    {
                        CYMEMEXFileMngr.Try2FileCopyOtherFormats(fullFileName, tmpFileFullName, true);
                    }
		    // copy SVG reference images
		    if(CYMEMEX_HMI_ImgMngr.IsSVGFile(fullFileName))
		    {
			    // Every image that the SVG names is copied recursively, relative to the SVG's own
			    // folder. The returned names are not used, so a referenced file that collides with
			    // another gets its _n name without the SVG being updated.
			    var lst = CYMEMEX_HMI_ImgMngr.GetInternalImagesReference(fullFileName);
			    if(lst!=null && lst.Count>0)
			    {
				    string path = CYMEMEX_Path.ExtractPathFromFullPath(fullFileName);
				    for(int i=0;i<lst.Count;i++)
				    {
					    // Files referenced by the SVG are only copied on this branch. If the SVG's
					    // name already exists in the temp folder, its references are not copied.
					    var local_tmpFileFullName = CYMEMEX_Path.CopyImageFile2TempDir(path+"\\"+lst[i]);
				    }
			    }
		    }
                    return tmpFileFullName;    // DONE
                }
                else
                {
                    // Check file names !
		    string extension=null,name=null;
                    CYMEMEX_Path.SplitExtensionFromFilename(tmpFilename, ref name, ref extension);
		    if(File.Exists(tmpFileFullName))
		    {
				// An SVG's viewport may be rewritten before the compare, and the resulting path is
				// then used for the compare and for any copy. A file with no extension leaves
				// extension null, and ToLower throws, which the catch reports.
				if(extension.ToLower().Trim()=="svg")
				{
					fullFileName = CYMEMEX_HMI_ImgMngr.ModifyViewportSizeInSVGFileIfNecessary(fullFileName);
				}
				// A file with the same name and the same content can be reused, so repeated
				// imports do not pile up copies.
				if (FileUtils.FilesAreEqual(fullFileName,tmpFileFullName))
				{
					return tmpFileFullName;    // DONE
                    
				}
		    }
		    
		    // Tries name_0.ext, name_1.ext and so on, and stops at the first free slot or at the
		    // first slot holding identical content.
		    int v=0;
                    for (; ;)
                    {
                        var oo = tmpPath + name + "_" + v + "." + extension;
                        if (!File.Exists(oo))  // NO FOUND
                        {
                            File.Copy(fullFileName, oo, true);
                            return oo;         // DONE
                        }
                        else
                        {
                            // Filename found . Check if the same
                            if(FileUtils.FilesAreEqual(fullFileName, oo))
                            {
                               return oo;      // DONE
                            }
                            // ELSE COUNT MORE !                            
                        }
                        v++;
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user and null is returned, so callers have to check
                // for null.
                MessageBox.Show("Error copying file from: " + tmpFilename + " to " + tmpFileFullName + Constants.NewLineString + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Takes a relative path to a Symbols Alphanumeric or image and convert it into a Full filename path
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static string ConvertRelativeImagePath2FullFilename(string relativePath)
        {
            // Sometimes in the Uri the separated expression is not \ but / Example : image:file:resources/ref_symbols/folder/image.bmp
            string s2convert;
            // A match at index 0 is ignored because the test is > 0. Only the first part of the
            // marker is replaced with the temp images folder.
            if (relativePath.IndexOf("///./") > 0)      // Reference is ///./
            {
                var tmpImageFolder = GlobalVariables.IToolTempImagesFolderPath;

                s2convert = relativePath.Replace("///./", "///" + tmpImageFolder);
            }
            else
            {
                s2convert = relativePath;
            }

            // When the folder replacement changed the string, it is already a full path and is
            // returned right away.
            if (string.Compare(s2convert, relativePath, true) != 0) // done
            {
                return s2convert;
            }

            CYMEMEX_HMI_ImgMngr.imgType type;
            CYMEMEX_HMI_ImgMngr.imgOrigen origen;
            string file;
            // Only image references are converted. Anything else, or a reference that cannot be
            // parsed, is returned unchanged.
            if (CYMEMEX_HMI_ImgMngr.GetInfoFromRef(s2convert, out type, out origen, out file) && type == CYMEMEX_HMI_ImgMngr.imgType.Image)
            {
                switch (origen)
                {
                    case CYMEMEX_HMI_ImgMngr.imgOrigen.File:
                        return GlobalVariables.IToolTempImagesFolderPath + file;
                    case CYMEMEX_HMI_ImgMngr.imgOrigen.Resource:
                        return Constants.internalImageTag + file;
                }
            }
            
            return s2convert;
        }

        /// <summary>
        /// Converts a complete full file path into a relative path of the image URI : Example image:file:image.svg
        /// </summary>
        /// <param name="fullFileName"></param>
        /// <returns></returns>
        public static string ConvertFullFilename2RelativeImagePath(string fullFileName)
        {
            // Resource paths are recognised by the internal sub-tag, where a match at index 0 does
            // not count. Every other path is reduced to a file reference that holds only the file
            // name.
            int pos = fullFileName.IndexOf(Constants.internalImageSubTag);
            if (pos > 0)
            {
                return "image:resources:" + fullFileName.Substring(pos + Constants.internalImageSubTag.Length);
            }
            string s = fullFileName; s = s.Replace('/', '\\');

            return "image:file:" + ExtractFilenameFromFullPath(s);  // Don't know the correct path to image folder. assume ..../images/
        }
        
        /// <summary>
        /// Check validity of a filename . Linux & WINOWS
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool IsValidFilename(string filename)
        {
            // A null filename throws on ToCharArray before the empty check is reached.
            char[] invalidChar = Path.GetInvalidPathChars();
            char[] myChar = filename.ToCharArray();
            if (string.IsNullOrEmpty(filename)) return false;
            for (int i = 0; i < myChar.Length; i++)
            {
                for (int j = 0; j < invalidChar.Length; j++)
                {
                    // Any colon rejects the name, so drive-qualified paths fail as well. This
                    // check runs inside the loop, so an empty invalid-char set would skip it.
                    if (filename.Contains(":"))
                        return false;
                    else if (myChar[i] == invalidChar[j])
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check validity of a directory . WINDOWS
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public static bool IsValidDirectoryName(string directoryName)
        {
            // Backslash and colon are allowed here because the full path, including the drive, is
            // passed in.
            char[] invalid4FolderChar = new char[]{'/'
                                                         ,'*'
                                                         ,'?'                                                         
                                                         ,'"'
                                                         ,'<'
                                                         ,'>'
                                                         ,'|'
            };
            return (directoryName.Length > 0) && (directoryName.IndexOfAny(invalid4FolderChar) < 0);
        }

        /// <summary>
        /// Checks validity of a file name . WINDOWS
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsValidFileName(string fileName)
        {
            char[] invalid4FilenameChar = new char[]{'\\'
                                                       ,'/'
                                                       ,':'
                                                       ,'*'
                                                       ,'?'                                                         
                                                       ,'"'
                                                       ,'<'
                                                       ,'>'
                                                       ,'|'
            };
            return (fileName.Length > 0) && (fileName.IndexOfAny(invalid4FilenameChar) < 0);
        }

        /// <summary>
        /// Checks validity of a complete full filename. WINDOWS
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        public static bool IsValidFileFullName(string fileFullName)
        {
            try
            {
                string fileName = ExtractFilenameFromFullPath(fileFullName);
                if (string.IsNullOrEmpty(fileName) || !IsValidFileName(fileName))
                {
                    return false;
                }

                string dirName = ExtractPathFromFullPath(fileFullName);
                // A bare file name has no folder, so only the file name is checked.
                if (!string.IsNullOrEmpty(dirName) && !IsValidDirectoryName(dirName))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks directory is created . 
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public static bool IsDirectoryCreated(string directoryName)
        {
            try
            {
                if (string.IsNullOrEmpty(directoryName))
                {
                    return false;
                }
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool IsFileWritable(string fileFullName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileFullName))
                {
                    return false;
                }

                if (File.Exists(fileFullName))
                {
                    FileInfo fi = new FileInfo(fileFullName);
                    if (fi.IsReadOnly)
                    {
                        return false;
                    }
                    // Opens the file exclusively for writing to detect locks held by other
                    // processes. If the file does not exist, false is returned.
                    FileStream fs = fi.Open(FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.None);
                    fs.Close();
                    return true;
                }
            }
            catch
            {}
            return false;
        }

        /// <summary>
        /// Checks if a directory can be written . If the directory does not exist it is created , otherwise a
        /// test file is written and deleted
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public static bool HasWritePermissionOnDirectory(string directoryName)
        {
            bool wasCreated = false;
            string testFile = "writeAccess.tmp";
            string writeFile = string.Empty;

            try
            {
                // An empty directory name tests the current working directory instead.
                writeFile = (string.IsNullOrEmpty(directoryName)) ? testFile : (directoryName + "\\" + testFile);
                if (!string.IsNullOrEmpty(directoryName) && (CYMEMEX_Path.IsValidDirectoryName(directoryName)))
                {
                    if (!Directory.Exists(directoryName))
                    {
                        // First of all
                        Directory.CreateDirectory(directoryName);
                        // A newly created directory is taken as writable without running the file
                        // test.
                        wasCreated = true;
                        return true;    // DONE
                    }
                }
                if (!wasCreated)
                {
                    File.WriteAllText(writeFile, string.Empty);
                    if (File.Exists(writeFile))
                    {
                        File.Delete(writeFile);
                    }
                    return true;
                }
            }
            catch
            {}

            return false;
        }

        /// <summary>
        /// Check in a directory can be read
        /// </summary>
        /// <returns></returns>
        public static bool HasReadPermissionOnDirectory(string directoryName)
        {
            try
            {
                if (!string.IsNullOrEmpty(directoryName) && (CYMEMEX_Path.IsValidDirectoryName(directoryName)))
                {
                    if (Directory.Exists(directoryName))
                    {
                        DirectoryInfo di = new DirectoryInfo(directoryName);
                        // Listing the files is the actual test. An access failure throws and ends
                        // in false.
                        FileInfo[] rgFollers = di.GetFiles();
                        // Enough !
                        return true;
                    }
                }
            }
            catch
            {}

            return false;
        }

        /// <summary>
        /// 1009 == FILENAME BAD FORMAT , 1008 == FILENAME NO PERMISSIONS or is READONLY or has NOT READ PERMISSIONS, 
        /// 1007 == FILE NO EXISTS
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        public static int HasWritePermissionFileOnDirectory(string fileFullName)
        {
            int retValue = 0;
            bool readDirPermission = false;
            try
            {
                // 1. VERIFY FILENAME : Check if the string format is well
                string fileName = ExtractFilenameFromFullPath(fileFullName);
                if (string.IsNullOrEmpty(fileName) || !CYMEMEX_Path.IsValidFileName(fileName))
                {
                    return 1009;    // DONE WITH ERROR
                }

                // 2. VERIFY DIRECTORY: Check if directory has WRITE PERMISSION
                string dirName = CYMEMEX_Path.ExtractPathFromFullPath(fileFullName);
                // Read permission is only used to tell apart the two failures below: readable but
                // not writable gives 1008, and unreadable gives 1007.
                if (CYMEMEX_Path.HasReadPermissionOnDirectory(dirName))
                {
                    readDirPermission = true;
                }
                // 2.Check if directory has WRITE PERMISSION
                if (CYMEMEX_Path.HasWritePermissionOnDirectory(dirName))
                {
                    if (File.Exists(fileFullName))
                    {
                        if(!CYMEMEX_Path.IsFileWritable(fileFullName))
                        {
                            return 1008;    // DONE WITH ERROR  
                        }
                    }
                    // file no exists , we can create it ...
                }
                else if(readDirPermission)
                {
                    return 1008;    // DONE WITH ERROR  
                }
                else
                {
                    return 1007;    // DONE WITH ERROR  DIRECTORY DOES NOT EXISTS
                }
            }
            catch
            {
                retValue = 1008;
            }
            // 0 means the file can be written or created.
            return retValue;
        }

        /// <summary>
        /// Split a full filename path into a vector of strings
        /// </summary>
        /// <param name="fullPathToFolder"></param>
        public static string[] SplitDirectories(string fullPathToFolder)
        {
            List<string> lstSplits = new List<string>();
            // An empty or null input returns null, not an empty array.
            if (string.IsNullOrEmpty(fullPathToFolder))
                return null;

            int k = 0;
            int maxLength = fullPathToFolder.Length;
            while (k < maxLength)
            {
                int p = fullPathToFolder.IndexOf("\\",k);            
                if (p > -1)  // even is -1
                {
                    // Only segments that end in a backslash are added, so the part after the last
                    // backslash is dropped. Example: "c:\a\b" gives ["c:", "a"]. Doubled
                    // backslashes give empty entries.
                    lstSplits.Add(fullPathToFolder.Substring(k,p-k));
                    // k moves to the separator here and then past it with the k++ below.
                    k = p;
                }
                k++;
            }

            return lstSplits.ToArray();
        }
	}
}
