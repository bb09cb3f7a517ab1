/*
 * Data model for the profile catalog read by XmlSerializer, plus the static source mode. Catalog
 * is the root Group, and groups nest through their Groups lists. Initialize gives each group its
 * Parent, splices in extension catalogs, and derives Installed and IsSelected from key files in
 * the target database. GetModifiedGroups and GetSelectedGroups walk the tree after the user's
 * choices. PathSelection and SourceDataBasePath are process-wide state that must be set before
 * Initialize runs.
 */
using System;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using ProfileInstaller.Views;

namespace ProfileInstaller.ViewModels
{
    public class MainViewModel
    {
        #region Properties

        public enum PathSelectionModeEnum
        {
            Online,
            Custom
        }

        /// <summary>
        /// Set by SourceSelection before GetCatalog reads it; until then it holds Online, the first
        /// enum value.
        /// </summary>
        public static PathSelectionModeEnum PathSelection { get; set; }

        #endregion Properties
    }

    [Serializable]
    public class Catalog : Group
    {
        [System.Xml.Serialization.XmlIgnore]
        public static string SourceDataBasePath;

        [System.Xml.Serialization.XmlElement("Revision")]
        public Revision VersionNode { get; set; }

        public class Revision
        {
            [System.Xml.Serialization.XmlAttribute("Rev")]
            public string Rev { get; set; }
        }
    }

    [Serializable]
    public class Group : CustomViewModelBase
    {
        #region Properties

        [System.Xml.Serialization.XmlAttribute("desc")]
        public string desc;

        [System.Xml.Serialization.XmlIgnore]
        public string Desc
        {
            get { return UITextLookupConverter.Traduccion(desc); }
        }

        [System.Xml.Serialization.XmlAttribute("path")]
        public string path;

        [System.Xml.Serialization.XmlIgnore]
        public string Path
        {
            // Joins ancestor paths with no separator, so each path attribute must carry its own.
            // Example: "" + "Profiles\" + "A\" gives "Profiles\A\".
            get
            {
                if (Parent != null)
                {
                    return ((Group)Parent).Path + path;
                }

                return path;
            }
        }

        [System.Xml.Serialization.XmlAttribute("neverDelete")]
        public bool NeverDelete;

        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabled
        {
            get
            {
                // A neverDelete group is enabled only while IsSelected is false or null, so once
                // fully selected it can no longer be unchecked.
                if (NeverDelete)
                {
                    return IsSelected != true;
                }

                return true;
            }
        }

        [System.Xml.Serialization.XmlAttribute("tooltip")]
        public string tooltip;

        [System.Xml.Serialization.XmlIgnore]
        public string Tooltip
        {
            // An empty or missing attribute gives null, so no tooltip shows.
            get { return string.IsNullOrEmpty(tooltip) ? null : UITextLookupConverter.Traduccion(tooltip); }
        }

        /// <summary>
        /// When present, Initialize replaces this group's Groups and CommonFileList with those of
        /// the catalog it points to.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Extension")]
        public Extension ExtensionCatalog;


        public class Extension
        {
            [System.Xml.Serialization.XmlAttribute("path")]
            public string Path;
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool? Installed { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool Modified
        {
            // True when the current selection differs from the installed state; null versus false
            // also counts as a change.
            get { return IsSelected != Installed; }
        }

        [System.Xml.Serialization.XmlElement("CommonFiles")]
        public CommonFiles CommonFileList { get; set; }

        public class CommonFiles
        {
            [System.Xml.Serialization.XmlElement("File")]
            public System.Collections.Generic.List<FilePath> Files { get; set; }
        }

        [System.Xml.Serialization.XmlElement("File")]
        public System.Collections.Generic.List<FilePath> Files { get; set; }

        [System.Xml.Serialization.XmlElement("Group")]
        public System.Collections.Generic.List<Group> Groups { get; set; }

        #endregion Properties

        #region Methods


        /// <summary>
        /// Recursive. It splices in any extension, links the children, reads key files, initializes
        /// the children, then records Installed. Children are initialized after their Parent is
        /// set, so their Path includes this group's path.
        /// </summary>
        public void Initialize()
        {
            if (ExtensionCatalog != null)
            {
                // Source root + this group's path + the extension's relative path.
                var extCatalogPath = Catalog.SourceDataBasePath + Path + ExtensionCatalog.Path;

                if (MainViewModel.PathSelection == MainViewModel.PathSelectionModeEnum.Online)
                {
                    // Downloads the Extension catalog.xml from server
                    ProfileInstaller.DownloadFromServerDataBase(this.Path + ExtensionCatalog.Path);
                    Cymemex.Common.Infrastructure.Services.Compression.GZip.Decompress(extCatalogPath); // The file is compressed on server and needs to be decompressed
                }

                using (var reader = System.Xml.XmlReader.Create(extCatalogPath))
                {
                    var extCatalog = (Catalog)ProfileInstaller.CatalogSerializer.Deserialize(reader);
                    Groups = extCatalog.Groups;
                    CommonFileList = extCatalog.CommonFileList;
                }

                var extCatalogRelativeFolderPath = ExtensionCatalog.Path.LeftOf('\\');
                // Prefixes each extension group's path, and each common file's path, with the
                // extension's folder, so Path resolves below this group.
                Groups.ForEach(gr => gr.path = extCatalogRelativeFolderPath + gr.path);
                if (CommonFileList != null)
                {
                    CommonFileList.Files.ForEach(f => f.Path = extCatalogRelativeFolderPath + f.Path);
                }
            }

            // Groups must not be null here, or Cast throws.
            Children = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<ISelectable>(Groups));

            Children.ForEach(gr => gr.Parent = this);

            // IsSelected depends on node and all nodes have the same value
            var keyFiles = System.Linq.Enumerable.Where(Files, f => f.KeyFile);
            // Each key file overwrites Installed and IsSelected, so with several key files the
            // last one decides.
            foreach (var keyfile in keyFiles)
            {
                // Example: target "D:\DB\", Path "Profiles\A\" and key file "x.idf" check
                // "D:\DB\Profiles\A\x.idf".
                Installed = System.IO.File.Exists(ProfileInstaller.TargetDataBasePath + Path + keyfile.Path);
                IsSelected = Installed;
            }

            Groups.ForEach(gr => gr.Initialize());

            // Now we know the original IsSelected value but we may override based on key files if exists
            Installed = IsSelected;
        }

        /// <summary>
        /// Lazy pre-order walk: this group if Modified, then each child subtree in order.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Group> GetModifiedGroups()
        {
            if (Modified)
            {
                yield return this;
            }

            foreach (var group in Groups)
            {
                foreach (var modifiedGroup in group.GetModifiedGroups())
                {
                    yield return modifiedGroup;
                }
            }
        }

        /// <summary>
        /// Yields fully selected child groups and descends into them. Groups with IsSelected null
        /// are searched but not yielded, and false ones are pruned. The group it is called on is
        /// never yielded.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Group> GetSelectedGroups()
        {
            foreach (var group in Groups)
            {
                if (group.IsSelected == true)
                {
                    yield return group;
                }

                if (group.IsSelected != false)
                {
                    foreach (var selectedGroup in group.GetSelectedGroups())
                    {
                        yield return selectedGroup;
                    }
                }
            }
        }

        /// <summary>
        /// Nearest parent first, up to the root; a root returns nothing.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Group> GetAllAncestors()
        {
            if (Parent is Group parent)
            {
                yield return parent;

                foreach (var g in parent.GetAllAncestors())
                    yield return g;
            }
        }

        #endregion Methods
    }

    public class FilePath
    {
        #region Properties

        [System.Xml.Serialization.XmlAttribute("path")]
        public string Path;

        [System.Xml.Serialization.XmlAttribute("keyFile")]
        public bool KeyFile;

        [System.Xml.Serialization.XmlAttribute("neverDelete")]
        public bool NeverDelete;

        #endregion Properties
    }
}
