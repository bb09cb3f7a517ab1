/*
 * Builds a folder tree from a list of IEDs, using one naming delegate per level and grouping IEDs
 * that get the same name into one subfolder. Each node loads a LiteratureLibrary.ihf from its
 * install folder and its user folder. If a file is missing it uses the path chosen by its parent,
 * and it merges the two results. A node's folder paths come from its parent's paths plus its Name,
 * so parents must load before their children. Selection state comes from the base class through
 * Children. Each node can find the data of the nearest ancestor with a visible tab, or save its
 * data to its own user folder.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ICFDataManager.Models;
using System.Windows.Input;

using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.ResourceLibrary;
using System.IO;
using System.Windows;

namespace EldeRo.ViewModels
{
    public class FolderViewModelBase : CustomViewModelBase
    {
        private static readonly XmlSerializer IHFDataserializer =
            new XmlSerializer(typeof(IHFData));

        private DelegateCommand _folderSelectedCommand;
        private bool _tabVisible = false;

        // For subfolders and for IHFData
        private string _installFolderPath = null;
        private string _userFolderPath = null;

        private string _installIHFFilePath;
        private string _userIHFFilePath;

        #region Constructor
        /// <summary>
        /// Both lists must be non-empty, because First throws otherwise. A root needs both paths,
        /// because a node with null paths derives them from its parent.
        /// </summary>
        public FolderViewModelBase(IList<FolderNameDelegate> folderNameDelegates, IEnumerable<IED> ieds, string installFolderPath = null, string userFolderPath = null, FolderViewModelBase parent = null)
        {
            IEDs = new List<IED>(ieds);
            Parent = parent;
            
            _installFolderPath = installFolderPath;
            _userFolderPath = userFolderPath;

            // The first delegate names this folder from its first IED. The grouping done by the
            // parent gives every IED here that same name.
            var nd = folderNameDelegates.First();
            Name = nd(IEDs.First());

            // Runs before the subfolders are built, so this node's resolved .ihf paths are already
            // set when a child falls back to them.
            LoadIHFData();

            // Creamos subcarpetas
            var subfoldersNameDelegates = folderNameDelegates.Except(nd.AsEnumerable()).ToList();
            if (subfoldersNameDelegates.Any())
            {
                Subfolders = new List<FolderViewModelBase>();
                // Groups the IEDs by the next level's name. For example, IEDs that name to A, A
                // and B give subfolder A with two IEDs and subfolder B with one, each given null
                // paths so it derives them from this node.
                foreach (var ieds_sameName in IEDs.GroupBy(ied => subfoldersNameDelegates.First()(ied)))
                {
                    var subFolder = new FolderViewModelBase(subfoldersNameDelegates, ieds_sameName, null, null, this);
                    Subfolders.AddUnique(subFolder);
                }
                // Only nodes with subfolders get Children; on leaves it stays null, so
                // VerifyCheckState returns at once for them.
                Children = Subfolders.Cast<ISelectable>().ToList();
            }
        }
        #endregion

        #region Properties
        public string Name { get; private set; }

        public List<IED> IEDs { get; private set; }

        public IList<FolderViewModelBase> Subfolders { get; private set; }

        /// <summary>
        /// Derived once and cached. For example, a parent install path "C:\Lib\" and Name "X" give
        /// "C:\Lib\X\". Every path ends in a backslash so file names can be appended directly.
        /// </summary>
        private string InstallFolderPath => _installFolderPath ?? (_installFolderPath = ((FolderViewModelBase)Parent).InstallFolderPath + Name + @"\");
        private string UserFolderPath => _userFolderPath ?? (_userFolderPath = ((FolderViewModelBase)Parent).UserFolderPath + Name + @"\");

        public IHFData IHFData { get; private set; }

        public bool TabVisible
        {
            get => _tabVisible;
            set { _tabVisible = value; OnPropertyChanged("TabVisible"); }
        }
        #endregion
        
        #region Commands
        public ICommand FolderSelectedCommand => _folderSelectedCommand ?? (_folderSelectedCommand = new DelegateCommand(FolderSelected));
        /// <summary>
        /// Shows the tab only when the folder is fully checked (true, not the mixed null state) and
        /// has data; it never hides it again.
        /// </summary>
        private void FolderSelected()
        {
            //Visibilidad
            if (IsSelected == true && IHFData != null)
            {
                TabVisible = true;
            }
        }
        #endregion

        #region Methods
        public void LoadIHFData()
        {
            IHFData installIHFData = null;
            IHFData userIHFData = null;

            // CARGA ARCHIVO DE InstallIHF
            _installIHFFilePath = InstallFolderPath;
            // The parent's path is already its own folder or its own fallback, so the file is
            // taken from the nearest ancestor that has one, or else this root's folder is kept.
            if (!File.Exists(_installIHFFilePath + "LiteratureLibrary.ihf") && Parent != null)
                _installIHFFilePath = ((FolderViewModelBase)Parent)._installIHFFilePath;

            if (File.Exists(_installIHFFilePath + "LiteratureLibrary.ihf"))
            {
                using (var reader = XmlReader.Create(_installIHFFilePath + "LiteratureLibrary.ihf"))
                {
                    installIHFData = (IHFData)IHFDataserializer.Deserialize(reader);
                }
            }

            // CARGA ARCHIVO DE UserIHF
            _userIHFFilePath = UserFolderPath;
            if (!File.Exists(_userIHFFilePath + "LiteratureLibrary.ihf") && Parent != null)
                _userIHFFilePath = ((FolderViewModelBase)Parent)._userIHFFilePath;

            if (File.Exists(_userIHFFilePath + "LiteratureLibrary.ihf"))
            {
                using (var reader = XmlReader.Create(_userIHFFilePath + "LiteratureLibrary.ihf"))
                {
                    userIHFData = (IHFData)IHFDataserializer.Deserialize(reader);
                }
            }

            // With only one file loaded, that one is used. With both loaded and equal versions,
            // the user data wins. With different versions, the user items are copied into the
            // install data, which is then used. With neither, IHFData stays null and Initialize is
            // skipped.
            if (userIHFData == null)
            {
                if (installIHFData == null)
                    return;

                IHFData = installIHFData;
            }
            else
            {
                if (installIHFData == null)
                    IHFData = userIHFData;
                else
                {
                    if (userIHFData.Version != installIHFData.Version)
                    {
                        userIHFData.CopyItemsTo(installIHFData);
                        IHFData = installIHFData;
                    }
                    else
                        IHFData = userIHFData;
                }
            }

            // Always receives the install path, even when the user data was chosen, with the
            // trailing backslash removed.
            IHFData.Initialize(_installIHFFilePath.TrimEnd('\\'));
        }

        /// <summary>
        /// Climbs the parents until it finds one whose tab is visible. It returns that node's data,
        /// which may itself be null, or null after passing the root.
        /// </summary>
        public IHFData GetUsedIHFData()
        {
            if (!TabVisible)
                return Parent == null ? null : ((FolderViewModelBase)Parent).GetUsedIHFData();
            else
            {
                return IHFData;
            }    
        }

        /// <summary>
        /// Yields leaf folders depth-first, in Subfolders order.
        /// </summary>
        public IEnumerable<FolderViewModelBase> GetLastLevelFolders()
        {
            foreach (var subfolder in Subfolders)
            {
                if (subfolder.Subfolders == null)
                    yield return subfolder;
                else
                {
                    foreach (var folder in subfolder.GetLastLevelFolders())
                        yield return folder;
                }
            }
        }

        /// <summary>
        /// Writes to this node's own user folder rather than to any ancestor's fallback path, so
        /// later loads of this node find the file here first.
        /// </summary>
        public void SaveIHFData()
        {
            if (!Directory.Exists(UserFolderPath))
                Directory.CreateDirectory(UserFolderPath);
            // Entitize writes newlines as character references, so line breaks in attribute values
            // survive a reload.
            XmlWriterSettings settings = new XmlWriterSettings() { NewLineHandling = NewLineHandling.Entitize };
            using (var reader = XmlWriter.Create(UserFolderPath + "LiteratureLibrary.ihf", settings))
            {
                IHFDataserializer.Serialize(reader, IHFData);
            }
        }

        #endregion


    }
}
