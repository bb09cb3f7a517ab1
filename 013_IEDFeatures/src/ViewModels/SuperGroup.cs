/*
 * Wraps one model object as the top node of a features tree: a header, group, resource group,
 * reference group, hierarchy grid or data unit, each constructor filling only the parts that model
 * needs. The parts are a FixedGroup, a ContinuousLinq projection of StereotypedGroups,
 * GenericElements sorted by OrderComparer, or a HierarchyGridGroupVM flattened into
 * GridGroupElements. Children exposes whichever parts exist, with the grid taking precedence.
 * Selection of stereotyped groups and of elements is tracked here, so choosing a new one clears
 * the previous. As a drag-and-drop target it accepts only ordered elements and reorders the
 * dropped element's model relative to the target.
 */
#region

using GongSolutions.Wpf.DragDrop;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using ConfigToolCommons;
using ContinuousLinq;
using ContinuousLinq.Collections;
using IEDFeatures.Commands;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager;

#endregion

namespace IEDFeatures.ViewModels
{
    public class SuperGroup : CustomViewModelBase, IDropTarget
    {
        private FixedGroup _fixedGroup;
        private ReadOnlyContinuousCollection<StereotypedGroup> _stereotypedGroups;
        private ReadOnlyContinuousCollection<GenericVM> _genericElements;
        private HierarchyGridGroupVM _gridGroupVM;
        private ObservableCollection<CustomViewModelBase> _hierarchyGridFeaturesElements;
        private StereotypedGroup _selectedStereoGroup;
        private CustomViewModelBase _selectedElement;

        /// <summary>
        /// Leaves every part null, so Children returns the null StereotypedGroups.
        /// </summary>
        public SuperGroup()
        { }

        /// <summary>
        /// SuperGroup for IDL headers. 
        /// </summary>
        public SuperGroup(Header iedHeaderModel)
        {
            _model = iedHeaderModel;

            // The header's Info group starts collapsed, unlike the default expanded FixedGroup.
            FixedGroup = new FixedGroup(iedHeaderModel.Info, this, false);

            // Builds one StereotypedGroup per history entry, each with no group id.
            StereotypedGroups = iedHeaderModel.History.Select(resg =>
                                                              new StereotypedGroup(resg.Name,
                                                                                   resg, null, this)
                );

            // Needs History to yield at least one entry; selecting the first also marks it
            // IsSelected and raises the change notification.
            SelectedStereoGroup = _stereotypedGroups[0];
        }

        public SuperGroup(Group featuresModel)
        {
            _model = featuresModel;
            // Only a FixedGroup is built, expanded by default, and StereotypedGroups stays null.
            FixedGroup = new FixedGroup(featuresModel, this);
        }

        /// <summary>
        /// Supergroup for Features 4 and 5
        /// </summary>
        public SuperGroup(ResourceGroup resourceGroup, string groupId)
        {
            _model = resourceGroup;
            // Takes the sibling list from whichever parent holds it: Resources first, then
            // DevicePreferences, and any other parent is cast to ReferenceGroup, which throws
            // InvalidCastException if it is none of these.
            var resourceGroups = (resourceGroup.Parent is Resources)
                                     ? ((Resources)resourceGroup.Parent).ResourceGroups
                                     : (resourceGroup.Parent is DevicePreferences)
                                           ? ((DevicePreferences)resourceGroup.Parent).ResourceGroups
                                           : ((ReferenceGroup)resourceGroup.Parent).ResourceGroups;


            // Keeps every sibling whose Id equals this group's Id and passes groupId on to each
            // StereotypedGroup.
            StereotypedGroups = resourceGroups.Where(resg => resg.Id == resourceGroup.Id)
                .Select(resg =>
                            new StereotypedGroup(resg.Name, resg, groupId, this));

            // At least one sibling must match before the first is indexed and selected.
            SelectedStereoGroup = _stereotypedGroups[0];
        }

        /// <summary>
        /// SuperGroup for ReferenceGroup in Features 4  
        /// </summary>
        /// <param name="referenceGroup"></param>
        public SuperGroup(ReferenceGroup referenceGroup, string resGroupId)
        {
            _model = referenceGroup;

            //FixedElements  
            if (resGroupId == null)
            {
                // Child reference groups are listed only when no resource group id is given,
                // keeping those with Show set and ordering them by Order.
                GenericElements = referenceGroup.ReferenceGroups.Where(refg => refg.Show).
                    OrderBy(refg => refg.Order).
                    Select(refg => new GenericVM(refg, this));
            }

            bool hasResourceGroups = referenceGroup.ResourceGroups.Count() != 0;

            if (referenceGroup.Features != null)
            {
                // The features group starts expanded only when there are no resource groups to
                // show beside it.
                FixedGroup = new FixedGroup(referenceGroup.Features, this, !hasResourceGroups);
            }

            //if ResourceGroup exists 
            if (hasResourceGroups)
            {
                // Without an id, groups are sorted by Order only when every Order is zero or more:
                // orders 2, 0, 1 become 0, 1, 2, but 2, -1, 1 keep their source order. With an id,
                // only groups with that Id are kept. In both cases, unlike the ResourceGroup
                // constructor, StereotypedGroup gets a null group id.
                StereotypedGroups = (resGroupId == null)
                                        ? ((referenceGroup.ResourceGroups.All(r => r.Order >= 0))
                                               ? referenceGroup.ResourceGroups.OrderBy(resg => resg.Order)
                                                     .Select(
                                                         resg => new StereotypedGroup(resg.Name, resg, null, this)
                                                     )
                                               : referenceGroup.ResourceGroups
                                                     .Select(
                                                         resg => new StereotypedGroup(resg.Name, resg, null, this)
                                                     ))
                                        : referenceGroup.ResourceGroups.Where(resg => resg.Id == resGroupId)
                                              .Select(
                                                  resg => new StereotypedGroup(resg.Name, resg, null, this)
                                              );

                // Selecting the first group marks it IsSelected and notifies the view.
                SelectedStereoGroup = _stereotypedGroups[0];
            }
        }

        /// <summary>
        /// Supergroup for HierarchyGridFeatures model 
        /// </summary>
        /// <param name="hierarchyGrid"></param>
        public SuperGroup(HierarchyGridFeatures hierarchyGrid)
        {
            _model = hierarchyGrid;

            GridGroupVM = new HierarchyGridGroupVM(hierarchyGrid, this);
            // The root grid group starts expanded.
            GridGroupVM.IsExpanded = true;
        }

        /// <summary>
        /// For Carga, Referencia and Enable Setting Types 
        /// </summary>
        public SuperGroup(DataUnit dataUnit)
        {
            _model = dataUnit;

            // Wraps every child of the data unit as a GenericVM.
            GenericElements = dataUnit.getAllChildren.Select(child => new GenericVM(child, this));

            ((ListCollectionView)CollectionViewSource.GetDefaultView(GenericElements)).CustomSort =
                new OrderComparer();
        }

        /// <summary>
        /// Keeps GridGroupElements as a flat list of visible grid rows. The first call builds it
        /// from the root's visible descendants, and the given group and flag are ignored. Later
        /// calls insert or remove the given group's descendants around its position.
        /// </summary>
        public void RefreshHierarchyGridFeatures(HierarchyGridGroupVM hierarchyGridGroupVM, bool isExpanding)
        {
            if (GridGroupElements == null)
            {
                GridGroupElements = new ObservableCollection<CustomViewModelBase>(GridGroupVM.GetVisibleDescendants);
                
            }
            else
            {
                // IndexOf returns -1 for a group not in the list, making pos 0, so such calls
                // change nothing.
                var pos = GridGroupElements.IndexOf(hierarchyGridGroupVM) + 1;

                if (pos == 0)
                {
                    return;
                }

                if (isExpanding)
                {
                    // Descendants are inserted right after the group, in order: a group at index 2
                    // with descendants d1 and d2 puts them at 3 and 4.
                    hierarchyGridGroupVM.GetDescendantsRoot.ForEach(
                        d => GridGroupElements.Insert(pos++, d));
                }
                else
                {
                    // Collapsing removes each descendant wherever it sits, and Remove skips items
                    // that are not in the list.
                    hierarchyGridGroupVM.GetDescendantsRoot.ForEach(
                        d => GridGroupElements.Remove(d));
                }
            }
        }

        public FixedGroup FixedGroup
        {
            get { return _fixedGroup; }
            set
            {
                _fixedGroup = value;
                OnPropertyChanged("FixedGroup");
            }
        }

        public ReadOnlyContinuousCollection<StereotypedGroup> StereotypedGroups
        {
            get { return _stereotypedGroups; }
            set { _stereotypedGroups = value; }
        }

        public ReadOnlyContinuousCollection<GenericVM> GenericElements
        {
            get { return _genericElements; }
            set
            {
                // Every assignment installs OrderComparer as the custom sort of the collection's
                // default view, and the cast requires that view to be a ListCollectionView.
                _genericElements = value;
                ((ListCollectionView)CollectionViewSource.GetDefaultView(GenericElements)).CustomSort =
                    new OrderComparer();
            }
        }

        public ObservableCollection<CustomViewModelBase> GridGroupElements
        {
            get { return _hierarchyGridFeaturesElements; }
            set
            {
                _hierarchyGridFeaturesElements = value;
                OnPropertyChanged("GridGroupElements");
            }
        }

        public HierarchyGridGroupVM GridGroupVM
        {
            get { return _gridGroupVM; }
            set
            {
                _gridGroupVM = value;
                OnPropertyChanged("gridGroupVM");
            }
        }


        /// <summary>
        /// Selected StereotypedGroup 
        /// </summary>
        public StereotypedGroup SelectedStereoGroup
        {
            get { return _selectedStereoGroup; }
            set
            {
                //When the SelectedStereotypedGroup is changed the Selected item of the 
                //precedent SelectedStereoGroup must be set in Null
                if (value != null && _selectedStereoGroup != value)
                {
                    if (_selectedStereoGroup != null && _selectedStereoGroup.SelectedGroup != null)
                    {
                        // The old group's selected item is cleared before switching.
                        _selectedStereoGroup.SelectedGroup.SelectedItem = null;
                    }
                    _selectedStereoGroup = value;
                    _selectedStereoGroup.IsSelected = true;
                    OnPropertyChanged("SelectedStereoGroup");
                }
            }
        }

        public RsGroupVM SelectedGroup
        {
            get
            {
                // Returns null when no stereotyped group is selected, otherwise that group's own
                // SelectedGroup.
                if (VMOperations.IsNull(_selectedStereoGroup))
                {
                    return null;
                }
                return _selectedStereoGroup.SelectedGroup;
            }
        }

        public CustomViewModelBase SelectedElement
        {
            get { return _selectedElement; }
            set
            {
                // The previous element is deselected first; a null value stops there, leaving the
                // field unchanged and raising no notification.
                if (_selectedElement != null)
                {
                    _selectedElement.IsSelected = false;
                }
                if (value != null)
                {
                    _selectedElement = value;
                    _selectedElement.IsSelected = true;

                    // Selecting an attribute also marks the group that contains it as selected.
                    if (_selectedElement is AttributeVM)
                    {
                        _selectedElement.SetGroupOfElementAsSelected();
                    }

                    OnPropertyChanged("SelectedElement");
                }
            }
        }


        #region Overrides of CustomViewModelBase

        public override IEnumerable<CustomViewModelBase> Children
        {
            get
            {
                // A grid-based supergroup exposes only the grid's children. Otherwise the
                // stereotyped groups come first, followed by the fixed group's children when a
                // fixed group exists.
                if (GridGroupVM != null)
                {
                    return GridGroupVM.Children;
                }
                if (FixedGroup != null)
                {
                    return StereotypedGroups.ConcatWNulls(FixedGroup.Children);
                }
                return StereotypedGroups;
            }
        }

        #endregion

        //For access to VM when the SuperGroup is created in IDL feature 
        public MainViewModel MainVM { get; set; }
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo==null)
            {
                // Without drag info the drop target is left as it is.
                return;
            }
            var src = dropInfo.DragInfo.Data as CustomViewModelBase;
            var target = dropInfo.TargetItem as CustomViewModelBase;

            // Only elements with an order can be moved, and only onto another view model; in every
            // other case the adorner and effect stay unchanged.
            if(src!=null && target!=null && src.HasOrder)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }


        public void Drop(IDropInfo dropInfo)
        {
            var src = dropInfo.DragInfo.Data as CustomViewModelBase;
            var target = dropInfo.TargetItem as CustomViewModelBase;
            // Dropping before the target takes the target's order and dropping after takes the
            // next one: with target order 3, before gives 3 and after gives 4.
            var orderShift = (dropInfo.InsertPosition == RelativeInsertPosition.BeforeTargetItem) ? 0 : 1;

            if (target != null && src != null)
            {
                    // The new position comes from the target model's Order and is applied to the
                    // source model.
                    DataOperators.ReorderElements(src.Model, target.Model.Order + orderShift);
            }
        }
    }
}
