/*
 * These are the XML models for a literature library file. A root carries a revision and nested
 * groups, each group holds item groups, and each item group holds items. The types build their
 * Children lists on first access from the deserialized lists, giving the selection tree that
 * FolderViewModelBase checks. Items hold a template file path that can be picked with a file
 * dialog or reset to a default. An item group resets all of its items at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;

namespace EldeRo.ViewModels
{
    [Serializable]
    [XmlRoot(ElementName = "IHFData")]
    public class IHFData : IHFGroup
    {
        [XmlElement("Revision")]
        public Revision VersionNode { get; set; }

        /// <summary>
        /// Parsed on every read; FolderViewModelBase compares user and install versions through it.
        /// </summary>
        public Version Version => Version.Parse(VersionNode.Rev);

        public class Revision
        {
            [XmlAttribute("Rev")]
            public string Rev;

            public Revision()
            {

            }
        }
    }

    [Serializable]
    public class IHFGroup : BaseElement
    {
        [XmlElement("Group")]
        public List<IHFGroup> Groups { get; set; }

        [XmlElement("ItemsGroup")]
        public List<IHFItemsGroup> ItemsGroups { get; set; }

        /// <summary>
        /// Built on first access and cached, with Groups before ItemsGroups; later changes to
        /// either list do not show up in Children.
        /// </summary>
        [XmlIgnore]
        public override IList<ISelectable> Children => children ?? (children = Groups.Concat<ISelectable>(ItemsGroups).ToList());
    }

    [Serializable]
    public class IHFItemsGroup : BaseElement
    {
        [XmlAttribute("dataSource")]
        public string DataSource;

        /// <summary>
        /// It has no XmlIgnore attribute, so XmlSerializer also writes it as an IHFFilePath
        /// element.
        /// </summary>
        public string IHFFilePath {get;set;}

        [XmlElement("Item")]
        public List<IHFItem> Items { get; set; }

        [XmlIgnore]
        private ICommand _setDefault;

        [XmlIgnore]
        public override IList<ISelectable> Children => children ?? (children = Items.ToList<ISelectable>());

        [XmlIgnore]
        public ICommand SetDefaultCommand => _setDefault ?? (_setDefault = new DelegateCommand(SetDefaultTemplate));

        internal void SetDefaultTemplate()
        {
            Items.ForEach(it => it.SetDefaultTemplate());
        }
    }

    [Serializable]
    public class IHFItem : BaseElement
    {
        [XmlAttribute("template")]
        public string template;

        [XmlAttribute("edit")]
        public string editable;

        /// <summary>
        /// Only a value that parses as false, such as "False", gives false. A missing or
        /// unparseable attribute, such as "no", counts as editable.
        /// </summary>
        [XmlIgnore]
        public bool Editable { get { return !bool.TryParse(editable, out bool result) || result == true; } }

        [XmlIgnore]
        public string Template { get => template; set { template = value; OnPropertyChanged("Template"); } }

        [XmlIgnore]
        private string _defaultTemplate;

        [XmlIgnore]
        private ICommand _fileSelectCommand;

        [XmlIgnore]
        public ICommand TemplateFileSelectCommand => _fileSelectCommand ?? (_fileSelectCommand = new DelegateCommand(TemplateFileSelect));
        /// <summary>
        /// Only the default extension is set; Template changes only when the dialog returns OK.
        /// </summary>
        private void TemplateFileSelect()
        {
            var fd = new Microsoft.Win32.OpenFileDialog();
            fd.DefaultExt = Constants.DialgoFileFormats_DXF;
            if (fd.ShowDialog() == true)
            {
                Template = fd.FileName;
            }
        }

        [XmlIgnore]
        private ICommand _setDefault;

        [XmlIgnore]
        public ICommand SetDefaultCommand => _setDefault ?? (_setDefault = new DelegateCommand(SetDefaultTemplate));

        /// <summary>
        /// The default is computed from the template value at the first call and cached for later
        /// calls. A leading backslash marks a path relative to the parent group, so IHFFilePath
        /// "C:\Lib" and "\a.dxf" give "C:\Lib\a.dxf".
        /// </summary>
        internal void SetDefaultTemplate()
        {
            if (_defaultTemplate == null)
                _defaultTemplate = template.StartsWith(@"\") ? ((IHFItemsGroup)Parent).IHFFilePath + template : template;
            Template = _defaultTemplate;
        }
    }
}
