#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;
using ContinuousLinq;
using IECConfig.ViewModels;
#endregion

namespace Cymemex.ConfigTool.NavigationPane.ViewModels
{
    /// <summary>
    ///     The ICF Element Tree has a top node "ICF" witch should not be visible in navigation tree.
    ///     In Bindings the property "ICFElementsList" is bound to the TreeView.
    ///     So this property should return "ICF.SCL.IED".
    /// </summary>
    public class ProjectElementsTreeViewModel : ViewModelBase
    {
        /// <summary>
        /// Rebuilt on every project load, show/edit change or close. Stays null while no project is
        /// open unless the constructor has filled in the empty placeholder.
        /// </summary>
        private ReadOnlyContinuousCollection<ProjectElementViewModel> _ICFElementsList;
        private readonly IEventAggregator eventAggregator;
        private object _selectedObject;
        private string _searchText = string.Empty;
        private string _fontFamilyInUse = "";
        private int _fontSizeInUse = 11;


        /// <summary>
        /// Keyed by element reference, so a given element has at most one entry.
        /// </summary>
        private Dictionary<IICFElement, bool> expandedItems = new Dictionary<IICFElement, bool>();


        /// <summary>
        /// Subscribes to the show/edit change twice, here and at the end, so each publish of that
        /// event rebuilds the tree twice.
        /// </summary>
        public ProjectElementsTreeViewModel()
        {
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            //The PEP command interface inform us the new show/edit value (true/false) of item config tool
            eventAggregator.GetEvent<AppOptionsShowEditChanged>().Subscribe(ShowEditChanged);
            LoadTreeElements();
            // LoadTreeElements leaves the list null when no project is open. An empty live
            // collection is bound in its place so the TreeView has a source at startup.
            if (ICFElementsList == null)
            {
                ReadOnlyContinuousCollection<ProjectElementViewModel> emptyList =
                    new ObservableCollection<ProjectElementViewModel>().Select(dummy => new ProjectElementViewModel());
                ICFElementsList = emptyList;
            }

            eventAggregator.GetEvent<OpenFileEvent>().Subscribe(OnOpenFileSelected);
            eventAggregator.GetEvent<ICFLeafActivated>().Subscribe(SearchAndSelectElement);
            eventAggregator.GetEvent<SelectElementInTree>().Subscribe(SelectElementOrParentInTree);
            eventAggregator.GetEvent<DeselectElementInTree>().Subscribe(DeselectElementOrParentInTree);
            eventAggregator.GetEvent<AppOptionsShowEditChanged>().Subscribe(ShowEditChanged);
        }

        /// <summary>
        ///     Load main elements (IEDs and GOOSE) to display
        /// </summary>
        public void LoadTreeElements()
        {
            // Clears the tree after a project is closed. The setter runs only when a list exists,
            // so no change notification is raised when it is already null.
            if (DataSource.ICF == null) // Clean tree after close project
            {
                if (ICFElementsList != null)
                    ICFElementsList = null;
                return;
            }

            // Only IEDs that pass ShowInTree and have Show set become roots. The top ICF node
            // itself never appears in the tree.
            ICFElementsList = DataSource.ICF.IEDs
                .Where(elem => ICFStructure_utility_fns.ShowInTree(elem) && elem.Show)
                .Select(elem => new ProjectElementViewModel(elem, null));
        } //void

        public ReadOnlyContinuousCollection<ProjectElementViewModel>
            ICFElementsList
        {
            get => _ICFElementsList;

            set
            {
                _ICFElementsList = value;
                OnPropertyChanged("ICFElementsList");
            }
        }

        /// <summary>
        ///     Change font family in use
        /// </summary>
        public string FontFamilyInUse
        {
            get => _fontFamilyInUse;
            set
            {
                _fontFamilyInUse = value;
                OnPropertyChanged("FontFamilyInUse");
            }
        } // public string FontFamilyInUse

        /// <summary>
        ///     Change font size in use
        /// </summary>
        public int FontSizeInUse
        {
            get => _fontSizeInUse;
            set
            {
                _fontSizeInUse = value;
                OnPropertyChanged("FontSizeInUse");
            }
        } // public int FontSizeInUse

        public object SelectedObject
        {
            get => _selectedObject;
            set
            {
                _selectedObject = value;
                OnPropertyChanged("SelectedObject");
            } //set
        } //SelectedObject

        private void ShowEditChanged(object obj)
        {
            LoadTreeElements();
        }

        public void OnOpenFileSelected(string FileToOpen)
        {
            LoadTreeElements();
        }


        /// <summary>
        /// Walks each root in turn and stops at the first match. Returns null for a null element or
        /// when no tree is loaded.
        /// </summary>
        private ProjectElementViewModel SearchElement(object elementToSelect)
        {
            ProjectElementViewModel tvi = null;
            if (elementToSelect == null || _ICFElementsList == null) return null;

            // ElementAt(i) restarts the enumeration on each pass, so the search costs quadratic
            // time in the number of roots.
            for (int i = 0; i < _ICFElementsList.Count(); i++)
            {
                tvi = FindElement(elementToSelect, _ICFElementsList.ElementAt(i));
                if (tvi != null) break;
            }

            return tvi;
        }


        private void SearchAndSelectElement(object elementToSelect) //ICFLeafActivated
        {
            SearchAndSelectElement(elementToSelect, null);
        }

        /// <summary>
        /// With deselect true, clears the node's selection instead of forcing it. In both cases
        /// only a node with an ElementObject is touched.
        /// </summary>
        private void SearchAndSelectElement(object elementToSelect, object elementDetail, bool deselect = false)
        {
            if (elementToSelect == null) return;

            // A DataUnit that already knows its tree node skips the recursive search.
            ProjectElementViewModel tvi = (elementToSelect as DataUnit)?.NavTreeObject as ProjectElementViewModel;
            if (tvi == null) tvi = SearchElement(elementToSelect);

            if (tvi == null || tvi.ElementObject == null) return;

            if (deselect) // The other search methods "force" selection, we need a method to clear it
            {
                tvi.IsSelected = false;
                SelectedObject = null;
            }
            else
            {
                if (elementDetail != null) tvi.ElementDetail = elementDetail as DataUnit;

                //Expand this tree elements
                if (tvi.Parent is not null) tvi.Parent.IsExpanded = true;
                // Setting IsSelected only on a real change avoids reloading the editor module and
                // clearing errors when the node is already selected.
                if (tvi.IsSelected == false) tvi.IsSelected = true;
                SelectedObject = tvi.ElementObject;
            }
        } //void


        /// <summary>
        /// Handles elements that are not shown in the tree, such as a leaf setting. It climbs to
        /// the nearest visible ancestor, or to the topmost element when none is visible, and passes
        /// the original element as the detail.
        /// </summary>
        private void SelectElementOrParentInTree(object elementToSelect)
        {
            if (elementToSelect == null) return;
            // An argument that is not a DataUnit is searched for directly, without climbing parents.
            if (!(elementToSelect is DataUnit) || ICFStructure_utility_fns.ShowInTree((DataUnit)elementToSelect))
            {
                SearchAndSelectElement(elementToSelect);
                return;
            }

            DataUnit tmpElement = elementToSelect as DataUnit;
            // If ShowInTree accepts a null argument, tmpElement cannot become null here, because
            // the climb stops at an element whose Parent is null.
            while (!ICFStructure_utility_fns.ShowInTree(tmpElement))
            {
                if (tmpElement.Parent == null) break;
                tmpElement = tmpElement.Parent;
            }

            SearchAndSelectElement(tmpElement, elementToSelect); //Select it or use high parent
        }

        /// <summary>
        ///     Currently, selected elements are sent as DataUnit, but they can end up being IDevice... So check if found.
        /// </summary>
        /// <param name="elementToDeselect"> DataUnit or IDevice</param>
        private void DeselectElementOrParentInTree(object elementToDeselect)
        {
            if (elementToDeselect == null) return;
            // Same check as in selection, so anything that is not a DataUnit is searched for
            // directly before the "as" below is reached.
            if (!(elementToDeselect is DataUnit) || ICFStructure_utility_fns.ShowInTree((DataUnit)elementToDeselect))
            {
                SearchAndSelectElement(elementToDeselect, null, true);
                return;
            }

            DataUnit tmpElement = elementToDeselect as DataUnit;
            while (!ICFStructure_utility_fns.ShowInTree(tmpElement))
            {
                if (tmpElement.Parent == null) break;
                tmpElement = tmpElement.Parent;
            }

            SearchAndSelectElement(tmpElement, elementToDeselect, true); //Select it or use high parent
        }

        /// <summary>
        /// Depth-first search. Once a branch fails, it retries after finding and expanding the node
        /// for the element's parent. Expanding that node may realise the lazily built children, so
        /// the second search can succeed where the first did not.
        /// </summary>
        private ProjectElementViewModel FindElement(object searchElement, ProjectElementViewModel projectElementVM)
        {
            IICFElement ch= searchElement as IICFElement;
            if (projectElementVM.IsElement(searchElement)) return projectElementVM;
            if (projectElementVM.Children != null)
            {
                foreach (ProjectElementViewModel childvm in projectElementVM.Children)
                {
                    ProjectElementViewModel tvi = FindElement(searchElement, childvm);
                    if (tvi != null) return tvi;

                    if (ch != null)     // If available and not found, expand the entire chain of parents.
                    {

                        var n = FindElement(ch.Parent,childvm) ; // It is here that I expand.
                        if (n!=null)
                        {
                           n.IsExpanded = true;

                            tvi = FindElement(searchElement, childvm); // only then can I return the found element.
                            if (tvi != null) return tvi;
                        }
                    }    
                }
            }

            return null;
        }
    } //class
}
