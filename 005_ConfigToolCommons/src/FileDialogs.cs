/*
 * Helpers for choosing and preparing output locations. CheckPathAndChangeFileName builds a target
 * path and, when it already exists, either keeps it for overwriting or switches to a timestamped
 * variant depending on the user's answer or CLI mode. TestDestinationPath first checks that the
 * path is usable, via TestValidDestinationPath, and then, in directory mode, has
 * TestEmptyDirectory offer to clear a non-empty folder.
 */
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace ConfigToolCommons
{
    public static class FileDialogs
    {
        /// <summary>
        /// Returns the path to write to: the combined path when nothing conflicts or the user
        /// agrees to overwrite, otherwise the same name with a timestamp suffix.
        /// </summary>
        public static string CheckPathAndChangeFileName(string path, string fileName = null, string extension = null)
        {
            string finalAnswer;

            MessageBoxResult answer;
            string newPath;

            // For example, path "C:\out", fileName "a" and extension "xml" combine to
            // "C:\out\a.xml"; with no fileName the extension attaches to path itself.
            if (String.IsNullOrEmpty(fileName))
                finalAnswer = path;
            else
                finalAnswer = path + @"\" + fileName;

            if (!String.IsNullOrEmpty(extension))
                finalAnswer = finalAnswer + "." + extension;

            // The combined path is split again, so later steps use these parts even when fileName
            // or extension were not passed; the extension obtained here includes its leading dot.
            path = Path.GetDirectoryName(finalAnswer);
            fileName = Path.GetFileNameWithoutExtension(finalAnswer);
            extension = Path.GetExtension(finalAnswer);

            bool isFolder = System.IO.Directory.Exists(finalAnswer);

            // An existing folder only counts as a conflict when it directly contains files; an
            // empty folder, or one holding only subfolders, is returned as is.
            if ((isFolder && System.IO.Directory.GetFiles(finalAnswer).Any()) || File.Exists(finalAnswer))
            {
                answer = MessageBoxResult.Cancel;
                // The suffix is "_", the year, two-digit month and day, then "_" and two-digit
                // hour, minute and second.
                var dateAndTime = "_" + DateTime.Now.Year + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + "_" + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");
                // For a folder the suffix goes on the folder path itself, without any trailing
                // separator.
                newPath = isFolder ? finalAnswer.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + dateAndTime : path + @"\" + fileName + dateAndTime + extension;

                if (!GlobalVariables.CLIMode)
                {
                    // answer stays Cancel unless the dialog sets it, and both Cancel and No select
                    // the suffixed path.
                    GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(
                        () =>
                        {
                            answer = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                                    UITextLookupConverter.Traduccion("The file already exists") + ". " +
                                    UITextLookupConverter.Traduccion("Overwrite?") + Constants.NewLineLineFeedString + UITextLookupConverter.Traduccion("If you do not want to overwrite the file it will be saved as") + ": " +
                                    (isFolder ? newPath : fileName + dateAndTime + extension),
                                    UITextLookupConverter.Traduccion("Question"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                        });
                    // pregunta al user si sobrescribir el fichero que ya existe
                    switch (answer)
                    {
                        case MessageBoxResult.Cancel:
                            finalAnswer = newPath;
                            break;

                        case MessageBoxResult.No:

                            finalAnswer = newPath;
                            break;

                        // Yes keeps finalAnswer unchanged, so the existing file or folder is
                        // overwritten.
                        default:
                            break;
                    }
                }
                else
                {
                    // In CLI mode nobody is asked and the original path is kept, so existing
                    // content is overwritten.
                    answer = MessageBoxResult.Yes;
                }
            }
            return finalAnswer;
        }

        #region Management Destination Directory

        /// <summary>
        /// Shows an error dialog naming the IED and path when the path is invalid; in directory
        /// mode it then returns whatever TestEmptyDirectory decides.
        /// </summary>
        public static bool TestDestinationPath(string destinationPath, bool singleFile, string iedName)
        {
            if (!TestValidDestinationPath(destinationPath, singleFile))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                    UITextLookupConverter.Traduccion("InvalidPathIED") + Constants.NewLineString + "IED: " + iedName + Constants.NewLineString + destinationPath, "",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            if (!singleFile && !TestEmptyDirectory(destinationPath))
                return false;
            return true;
        }
        /// <summary>
        /// Solo devuelve true cuando representa un path valido, en modo fichero o directorio.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="singleFile"></param>
        /// <returns></returns>
        public static bool TestValidDestinationPath(string path, bool singleFile)
        {
            if (singleFile)
            {
                if (!CYMEMEXFileMngr.CompruebaSiEsRutaValida(path))
                    return false;
            }
            else
            {
                // In directory mode an existing folder is accepted; a missing one is created, but
                // a path naming an existing file is rejected.
                if (!System.IO.Directory.Exists(path))
                {
                    if (!File.Exists(path))
                    {
                        try
                        {
                            var di = Directory.CreateDirectory(path);
                            if ((di != null) && di.Exists)
                                return true;
                        }
                        catch (Exception)
                        {
                            // A path that cannot be created, for example because of invalid
                            // characters or denied access, yields false rather than an exception.
                            return false;
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Advise user of emptying a non-empty directory.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool TestEmptyDirectory(string path)
        {
            // A null, empty, missing or empty directory needs no confirmation and returns true at
            // the end.
            if (!string.IsNullOrEmpty(path) && System.IO.Directory.Exists(path) &&
                (System.IO.Directory.GetFiles(path).Length + System.IO.Directory.GetDirectories(path).Length) > 0)
            {
                if (Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                    path + " - " + UITextLookupConverter.Traduccion("DirectoryNotEmpty") + "," + UITextLookupConverter.Traduccion("ItsContentWillBeDeleted")
                    + Constants.NewLineLineFeedString +
                    UITextLookupConverter.Traduccion("WantToContinue"),
                    UITextLookupConverter.Traduccion("Question"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Subfolders are removed recursively first, then the files at the top
                        // level; the folder itself is kept.
                        foreach (string folder in Directory.GetDirectories(path))
                            Directory.Delete(folder, true);
                        foreach (string file in Directory.GetFiles(path))
                            File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Severe, CentralConsoleAndErrorManager.ErrorDetails.NoDetails,
                            "Delete Directory - Exception : " + ex.Message);
                        return true; // there was some files or folders that could not be deleted because of access denied or in use.
                    }
                }
                else
                    return false;
            }
            return true;
        }

        #endregion
    }
}
