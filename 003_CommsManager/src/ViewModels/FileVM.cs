/*
 * Base view model for one file or command entry in a communications configuration tree, built from
 * a DataUnit (an Item or a Group) and its attribute list. The constructor reads each setting once
 * from the attributes into properties that subclasses and bindings read afterwards. When a node
 * has no attributes of its own, it uses its parent's list. Selection goes through IsSelected,
 * which raises change notification and then calls the AfterSelection hook that subclasses override
 * to enable or disable related entries. Subclasses supply FileSelect, which FileSelectCommand
 * wraps for the UI.
 */
using Cymemex.Common.ICFDataManager.Operators;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;
using System.IO;
using WinSCP;
using Cymemex.Common.ICFDataManager.Models;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;

namespace CommsManager.ViewModels
{
    internal abstract class FileVM : ViewModelBase
    {
        const string PathName = "path";
        const string FileExtName = "fileExt";
        const string CompressName = "compress";
        const string ServiceName = "Service";

        readonly DataUnit fileItem;
        const string preCommand = "preCommand";
        const string postCommand = "postCommand";
        const string groupable = "groupable";
        const string suffixId = "suffixId";
        const string mustGetParameterName = "mustGetParameter";

        public FileVM Parent;
        string _localFilePath = Constants.RutaConfigFiles;
        bool _isSelected;
        Stream _localFileStream;
        bool _isEnabledFile = true;
        ICommand _fileSelectCommand;

        protected FileVM(DataUnit file, FileVM parent = null)
        {
            // Any DataUnit that is not an Item is read as a Group, so only those two kinds are
            // expected here.
            if (file is Item)
            {
                Attribs = (file as Item).Attributes;
            }
            else
            {
                Attribs = (file as Group).Attributes;
            }
            // Taken before the parent fallback below, so OriginalAttribs holds only the node's own
            // attributes, even when empty; TXFileVM reads paramsBuild from it so that value is not
            // inherited.
            OriginalAttribs = Attribs;

            // A node without attributes borrows the parent's whole list, so every lookup below
            // then reads the parent's settings.
            if (Attribs.Any() == false && parent != null)
            {
                Attribs = parent.Attribs;
            }
            // Only nodes with own or inherited attributes can be selected.
            CanBeSelected = Attribs.Any();
            this.fileItem = file;
            this.Parent = parent;

            // SingleOrDefault throws when two attributes share a name, so each attribute name may
            // appear at most once in the list.
            var remPath = Attribs.SingleOrDefault(at => at.Name == PathName);
            this.RemotePath = remPath == null ? new string[] { } : remPath._value.Split(',');
            RemotePathBackup = this.RemotePath;
            // Counts only non-empty entries: "dirA,dirB" gives 2 and sets MDirRemotePath, while
            // "dirA," splits into "dirA" and "" and gives 1, so it stays false.
            this.MDirRemotePath = this.RemotePath.Count(it => !String.IsNullOrEmpty(it)) > 1;

            var compressionType = Attribs.SingleOrDefault(at => at.Name == CompressName);
            this.CompressionType = compressionType == null ? null : compressionType.Value.ToString();

            var serAtt = Attribs.SingleOrDefault(at => at.Name == ServiceName);
            this.Service = serAtt == null ? null : serAtt.Value.ToString();

            var ext = Attribs.SingleOrDefault(at => at.Name == FileExtName);
            if (ext != null)
            {
                this.FileExtentension = ext._value;
                this.FileExtentensionDesc = ext.Desc;
            }

            var preCom = Attribs.SingleOrDefault(at => at.Name == preCommand);
            this.PreCommand = preCom == null ? new string[] { } : preCom._value.Split(';');
            PreCommandBackup = this.PreCommand;

            var postCom = Attribs.SingleOrDefault(at => at.Name == postCommand);
            this.PostCommand = postCom == null ? new string[] { } : postCom._value.Split(';');

            // Substring test on the raw postCommand text, so any post command containing suffixId
            // sets IsSuffix.
            this.IsSuffix = postCom == null ? false : postCom._value.Contains(suffixId);

            var group = Attribs.SingleOrDefault(at => at.Name == groupable);
            this.IsGroupable = group != null && Convert.ToBoolean(group.Value);

            var mustbeCheck = Attribs.SingleOrDefault(at => at.Name == "mustbeCheck");
            this.MustbeCheck = mustbeCheck == null ? new string[] { } : mustbeCheck._value.Split(';');
            this.IsMustbeCheck = mustbeCheck != null ? true : false;

            var getParameter = Attribs.SingleOrDefault(at => at.Name == mustGetParameterName);
            this.GetParameter = getParameter == null ? null : getParameter.Value.ToString();
            // The comparison is exact and case-sensitive: a missing, empty or "false" value gives
            // false, and any other text, including "False", gives true.
            this.MustGetParameter = !String.IsNullOrEmpty(this.GetParameter) && this.GetParameter != "false";
        }

        public IList<Attrib> OriginalAttribs { get; private set; }
        public IList<Attrib> Attribs { get; private set; }
        public bool CanBeSelected { get; private set; }

        /// <summary>
        /// The setter has no equality check, so assigning the current value still notifies and runs
        /// AfterSelection again.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                AfterSelection();
            }
        }

        /// <summary>
        /// Called after every IsSelected assignment, once the new value is stored, so overrides see
        /// the updated IsSelected; the base version does nothing.
        /// </summary>
        public virtual void AfterSelection()
        {

        }

        public string Desc
        {
            get
            {
                return fileItem.Desc;
            }
        }
        public string Id
        {
            get
            {
                return fileItem.Id;
            }
        }

        public string LocalFilePath
        {
            get
            {
                return _localFilePath;
            }
            set
            {
                _localFilePath = value;
                OnPropertyChanged("LocalFilePath");
            }
        }

        /// <summary>
        /// Both getter and setter rewind to position 0 so each reader starts at the beginning,
        /// which requires a seekable stream.
        /// </summary>
        public Stream LocalFileStream
        {
            get
            {
                if (_localFileStream != null)
                {
                    _localFileStream.Position = 0;
                }

                return _localFileStream;
            }
            set
            {
                _localFileStream = value;
                _localFileStream.Position = 0;
            }
        }

        public string[] RemotePath { get; set; }
        public string[] RemotePathBackup { get; private set; }
        public bool MDirRemotePath { get; private set; }

        public string FileExtentension { get; set; }
        public string FileExtentensionDesc { get; private set; }
        public string CompressionType { get; private set; }
        public string Service { get; private set; }

        public bool IsEnabledFile
        {
            get
            {
                return _isEnabledFile;
            }
            set
            {
                _isEnabledFile = value;
                OnPropertyChanged("IsEnabledFile");
            }
        }
        public bool IsGroupable { get; set; }
        public bool IsCompressed { get; set; }

        #region Descargar fichero

        protected abstract void FileSelect();

        public ICommand FileSelectCommand
        {
            // Created on first access and reused afterwards, so bindings always get the same
            // command instance.
            get { return _fileSelectCommand ?? (_fileSelectCommand = new DelegateCommand(FileSelect)); }
        }

        #endregion

        public string[] PreCommand { get; set; }
        /// <summary>
        /// Keeps the array parsed in the constructor; assigning a new PreCommand does not replace
        /// it.
        /// </summary>
        public string[] PreCommandBackup { get; private set; }
        public string[] PostCommand { get; private set; }
        public string[] MustbeCheck { get; private set; }
        /// <summary>
        /// True whenever the mustbeCheck attribute exists, even if its value is empty.
        /// </summary>
        public bool IsMustbeCheck { get; private set; }
        public bool IsSuffix { get; private set; }
        public bool MustGetParameter { get; set; }
        public string GetParameter { get; private set; }
    }
}
