using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using ProfileInstaller.ViewModels;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;

namespace ProfileInstaller
{
    internal partial class ProfileInstaller
    {
        #region Update

        /// <summary>
        /// Brings the data base in line with the groups chosen in MainView. The files of the groups ticked are first
        /// gathered in the temp folder (downloaded from the server, or taken from the local folder); then the files of
        /// the groups unticked are deleted, and the folders that the source's index lists are copied from the temp
        /// folder into the data base. Runs on the worker that Launch starts: each group done, or the error that stopped
        /// the update, is listed in the notice window.
        /// </summary>
        private void UpdateProfiles()
        {
            deletedFolders = new List<string>();
            var online = MainViewModel.PathSelection == MainViewModel.PathSelectionModeEnum.Online;
            try
            {
                // Nothing is replaced or deleted while another program holds a file of the data base.
                if (Directory.Exists(TargetDataBasePath))
                {
                    CheckDataBaseAccess(TargetDataBasePath);
                }

                // The index of the source lists the folders that make up the data base.
                var indexFile = online ? DownloadFileToString(CYMEMEXServerURI + IndexFileName) : File.ReadAllText(indexFilePath);
                var dataBaseFolders = GetPathsFromIndex(indexFile).Select(p => Uri.UnescapeDataString(p).Trim('/').Replace('/', '\\')).ToList();

                // Parents come before their children, so the files of a folder deleted with a group are skipped later.
                var modifiedGroups = catalog.GetModifiedGroups().ToList();
                var addedGroups = modifiedGroups.Where(g => g.IsSelected != false).ToList();
                var removedGroups = modifiedGroups.Where(g => g.IsSelected == false && !g.NeverDelete).ToList();

                if (!online)
                {
                    // The local files of the groups ticked are gathered as the download gathers those of the server.
                    dataBaseRootInTempFolder = TempFolderPath;
                }

                foreach (var group in addedGroups)
                {
                    foreach (var file in GetGroupFiles(group))
                    {
                        if (online)
                        {
                            ProcessFile(group.Path + file.Path);
                        }
                        else
                        {
                            CopyToTempFolder(group.Path + file.Path);
                        }
                    }
                }

                foreach (var group in removedGroups)
                {
                    foreach (var file in GetGroupFiles(group).Where(f => !f.NeverDelete))
                    {
                        DeleteFiles(TargetDataBasePath + group.Path + file.Path);
                    }
                }

                foreach (var folder in dataBaseFolders)
                {
                    var sourceFolder = Path.Combine(dataBaseRootInTempFolder, folder);
                    if (!Directory.Exists(sourceFolder))
                    {
                        continue;
                    }

                    var targetFolder = Path.Combine(TargetDataBasePath, folder);
                    try
                    {
                        CopyFiles(sourceFolder, targetFolder);
                    }
                    catch (Exception)
                    {
                        DirectoryCopy(sourceFolder, targetFolder);
                    }
                }

                foreach (var group in addedGroups.Concat(removedGroups))
                {
                    AddNotice(group.Desc + processed);
                }

                // The shell reloads its profile paths and languages from the data base just changed, on the UI thread.
                if (addedGroups.Concat(removedGroups).Any())
                {
                    ventAviso?.Dispatcher.Invoke(new Action(() => UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<DDBBChanged>().Publish(null)));
                }
            }
            catch (Exception ex)
            {
                AddNotice(ex.Message);
            }
        }

        /// <summary>
        /// The entries (files, file masks or folders) that belong to a group: its own files when it is ticked whole or
        /// unticked, and the common files of its subgroups whenever it changed.
        /// </summary>
        private static IEnumerable<FilePath> GetGroupFiles(Group group)
        {
            var files = group.IsSelected == null || group.Files == null ? Enumerable.Empty<FilePath>() : group.Files;
            if (group.CommonFileList?.Files != null)
            {
                files = files.Concat(group.CommonFileList.Files);
            }

            return files;
        }

        /// <summary>
        /// Copies an entry of the local folder (a folder with all it holds, a file or a file mask, relative to the data
        /// base root) into the temp folder, keeping its place in the tree.
        /// </summary>
        private void CopyToTempFolder(string relativePath)
        {
            var sourcePath = Catalog.SourceDataBasePath + relativePath;
            var targetPath = dataBaseRootInTempFolder + relativePath;
            string sourceFolder = sourcePath, targetFolder = targetPath, fileMask = "*";
            var searchOption = SearchOption.AllDirectories;
            // A file or a mask takes the matching files of its folder alone, as the download does.
            if (!Directory.Exists(sourcePath))
            {
                sourceFolder = Path.GetDirectoryName(sourcePath);
                targetFolder = Path.GetDirectoryName(targetPath);
                fileMask = Path.GetFileName(sourcePath);
                searchOption = SearchOption.TopDirectoryOnly;
            }

            foreach (var file in Directory.GetFiles(sourceFolder, fileMask, searchOption))
            {
                var newFilePath = targetFolder + file.Substring(sourceFolder.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));
                File.Copy(file, newFilePath, true);
            }
        }

        private void AddNotice(string message)
        {
            ventAviso?.Dispatcher.Invoke(new Action(() => ventAviso.AddMessage(message)));
        }

        #endregion Update
    }
}
