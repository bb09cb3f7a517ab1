/*
 * Send-side tree of configuration files. Each node reads its build and transfer settings from its
 * attributes and inherits the parent's attributes and build format when it has none. The
 * constructor decides whether the user must pick a file by hand or the file must be built, and for
 * CID builds it fills CIDName from the enclosing IED. Changing SaveConfigPath or CIDName resets
 * IsCompiled. Selecting a node disables the files listed in disableFile and all of its
 * descendants, using the shared ProtocolHandler.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using System.Windows.Input;
using Cymemex.Common.ResourceLibrary;

namespace CommsManager.ViewModels
{
    internal class TXFileVM : FileVM
    {
        const string MustBuildName = "mustBuild";
        const string ParamsBuildName = "paramsBuild";
        const string CleanFoldersdName = "cleanFolders";
        const string SourcePathName = "sourcePath";
        const string MustSelectFileName = "mustSelectFile";
        const string disableFile = "disableFile";

        const string MaxTimeVersFWName = "maxTimeVersFW";
        const string MaxTimeIEDReadyName = "maxTimeIEDReady";
        const string MustGetStatusIEDName = "mustGetStatusIED";

        ProtocolHandler protocolhandler;               
        string _saveConfigPath = Constants.RutaConfigFiles;
        public string BuildFormat;
        bool _saveConfig;
        public bool CleanFolders;
        private string _cidName;

        public TXFileVM(DataUnit file, ProtocolHandler protocolHandler, FileVM parent = null) : base(file, parent)
        {
            // Kept for AfterSelection, which looks up other files by Id in the handler's
            // CompleteFileListTX.
            this.protocolhandler = protocolHandler;

            var sourcePath = Attribs.SingleOrDefault(at => at.Name == SourcePathName);
            this.SourcePath = sourcePath == null ? new string[] { } : sourcePath._value.Split(',');

            // Read from OriginalAttribs, so paramsBuild is never inherited from the parent;
            // without it, the node's own Id is used.
            var paramsBuild = OriginalAttribs.SingleOrDefault(at => at.Name == ParamsBuildName);
            this.ParamsBuild = paramsBuild == null ? this.Id : paramsBuild.Value.ToString();

            var cleanFolders = Attribs.SingleOrDefault(at => at.Name == CleanFoldersdName);
            // TryParse accepts "true" in any letter case; a missing or unparsable value leaves
            // CleanFolders false.
            if(cleanFolders != null)
                Boolean.TryParse(cleanFolders._value, out this.CleanFolders);

            // Manual mode forces MustSelectFile on every node, which also skips the build settings
            // below.
            if(MainViewModel.MainVM.IsManualModelEnabled)
            {
                MustSelectFile = true;
            }
            else
            {
                var mustSelectFile = Attribs.SingleOrDefault(at => at.Name == MustSelectFileName);
                // Only the exact text "true" turns it on.
                MustSelectFile = mustSelectFile == null ? false : mustSelectFile.Value.ToString() == "true" ? true : false; 
            }
           
            // When the file is picked by hand, BuildFormat stays null and MustBuild false.
            if(MustSelectFile == false)
            {
                var mustBuild = Attribs.SingleOrDefault(at => at.Name == MustBuildName);
                this.BuildFormat = mustBuild == null ? null : mustBuild.Value.ToString();
                // The parent's BuildFormat is already set here because the parent builds its
                // children at the end of its constructor. A child with its own attributes but no
                // mustBuild therefore takes, for example, "CID" from its parent.
                if (String.IsNullOrEmpty(this.BuildFormat) && this.Parent != null)
                {
                    BuildFormat = ((TXFileVM)this.Parent).BuildFormat;
                }
                // An empty value or "false" means no build; any other format text, such as "CID",
                // turns MustBuild on.
                MustBuild = !String.IsNullOrEmpty(this.BuildFormat) && this.BuildFormat != "false";
            }
           
            var noAttFile = Attribs.SingleOrDefault(at => at.Name == disableFile);
            this.DisableFile = noAttFile == null ? new string[] { } : noAttFile._value.Split(';');

            var maxTimeVersFW = Attribs.SingleOrDefault(at => at.Name == MaxTimeVersFWName);
            MaxTimeVersFW = maxTimeVersFW == null ? null : maxTimeVersFW.Value.ToString();
            var maxTimeIEDReady = Attribs.SingleOrDefault(at => at.Name == MaxTimeIEDReadyName);
            MaxTimeIEDReady = maxTimeIEDReady == null ? null : maxTimeIEDReady.Value.ToString();
            var getStatusIED = Attribs.SingleOrDefault(at => at.Name == MustGetStatusIEDName);
            this.GetStatusIED = getStatusIED == null ? null : getStatusIED.Value.ToString();
            // Same rule as MustGetParameter: set unless the value is missing, empty or exactly
            // "false".
            this.MustGetStatusIED = !String.IsNullOrEmpty(this.GetStatusIED) && this.GetStatusIED != "false";

            // Depends on BuildFormat and MustSelectFile, so it must run after both are read.
            if (IsCID)
            {
                this.CIDName = DataOperators.GetIEDName_FromIED(DataOperators.GetParent(file, typeof(IED)) as IED);
            }

            // Built last so each child can read this node's finished BuildFormat through Parent.
            Children = new List<TXFileVM>(file.getAllChildren.Where(ch => ch is Item || ch is Group).Select(f => new TXFileVM(f, protocolHandler, this)));

        }

        public string[] SourcePath { get; private set; }
        public bool MustBuild { get; private set; }
        public bool SaveConfig
        {
            get
            {
                return _saveConfig;
            }
            set
            {
                _saveConfig = value;
                OnPropertyChanged("SaveConfig");
            }
        }
        public string SaveConfigPath
        {
            get
            {
                return _saveConfigPath;
            }
            set
            {
                // Assigning the same path does nothing; a new path sets IsCompiled back to null
                // (unknown).
                if (value == _saveConfigPath)
                    return;
                _saveConfigPath = value;
                IsCompiled = null;
                OnPropertyChanged("SaveConfigPath");
            }
        }

        public string CIDName
        {
            get { return _cidName; }
            set
            {
                // Same rule as SaveConfigPath: the same name is ignored, and a new one sets
                // IsCompiled back to null.
                if (value == _cidName)
                    return;

                _cidName = value;
                IsCompiled = null;
                OnPropertyChanged("CIDName");
            }
        }


        /// <summary>
        /// Null means not yet known; it returns to null whenever SaveConfigPath or CIDName changes.
        /// </summary>
        public bool? IsCompiled { get; set; }
        public bool IsCID
        {
            get { return this.BuildFormat == "CID" && this.MustSelectFile == false; }
        }
        public bool IsSaveCompiledConfig
        {
            get { return this.IsCID && MustBuild; }
        }
        public string ParamsBuild { get; private set; }

        #region file select

        protected override void FileSelect()
        {
            var f = new FolderBrowserDialog();
            f.Description = "Seleccion de ruta para guardar " + this.Desc;
            f.RootFolder = Environment.SpecialFolder.Desktop;
            // Unlike the receive entries, the chosen folder goes to SaveConfigPath, which also
            // resets IsCompiled.
            f.SelectedPath = this.SaveConfigPath;
            if (f.ShowDialog() == DialogResult.OK)
                SaveConfigPath = f.SelectedPath;
        }

        string _fileNameSelected;
        public string FileNameSelected
        {
            get
            {
                return _fileNameSelected;
            }
            set
            {
                _fileNameSelected = value;
                OnPropertyChanged("FileNameSelected");
            }
        }

        protected void FileNameSelect()
        {
            var f = new OpenFileDialog();
            // Stores the full path of the chosen file; cancelling keeps the previous value.
            if (f.ShowDialog() == DialogResult.OK)
                FileNameSelected = f.FileName;
        }

        ICommand _fileNameSelectCommand;
        public ICommand FileNameSelectCommand
        {
            get
            {
                return _fileNameSelectCommand ?? (_fileNameSelectCommand = new DelegateCommand(FileNameSelect));
            }
        }

        #endregion

        public override void AfterSelection()
        {
            // Each Id in DisableFile is looked up in the handler's full TX list: selecting this
            // node disables those files and deselecting enables them again. Ids missing from the
            // list are ignored.
            foreach (var fileDisabled in DisableFile)
            {
                var dFile = protocolhandler.CompleteFileListTX.SingleOrDefault(at => at.Id == fileDisabled);
                if (dFile != null)
                {
                    dFile.IsEnabledFile = !this.IsSelected;
                }
            }
            // Works as in RXFileVM: selecting disables and deselects every descendant, and each
            // deselection runs that descendant's AfterSelection too.
            if (Attribs.Any())
            {
                foreach (var file in this.ChildrenDeep)
                {
                    file.IsEnabledFile = !this.IsSelected;
                    if (this.IsSelected == true)
                    {
                        file.IsSelected = false;
                    }
                }
            }
        }

        public bool MustSelectFile { get; private set; }
        public string[] DisableFile { get; private set; }

        public uint fileHash32 { get; set; }

        public List<TXFileVM> Children { get; private set; }

        public IEnumerable<TXFileVM> ChildrenDeep
        {
            get
            {
                // Rebuilt on each enumeration; direct children come first, then each child's
                // subtree.
                return this.Children.Concat(this.Children.SelectMany(ch => ch.ChildrenDeep));
            }
        }

        public string MaxTimeVersFW
        {
            get;
            set;
        }

        public string MaxTimeIEDReady
        {
            get;
            set;
        }

        public bool MustGetStatusIED { get; set; }

        public string GetStatusIED { get; private set; }
    }
}
