/*
 * Installs profile data into the local database folder, either from a server or from a folder the
 * user picks. Launch runs the flow in order. SourceSelection sets MainViewModel.PathSelection,
 * then GetCatalog loads and deserializes the catalog, downloading it with wget into a temp folder
 * when online. MainView then shows the catalog tree. If the user confirms, UpdateProfiles runs on
 * a BackgroundWorker while a progress window shows a busy indicator. Instance fields such as
 * catalog, dataBaseRootInTempFolder, busyIndicator and deletedFolders carry results between these
 * steps, so GetCatalog must succeed before the worker starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using ProfileInstaller.ViewModels;
using ProfileInstaller.Views;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.Services.Compression;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using static Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter;
using Constants = Cymemex.Common.ResourceLibrary.Constants;

namespace ProfileInstaller
{
    internal partial class ProfileInstaller
    {
        #region Fields

        /// <summary>
        /// Server base URI, read from the ProfileServerURI app setting with a fallback when the key
        /// is absent. DownloadFromServerDataBase appends relative paths to it with no separator, so
        /// the value must end with a slash.
        /// </summary>
        private static readonly string CYMEMEXServerURI = System.Configuration.ConfigurationManager.AppSettings["ProfileServerURI"] ?? "https://profiles.example/DataBase/";
        private const string HttpUser = "HTTP_USER";
        private const string HttpPass = "HTTP_PASSWORD";
        /// <summary>
        /// Expected at the database root, both on the server and in a custom folder.
        /// </summary>
        internal const string CatalogFileName = "Catalog.xml";
        /// <summary>
        /// In custom mode the chosen folder must contain this file or GetCatalog refuses it; wget
        /// downloads reject files matching this name.
        /// </summary>
        internal const string IndexFileName = "index.html";
        private string indexFilePath;
        /// <summary>
        /// Database root inside the downloaded temp tree, set only in online mode, where GetCatalog
        /// finds it by searching for the corporate group folder name.
        /// </summary>
        private string dataBaseRootInTempFolder;
        internal static readonly string TargetDataBasePath = Constants.DatabaseFolder;
        /// <summary>
        /// Prefix folder for every wget download; Launch passes it to ReCreateDirectory at the
        /// start of each run.
        /// </summary>
        private static readonly string TempFolderPath = GlobalVariables.LocalAppDataTempFolder + "ProfileInstaller";
        /// <summary>
        /// Static so the XmlSerializer for Catalog is built once; Group.Initialize also uses it for
        /// extension catalogs.
        /// </summary>
        public static readonly XmlSerializer CatalogSerializer = new XmlSerializer(typeof(Catalog));

        /// <summary>
        /// Built from the same constants that DownloadFromServerDataBase passes to wget on its
        /// command line; in this class only DownloadFileToString uses this object.
        /// </summary>
        private readonly NetworkCredential httpCredentials = new NetworkCredential(HttpUser, HttpPass);

        // Definition of the types of wget errors
        private static readonly string[] WgetErrorCodes = { "No problems occurred", "Generic error code",
            "Parse error—for instance, when parsing command-line options, the ‘.wgetrc’ or ‘.netrc’...",
            "File I/O error", "Network failure", "SSL verification failure", "Username/password authentication failure",
            "Protocol errors", "Server issued an error response",
        };

        // Definition of the types of xcopy errors
        private static readonly string[] XcopyErrorCodes = { "Files were copied without error.", "No files were found to copy.", "The user pressed Ctrl+C to terminate xcopy.",
            "Unknown error.", "Insufficient memory or disk space, an invalid drive name or invalid syntax.", "Disk write error occurred.",
        };

        // Windows
        private Catalog catalog;
        /// <summary>
        /// Progress window, owned by the application main window and shown modally by Launch while
        /// the worker runs.
        /// </summary>
        private VentAvisoImport ventAviso;
        /// <summary>
        /// Launch replaces this with the status bar indicator of ventAviso; ProcessFile writes
        /// progress text to whichever instance is current.
        /// </summary>
        private BusyIndicator busyIndicator = new BusyIndicator();
        /// <summary>
        /// Translated once per instance, with a leading space so it can be appended to other status
        /// text.
        /// </summary>
        private readonly string processed = " " + Traduccion("Processed");
        /// <summary>
        /// Folders already removed by DeleteFiles, stored without a trailing backslash, so later
        /// file masks below them are skipped.
        /// </summary>
        private List<string> deletedFolders;
        #endregion Fields

        #region Methods

        /// <summary>
        /// The obj argument is not read; the signature matches the Prism subscription in
        /// ProfileInstallerModule. Cancelling either dialog, or a failed GetCatalog, returns before
        /// anything is installed.
        /// </summary>
        public void Launch(object obj)
        {
            // Runs before any download. GetCatalog later searches this folder with
            // SingleOrDefault, which throws if more than one matching folder exists.
            CYMEMEXFileMngr.ReCreateDirectory(TempFolderPath, true);
            var sourceWindows = new SourceSelection();
            // ShowDialog returns bool?; both null and false end the run, and only the dialog's
            // button sets PathSelection and returns true.
            if (sourceWindows.ShowDialog() != true)
            {
                return;
            }

            // GetCatalog shows its own error window, so a false result just ends the run here.
            if (!GetCatalog())
            {
                return;
            }

            var profileSelectWin = new MainView(catalog);
            var result = profileSelectWin.ShowDialog();
            if (result == true)
            {
                // The wait cursor stays on until RunWorkerCompleted calls cleanUpOperations.
                Mouse.OverrideCursor = Cursors.Wait;
                ventAviso = new VentAvisoImport("WinTitleProfileInstall") { Owner = System.Windows.Application.Current.MainWindow };

                Action cleanUpOperations = () =>
                {
                    busyIndicator.IsBusy = false;
                    Mouse.OverrideCursor = null;
                };

                // The status bar must be enabled on ventAviso before GetStatusBar can return its
                // indicator. Reassigning the field makes ProcessFile update the visible indicator.
                StatusBar.SetHasStatusBar(ventAviso, true);
                busyIndicator = StatusBar.GetStatusBar(ventAviso);

                var backgroundWorker = new BackgroundWorker();

                // UpdateProfiles runs on a thread-pool thread, while ventAviso.ShowDialog keeps
                // the UI thread in a modal message loop.
                backgroundWorker.DoWork += (o, ea) =>
                {
                    UpdateProfiles();
                };

                // RunWorkerCompleted is raised through the WPF synchronization context of the
                // starting UI thread, so resetting IsBusy and the cursor here happens on that
                // thread.
                backgroundWorker.RunWorkerCompleted += (o, ea) =>
                {
                    cleanUpOperations();
                };

                // Set before the worker starts so the indicator is already busy when the first
                // progress text arrives.
                busyIndicator.IsBusy = true;

                backgroundWorker.RunWorkerAsync();

                // Blocks until the window closes, which does not depend on the worker having
                // finished.
                ventAviso.ShowDialog();
            }
        }

        /// <summary>
        /// Gets the catalog file either downloading it from the Server or locally
        /// </summary>
        private bool GetCatalog()
        {
            // Returns true only when the catalog file exists and deserializes. Any exception is
            // shown to the user and turned into false.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Stays empty if neither case runs, so the File.Exists check below fails and the
                // not-found error is shown.
                var catalogFilePath = string.Empty;

                switch (MainViewModel.PathSelection)
                {

                    case MainViewModel.PathSelectionModeEnum.Online:
                        // Downloads the catalog.xml from server
                        DownloadFromServerDataBase(CatalogFileName);
                        // Wget drops the host name (-nH) but keeps the remote folders, so the root
                        // is found by searching for the corporate group folder. SingleOrDefault
                        // returns null for no match and throws for several; the catch below shows
                        // that exception.
                        dataBaseRootInTempFolder = Directory.GetDirectories(TempFolderPath, Constants.CorporateGroupName, SearchOption.AllDirectories).SingleOrDefault();
                        // Static so Group.Initialize can build extension catalog paths from it.
                        Catalog.SourceDataBasePath = dataBaseRootInTempFolder;
                        catalogFilePath = $"{Catalog.SourceDataBasePath}\\{CatalogFileName}";
                        GZip.Decompress(catalogFilePath); // The file is compressed on server and needs to be decompressed
                        break;

                    case MainViewModel.PathSelectionModeEnum.Custom:

                        var openFolderDialog = new System.Windows.Forms.FolderBrowserDialog
                        {
                            Description = Traduccion("SelectProfilesPath"),
                        };

                        if (openFolderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        {
                            return false;
                        }

                        // In custom mode the selected folder is itself the database root.
                        Catalog.SourceDataBasePath = openFolderDialog.SelectedPath;
                        catalogFilePath = $"{openFolderDialog.SelectedPath}\\{CatalogFileName}";

                        indexFilePath = $"{openFolderDialog.SelectedPath}\\{IndexFileName}";
                        // The index.html presence check is the only test that the chosen folder is
                        // a database root.
                        if (!File.Exists(indexFilePath))
                        {
                            ShowErrorWindow($"{Traduccion("ErrorMsgFileNotFound")} - {IndexFileName}");
                            return false;
                        }

                        break;
                }

                if (File.Exists(catalogFilePath))
                {
                    // Initialize walks the whole group tree. Online it may download extension
                    // catalogs, and it sets Installed and IsSelected from key files in
                    // TargetDataBasePath.
                    using (var reader = XmlReader.Create(catalogFilePath))
                    {
                        catalog = (Catalog)CatalogSerializer.Deserialize(reader);
                        catalog.Initialize();
                    }
                }

                else
                {
                    ShowErrorWindow($"{Traduccion("ErrorMsgFileNotFound")} - {CatalogFileName}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Failures from download, folder search, decompression or deserialization all end
                // here.
                ShowErrorWindow(ex.Message);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns in custom mode.
                Mouse.OverrideCursor = null;
            }
        }

        #region Authentication

        /// <summary>
        /// Downloads the content of a remote file as a string
        /// </summary>
        /// <param name="remotePath"></param>
        /// <returns></returns>
        private string DownloadFileToString(string remotePath)
        {
            // Sets the protocols on the process-wide ServicePointManager, affecting later
            // connections too, not only this client.
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls |
                SecurityProtocolType.Tls12 |
                SecurityProtocolType.Tls13;

            // Initializer order matters: Credentials is assigned after UseDefaultCredentials, so
            // httpCredentials is what the client sends.
            using (var c = new WebClient() { UseDefaultCredentials = true, Credentials = httpCredentials })
            {
                return c.DownloadString(remotePath);
            }
        }

        #endregion Authentication

        #region Compress/Check/Copy/Delete

        /// <summary>
        /// Parses the Index.html to get the list of files available in the server
        /// </summary>
        /// <param name="indexFile">File content as string</param>
        /// <param name="removeParents">Removes the root folders (".." and maybe "Common")</param>
        private static List<string> GetPathsFromIndex(string indexFile, bool removeParents = true)
        {
            // Treats an HTML directory listing as XML, so the part from the first "<html>" on must
            // be well formed. Links are read from body/ul/li/a href. With removeParents, hrefs
            // starting with "/" are dropped: "Common/" is kept and "/DataBase/" removed.
            IEnumerable<string> pathList = null;
            // Drops anything before the first "<html>", such as a doctype. If "<html>" is absent,
            // IndexOf returns -1 and Substring throws.
            indexFile = indexFile.Substring(indexFile.IndexOf("<html>", StringComparison.Ordinal));

            var xmlSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreComments = true };
            using (var reader = XmlReader.Create(new StringReader(indexFile), xmlSettings))
            {
                var doc = XDocument.Load(reader);
                if (doc.Root != null)
                {
                    // Every li must hold an a element with an href, otherwise a
                    // NullReferenceException follows.
                    pathList = doc.Root.Element("body").Element("ul").Descendants("li").Select(li => li.Element("a").Attribute("href").Value);
                    if (removeParents)
                    {
                        pathList = pathList.Where(p => !p.StartsWith("/"));
                    }
                }
            }

            return pathList.ToList();
        }

        /// <summary>
        /// Check that all files in target path are accesible (not in use by other process, etc)
        /// </summary>
        /// <param name="targetPath">The path to the data base</param>
        private static void CheckDataBaseAccess(string targetPath)
        {
            // Opens each writable file for exclusive read/write and closes it at once. An
            // IOException means another handle is open, and it becomes a fatal error naming the
            // file. Read-only files are not tested.
            foreach (var filePath in Directory.GetFiles(targetPath, "*", SearchOption.AllDirectories))
            {
                var file = new FileInfo(filePath);

                if (!file.IsReadOnly)
                {
                    FileStream stream = null;
                    try
                    {
                        stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    }

                    catch (IOException)
                    {
                        throw new Exception($"FATAL ERROR: File {filePath} is in use. Please close it");
                    }

                    finally
                    {
                        if (stream != null)
                        {
                            stream.Close();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Check if a file is updated and download it if so
        /// </summary>
        private void ProcessFile(string relativePath)
        {
            // Only online mode does anything here, because in custom mode the files are already on
            // disk. The status text is the translated word joined directly to the path.
            switch (MainViewModel.PathSelection)
            {
                case MainViewModel.PathSelectionModeEnum.Online:

                    StatusBar.SetBusyContent(busyIndicator, Traduccion("Downloading") + relativePath);
                    DownloadFromServerDataBase(relativePath);
                    break;
            }
        }

        /// <summary>
        /// <para><b>Copy user selected data from Temp path into the final target path.</b></para>
        /// </summary>
        private void CopyFiles(string sourceDirectory, string targetDirectory)
        {
            // Walks every file under sourceDirectory and maps it to the same relative path under
            // targetDirectory. Any exception is rethrown as a plain Exception carrying only its
            // message.
            try
            {
                foreach (var file in Directory.GetFiles(sourceDirectory, "*.*", SearchOption.AllDirectories))
                {

                    var doCopy = true;
                    var fileExists = false;
                    // Example: sourceDirectory "C:\T\DB" and file "C:\T\DB\A\b.idf" give
                    // "A\b.idf".
                    var curFilePath = file.Replace(sourceDirectory, string.Empty).TrimStart('\\');
                    var newFilePath = Path.Combine(targetDirectory, curFilePath);

                    // Set read/write restriction on new file (if exists)
                    if (File.Exists(newFilePath))
                    {
                        fileExists = true;
                        // Clears read-only and other attributes so the later Delete or overwriting
                        // Copy can proceed.
                        File.SetAttributes(newFilePath, FileAttributes.Normal);

                        // do not write our language files if newer than remote files
                        if (file.Contains("LanguageData") && file.Contains("Resources"))
                        {
                            // Language resource files already in the target and newer than the
                            // source are kept as they are.
                            if (File.GetLastWriteTimeUtc(newFilePath) > File.GetLastWriteTimeUtc(file))
                            {
                                doCopy = false;
                            }
                        }
                    }

                    // Create new folder (if doesn't exists)
                    var targetFilePath = Path.GetDirectoryName(newFilePath);
                    if (!Directory.Exists(targetFilePath))
                    {
                        Directory.CreateDirectory(targetFilePath);
                    }

                    var fileExt = Path.GetExtension(file);
                    // The extension comparison ignores case. IDF and ICD files are written
                    // compressed unless GZip.IsCompress reports the source as already compressed.
                    if ((string.Equals(fileExt, Constants.IDFFileDotExtension, StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(fileExt, Constants.ICDFileDotExtension, StringComparison.OrdinalIgnoreCase)) &&
                        !GZip.IsCompress(file))
                    {
                        // Copy and compress IDF and ICD files
                        if (fileExists)
                        {
                            // Any existing target is removed before Compress writes to
                            // newFilePath.
                            File.Delete(newFilePath);
                        }

                        GZip.Compress(file, newFilePath);
                        // Gives the compressed copy the source's timestamp, not the time of
                        // compression.
                        File.SetLastWriteTimeUtc(newFilePath, File.GetLastWriteTimeUtc(file));
                    }

                    // Copy user organization files into defined directory
                    else if (!fileExists || (doCopy && md5.CalculateHash(newFilePath) != md5.CalculateHash(file)))
                    {
                        File.Copy(file, newFilePath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// <para><b>Copy user selected data from Temp path into the final target path.</b></para>
        /// Can't be used for copying root folder because it uses characters not allowed in folder name and produce an error.
        /// This is another way to copy in case of IResourceMngr fails 
        /// </summary>
        private static bool DirectoryCopy(string sourceDirName, string destDirName)
        {
            // Switches: /s /e include subfolders, even empty ones; /y suppresses prompts; /r
            // overwrites read-only files; /d copies only newer files; /i treats the destination as
            // a folder; /k keeps attributes.
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                UseShellExecute = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                FileName = "xcopy",
                Arguments = "\"" + sourceDirName + "\" \"" + destDirName + "\" /s /e /y /r /d /i /k"
            };

            int exitCode;
            using (var exeProcess = System.Diagnostics.Process.Start(startInfo))
            {
                exeProcess.WaitForExit();
                exitCode = exeProcess.ExitCode;
            }

            // Returns true or throws, never false. A non-zero exit code indexes XcopyErrorCodes,
            // and the message includes the full command line.
            if (exitCode != 0)
            {
                throw new Exception($"{XcopyErrorCodes[exitCode]}\r\n\t{startInfo.FileName} {startInfo.Arguments}");
            }

            return true;
        }

        /// <summary>
        /// Check if an element (file or folder) exists and delete it
        /// </summary>
        /// <param name="path"></param>
        private void DeleteFiles(string path)
        {
            // A path naming an existing folder is deleted recursively and recorded. Any other path
            // is read as folder plus a trailing file mask.
            if (Directory.Exists(path))
            {
                // Remove read-only from the folder and its subfolders
                path.ChangeReadOnlyState(false);
                Directory.Delete(path, true);
                deletedFolders.Add(path.TrimEnd('\\'));
            }
            else
            {
                // The mask is the last backslash segment, and path is reduced to what LeftOf
                // returns. Files below a folder already deleted in this run are skipped, since
                // that folder no longer exists.
                var fileMask = path.Split('\\').Last();
                path = path.LeftOf('\\');
                if (deletedFolders.Any(delPath => path.StartsWith(delPath)))
                {
                    return;
                }

                var pathInfo = new DirectoryInfo(path);
                foreach (var f in pathInfo.EnumerateFiles(fileMask))
                {
                    // Read-only must be cleared first, or Delete throws
                    // UnauthorizedAccessException.
                    f.IsReadOnly = false;
                    f.Delete();
                }
            }

        }

        #endregion Compress/Check/Copy/Delete

        #region Allow remote call

        /// <summary>
        /// Public static so Group.Initialize can fetch extension catalogs. Both the wget check and
        /// the start resolve against the current working directory. The process runs once plus up
        /// to numberOfRetries more times: with 3 that makes at most 4 runs, stopping at the first
        /// exit code 0.
        /// </summary>
        public static void DownloadFromServerDataBase(string sourcePath, int numberOfRetries = 3)
        {
            var retry = numberOfRetries;

            if (!File.Exists(Directory.GetCurrentDirectory() + "\\Modules\\Wget\\wget.exe"))
            {
                throw new Exception("Wget not found");
            }

            // Backslashes become URL slashes, and quotes become %22 so they cannot end the quoted
            // URL argument.
            sourcePath = sourcePath.Replace('\\', '/').Replace("\"", "%22");

            var optionalArg = string.Empty;
            var relativeFolder = sourcePath.Split('/').Last();
            if (relativeFolder.Contains("*") || relativeFolder.Contains("#"))
            {
                sourcePath = sourcePath.Replace(relativeFolder, "");
                optionalArg = $" -A \"{relativeFolder}\"";
            }

            // A last segment with a dot gets recursion one level deep, otherwise mirroring.
            // Example: "Catalog.xml" or "*.idf" gives -r -l 1, while "Profiles/A" gives -m.
            var depthArg = relativeFolder.Contains(".") ? " -r -l 1" : " -m";

            // -nH drops the host folder, -np never ascends to parent folders, -p fetches page
            // requisites, -P puts everything under TempFolderPath, and -o sends wget's log to a
            // file.
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                UseShellExecute = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                FileName = $"Modules\\Wget\\wget.exe",
                Arguments = $"--http-user={HttpUser} --http-password={HttpPass} --header=\"Accept-Encoding: gzip, deflate\" --reject \"index.html*\" -o Modules\\Wget\\wgetlog.txt -nH -p -np -P \"{TempFolderPath}\" \"{CYMEMEXServerURI}{sourcePath}\"{optionalArg}{depthArg}"
            };

            int exitCode;
            do
            {
                using (var exeProcess = System.Diagnostics.Process.Start(startInfo))
                {
                    exeProcess.WaitForExit();
                    exitCode = exeProcess.ExitCode;
                }
            } while (retry-- > 0 && exitCode != 0);

            if (exitCode != 0)
            {
                // The exit code indexes WgetErrorCodes; the message also names the requested path.
                throw new Exception($"{WgetErrorCodes[exitCode]} - {sourcePath}");
            }
        }

        #endregion Allow remote call

        /// <summary>
        /// Show an <see cref="Xceed.Wpf.Toolkit.MessageBox"/> window with error message
        /// </summary>
        /// <param name="message"></param>
        private static void ShowErrorWindow(string message)
        {
            // The cursor is reset first so the message box is not shown under a wait cursor. The
            // box is owned by the application main window.
            Mouse.OverrideCursor = null;
            Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, message, Traduccion("OperationError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        #endregion Methods
    }
}
