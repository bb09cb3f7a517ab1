#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;
using ContinuousLinq;
using IECConfig.ViewModels;
#endregion

namespace Cymemex.ConfigTool.NavigationPane.ViewModels
{
    /// <summary>
    /// One tree node wrapping either a DataUnit or an INavTreeChild. Children are created lazily
    /// from a live query, so each enumeration can produce new node instances.
    /// </summary>
    public class ProjectElementViewModel : ViewModelBase
    {
        private string _moduleName = "";
        private readonly ProjectElementViewModel _parent;
        private IEnumerable<ProjectElementViewModel> _children;
        private bool _isExpanded;
        private bool _isSelected;
        private object elementObject;
        private string _visualType = "";
        private string _fontFamilyInUse = "";
        public string Id;
        public string Name;
        public string Stereotype;

        public ProjectElementViewModel()
        {
        }

        /// <summary>
        ///     ProjectElementViewModel constructor.
        /// </summary>
        public ProjectElementViewModel(DataUnit icfElement, ProjectElementViewModel parent)
        {
            elementObject = icfElement;
            _parent = parent;

            Id = icfElement.Id;
            Name = icfElement.Name;
            Stereotype = icfElement.Stereotype;

            // Fills the module name and visual type from the element's runtime type. Empty values
            // are inherited from the parent through the getters.
            ICFStructure_utility_fns.GetModuleName(icfElement.GetType(), ref _moduleName, ref _visualType);
            IED ied = icfElement.GetParent<IED>();

            if (ied!=null && ied.RelatedSCL !=null )
            {
                // A References node of an IED with an SCL and a dynamic model gets a fixed first
                // child that opens IECConfig, followed by its reference groups. LoadChildren is
                // skipped, so this child list is a fixed snapshot.
                if (icfElement is References refs && ExtMthdsICF.DynamicModel(ied) )
                {
                    ObservableCollection<ProjectElementViewModel> referencesParentChildren =
                        new ObservableCollection<ProjectElementViewModel>();

                    ProjectElementViewModel pevm =new ProjectElementViewModel(new IECInfo(ied), this ){ModuleName = "IECConfig"};
                    referencesParentChildren.Add(pevm); //autogeneration child
                    refs.ReferenceGroups.ForEach(child => referencesParentChildren.Add(
                        new ProjectElementViewModel(child, this))); //pass each original child

                    _children = referencesParentChildren;
                    // SingleOrDefault throws if more than one child has Id "61850". When none
                    // exists, one is created and added, so later lookups route it to the generated
                    // node.
                    DataUnit refG = refs.getAllChildren.SingleOrDefault(refG => refG.Id == "61850");

                    if (refG is null)
                    {
                        refG = new ReferenceGroup
                            { _id = "61850", _desc = "IEC 61850" };
                        refs.getAllChildren.Add(refG);
                    }

                    // Links the "61850" group to the generated node, so a selection request for it
                    // resolves directly without a tree search.
                    refG.NavTreeObject = pevm;

                    return;
                }
            }

            LoadChildren();
        } //End constructor ProjectElementViewModel

        /// <summary>
        ///     ProjectElementViewModel second constructor.
        /// </summary>
        public ProjectElementViewModel(INavTreeChild treeChild, ProjectElementViewModel parent)
        {
            elementObject = treeChild;
            _parent = parent;
            Id = treeChild.Id;
            LoadChildren();
        } //End constructor ProjectElementViewModel

        /// <summary>
        ///     Gets the logical children of this ProjectElementViewModel.
        /// </summary>
        public IEnumerable<ProjectElementViewModel> Children => _children;

        /// <summary>
        ///     Returns de dataElement connected to this navigation element
        /// </summary>
        public object ElementObject
        {
            get => elementObject;
        }

        public string ModuleName
        {
            get
            {
                // An empty name falls back to the nearest ancestor with a name. A root with no
                // name yields "", which means no module is loaded.
                if (_moduleName == "" && this.Parent is not null)
                    return Parent.ModuleName;
                return _moduleName;
            }
            set => _moduleName = value;
        }

        public string VisualType
        {
            get
            {
                if (_visualType == "" && Parent is not null)
                    return Parent.VisualType;
                return _visualType;
            }
            set => _visualType = value;
        }

        public string FontFamilyInUse
        {
            get => _fontFamilyInUse;
            set => _fontFamilyInUse = value;
        }

        public DataUnit ElementDetail { get; set; }

        /// <summary>
        ///     Gets the parent ProjectElementViewModel of this ProjectElementViewModel.
        ///     If the parent is null, this ProjectElementViewModel is a root.
        /// </summary>
        public ProjectElementViewModel Parent => _parent;

        /// <summary>
        ///     Gets/sets whether the TreeViewItem
        ///     associated with this object is expanded.
        ///     Set to true when there is a find operation and the element is found
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    if (_isExpanded)
                    {
                        // Expanding a node expands every ancestor up to the root, so a found node
                        // becomes visible. Collapsing does not propagate.
                        if (_parent != null) _parent.IsExpanded = true;
                    }

                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        ///     Gets/sets whether the TreeViewItem
        ///     associated with this object is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value; // Prevents infinite loop in binding
                    OnPropertyChanged("IsSelected");

                    if (_isSelected)
                    {
                        // Records the owning IED before the editor opens, so the editor sees the
                        // current IED.
                        FindSelectedIED(this);
                        CentralConsoleAndErrorManager.LimpiarErrores(); // Clean errors (specific for current selection).

                        IModuleManager moduleManager = UnitySingleton.Container.Resolve<IModuleManager>();
                        //Subscribe modules must be loaded at startup
                        InfoSource infoSource = new()
                        {
                            ModuleName = this.ModuleName, SelectedElement = this.ElementObject,
                            VisualType = this.VisualType, SelectedElementDetail = this.ElementDetail
                        };
                        // The IECConfig node publishes to its own event without loading a module.
                        // Other names load the module first and then publish the section change.
                        // Any failure is reported rather than thrown to the binding.
                        if (ModuleName.Length > 0)

                        {
                            try
                            {
                                IEventAggregator _eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();

                                if (ModuleName == "IECConfig")
                                {
                                    _eventAggregator.GetEvent<IECObjectConfigEvent>().Publish(infoSource);
                                }
                                else {
                                    moduleManager.LoadModule(ModuleName);
                                _eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Publish(infoSource);
                                 }
                            }
                            catch (Exception ex)
                            {
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper($"Unable to load {ModuleName}. {ex.Message}");
                            }
                        } //(ModuleName.Length>0)
                    } //(_isSelected)
                } //(value != _isSelected)
            } // set
        } //IsSelected

        /// <summary>
        ///     Find selected IED and set as selected in DataSource. Set show as selected because is conceptually parent elements
        ///     become selected to.
        /// </summary>
        /// <param name="elem"></param>
        private static void FindSelectedIED(ProjectElementViewModel elem)
        {
            // Climbs to the first ancestor holding an IED. If none is found, SelectedIED is left
            // unchanged.
            if (elem is null || elem.ElementObject == null) return;
            if (elem.ElementObject is IED)
            {
                DataSource.ICF.SelectedIED = elem.ElementObject as IED;
                return;
            }

            FindSelectedIED(elem.Parent);
        }

        /// <summary>
        ///     Remove the children and add the required children
        /// </summary>
        public void LoadChildren()
        {
            if (this.elementObject is DataUnit dataObj)
            {
                // Sorts by Order only when at least one child has Order >= 0. Otherwise the source
                // order is kept.
                if (dataObj.getAllChildren.Any(ch => ch.Order >= 0))
                    _children = dataObj.getAllChildren.
                        Where(child => ICFStructure_utility_fns.ShowInTree(child) && child.Show).
                        OrderBy(child => child.Order).
                        Select(child => new ProjectElementViewModel(child, this));
                else
                    _children = dataObj.getAllChildren.
                       Where(child => ICFStructure_utility_fns.ShowInTree(child) && child.Show).
                       Select(child => new ProjectElementViewModel(child, this));
            }
            else if (elementObject is INavTreeChild treeObj)
            {
                if (treeObj.Children != null)
                    _children = treeObj.Children.Select(child => new ProjectElementViewModel(child, this));
            } //else (elementObject is INavTreeChild)
        } //end LoadChildren

        /// <summary>
        ///     Verify if current is IED to enable the context command in XAML BtwTreeControler
        /// </summary>
        public bool IsIEDContextMenu => elementObject is IED;

        /// <summary>
        ///     Verify if current is DevicePreferences to enable the
        ///     context command in XAML BtwTreeControler. This one has to be deleted when you remove that
        ///     relationships.
        /// </summary>
        public bool IsDevicePreferencesContextMenu
        {
            get
            {
                DataUnit dataObj = elementObject as DataUnit;
                DataUnit duFound = null;
                var  importExportRef = "%$.Features.Security.ImportExport%";
                // A DataUnit that is not under DevicePreferences returns false. An element that is
                // neither a DataUnit nor a DevicePreferences also returns false.
                DevicePreferences devPrefers = (elementObject as DevicePreferences) ?? dataObj?.GetParent<DevicePreferences>();
                if (devPrefers != null)
                {
                    IED ied = dataObj.GetParent<IED>();

                    // True only when exactly one Attrib under the ImportExport reference holds
                    // this element's Id. SingleOrDefault throws if two Attribs match.
                    duFound =             
                            DataOperators.GetReferencedElement(
                                importExportRef
                                , ied).getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Value.ToString() == dataObj.Id);
                }

                return duFound is not null;
            }
        }

/// <summary>
/// Verify if current is Goose to enable the
///     context command in XAML BtwTreeControler. This one has to be deleted when you remove that
///     relationships.
/// </summary>
        public bool IsGooseContextMenu => this.Id == "GOOSEsIN" || this.Name == "GOOSEsINRefGrp" || this.Name == "GOOSEINRefGrp";
        

        /// <summary>
        ///     Verify if current is RCB to enable the context command in XAML BtwTreeControler
        /// </summary>
        public bool IsRCBContextMenu => (Id == "ReportCtrlBlockRefGrp" || (Parent != null && Parent.Id == "ReportCtrlBlockRefGrp")) && IsVersion2();

        /// <summary>
        ///     Verify if current is an IED group to enable the copy context command in XAML BtwTreeControler
        /// </summary>
        public bool IsIEDCopyContextMenu => (Stereotype == "tIEDResGrp" || Name == "IEDGrp" || Name == "IEDs");

        private bool IsVersion2()
        {
            // Elements that are not DataUnits count as version 2. A DataUnit needs an IED parent
            // with an SCL, or this throws.
            return ElementObject is not DataUnit ||
                (ElementObject as DataUnit).GetParent<IED>().RelatedSCL.IsVersion2();
        }

        /// <summary>
        ///     Return true if the element associated with the ProjectElementViewModel
        ///     is the same as the one specified by the parameter.
        /// </summary>
        public bool IsElement(object element)
        {
            if (element == null) return false;
            // Compares by reference, not by value equality.
            return ElementObject == element;
        } //end IsElement
    } //class ProjectElementViewModel
}
