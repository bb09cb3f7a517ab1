/*
 * Backs a tree editor whose root is a SuperGroup built from whichever model is loaded. Edits such
 * as delete, add, clear and replace go through DataOperators or the attribute view models, and are
 * recorded in the static UndoRedo. Find and replace walk all descendants of the group and keep a
 * cached match list and enumerator; changing any search option or the text drops that cache.
 * Static command handlers have no instance, so they reach the owning group through
 * GetParent<SuperGroup>() and its MainVM back-reference. Assigning SuperG clears undo history,
 * search text and the new-item count, so every LoadVMData call starts from a clean state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Models;
using IEDFeatures.Commands;
using IEDFeatures.Views;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using ConfigToolCommons;
using ConfigToolCommons.Views;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;
using TracerScreen = Cymemex.Common.TracerScreen.TracerScreen;


namespace IEDFeatures.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for SuperG. Assign through the property so that MainVM, the undo stacks
        /// and the search state are reset together.
        /// </summary>
        private SuperGroup superG;

        #region Comandos

        /// <summary>
        /// Static, so every instance shares these fields; the getters below overwrite them with a
        /// new command on each read.
        /// </summary>
        private static DelegateCommand<IList> _deleteElements;
        private static DelegateCommand<CustomViewModelBase> _deleteElement;
        private static DelegateCommand<CustomViewModelBase> _addElement;
        private DelegateCommand _undoCommand;
        private DelegateCommand _redoCommand;
        private DelegateCommand<bool> _searchElement;
        private DelegateCommand<string> _replaceElement;
        private DelegateCommand<int> _addItem;
        private static DelegateCommand<AttributeVM> _imageFileSelector;
        private static DelegateCommand<AttributeVM> _stdFileSelector;
        private static DelegateCommand<AttributeVM> _folderSelector;
        private DelegateCommand<DataUnit> _callSelectedElement;
        private DelegateCommand<IDummyManager> _replaceSelectedAtribValues;
        private DelegateCommand _clearAtribValues;
        /// <summary>
        /// Current search results in traversal order, or in reverse order for a backward search.
        /// Replace All and CanExecuteReplaceAll read this list, and the enumerator below walks it.
        /// </summary>
        private IList<CustomViewModelBase> matches;
        /// <summary>
        /// A null enumerator means no search is active. The option setters and SearchText set it to
        /// null so that the next search rebuilds matches.
        /// </summary>
        private IEnumerator<CustomViewModelBase> _matchingElementsEnumerator;
        /// <summary>
        /// Shown position of the current match. It is reset to 0 before the first step, so the
        /// first match found forward shows 1.
        /// </summary>
        private int _searchIndex;
        private int _searchCount;
        private bool _searchResultVisibility;
        private bool _searchIsForward;
        private bool _matchCase;
        private bool _matchWholeWord;
        private bool _onlyEditableValues;
        private IEnumerable<string> _replacementEnumTypeValues;


        #endregion Comandos

        #region Propiedades

        /// <summary>
        /// Public and static, and replaced by every constructor, so static handlers record into the
        /// stacks of the most recently constructed view model.
        /// </summary>
        public static UnDoRedo UndoRedo;
        private int newItemsAmount;
        private readonly IEventAggregator eventAggregator;


        public MainViewModel()
        {
            // UndoRedo must exist before SuperG is assigned, because the SuperG setter clears its
            // stacks.
            UndoRedo = new UnDoRedo();
            SuperG = new SuperGroup();

            // Used only by ApplyGroupedDataUnitValueChangesCommand to publish its event.
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
        }

        /// <summary>
        /// Each overload wraps a different kind of model root in a new SuperGroup; going through
        /// SuperG resets undo history, search text and NewItemsAmount.
        /// </summary>
        public void LoadVMData(Header iedHeaderModel)
        {
            SuperG = new SuperGroup(iedHeaderModel);
        }

        public void LoadVMData(Group featuresModel)
        {
            SuperG = new SuperGroup(featuresModel);
        }

        public void LoadVMData(ResourceGroup resGroupModel, string groupId)
        {
            SuperG = new SuperGroup(resGroupModel, groupId);
        }

        public void LoadVMData(ReferenceGroup refGroupModel, string resGroupId)
        {
            SuperG = new SuperGroup(refGroupModel, resGroupId);
        }

        public void LoadVMData(HierarchyGridFeatures hierarchyGrid)
        {
            SuperG = new SuperGroup(hierarchyGrid);
        }

        public void LoadVMData(DataUnit dataUnit)
        {
            SuperG = new SuperGroup(dataUnit);
        }


        public bool MatchCase
        {
            get { return _matchCase; }
            set
            {
                // The setter runs even when the value is unchanged. It drops the cached enumerator
                // and hides the counter, so the next search is built again with the new option.
                _matchingElementsEnumerator = null;
                SearchResultVisibility = false;
                _matchCase = value;
                OnPropertyChanged(nameof(MatchCase));
            }
        }


        public bool MatchWholeWord
        {
            get { return _matchWholeWord; }
            set
            {
                _matchingElementsEnumerator = null;
                SearchResultVisibility = false;
                _matchWholeWord = value;
                OnPropertyChanged(nameof(MatchWholeWord));
            }
        }

        public bool OnlyEditableValues
        {
            get { return _onlyEditableValues; }
            set
            {
                _matchingElementsEnumerator = null;
                SearchResultVisibility = false;
                _onlyEditableValues = value;
                OnPropertyChanged(nameof(OnlyEditableValues));
            }
        }

        private string _searchText = string.Empty;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Setting the same text again keeps the active search and its position.
                if (value == _searchText) return;
                _searchText = value;
                _matchingElementsEnumerator = null;//Invalida enumerador
                SearchResultVisibility = false;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public int SearchIndex
        {
            get { return _searchIndex; }
            set
            {
                _searchIndex = value;
                OnPropertyChanged(nameof(SearchIndex));
            }
        }

        public int SearchCount
        {
            get { return _searchCount; }
            set
            {
                _searchCount = value;
                OnPropertyChanged(nameof(SearchCount));
            }
        }

        public bool SearchResultVisibility
        {
            get { return _searchResultVisibility; }
            set
            {
                _searchResultVisibility = value;
                OnPropertyChanged(nameof(SearchResultVisibility));
            }
        }

        /// <summary>
        /// ReplaceElement casts this to string, so it must hold a string when a replace runs.
        /// </summary>
        private object _replacementValue = string.Empty;
        public object ReplacementValue
        {
            get { return _replacementValue; }
            set
            {
                if (value == _replacementValue) return;
                _replacementValue = value;
            }
        }

        private string _replacementValueType = string.Empty;
        /// <summary>
        /// Filled by CanExecuteReplace from the BType of the current match, each time the command's
        /// state is queried.
        /// </summary>
        public string ReplacementValueType
        {
            get { return _replacementValueType; }
            set
            {
                _replacementValueType = value;
                OnPropertyChanged(nameof(ReplacementValueType));
            }
        }

        /// <summary>
        /// Filled only when the current match has BType "EnumType"; otherwise it keeps its previous
        /// list.
        /// </summary>
        public IEnumerable<string> ReplacementEnumTypeValues
        {
            get { return _replacementEnumTypeValues; }
            set
            {
                _replacementEnumTypeValues = value;
                OnPropertyChanged(nameof(ReplacementEnumTypeValues));
            }
        }

        /// <summary>
        /// Reset to 1 on every SuperG assignment.
        /// </summary>
        public int NewItemsAmount
        {
            get { return newItemsAmount; }
            set
            {
                newItemsAmount = value;
                OnPropertyChanged(nameof(NewItemsAmount));
            }
        }




        /// <summary>
        /// Unlike the other commands, these are created once when the type is initialized. Their
        /// handlers are static and find the SuperGroup from the element itself.
        /// </summary>
        private static DelegateCommand<CustomViewModelBase> _setSelectedElement = new DelegateCommand<CustomViewModelBase>(SetSelectedElement);
        private static DelegateCommand<CustomViewModelBase> _showInFloatingWindowCommand = new DelegateCommand<CustomViewModelBase>(ShowInFloatingWindow);
        private static DelegateCommand<AttributeVM> _showModelSelectionCommand = new DelegateCommand<AttributeVM>(ShowModelSelection);



        public SuperGroup SuperG
        {
            set
            {
                TracerScreen.WriteLineTime("set superG");
                // A null value is ignored, so the current group and its undo history stay as they
                // were.
                if (value != null)
                {
                    superG = value;
                    // Back-reference that ShowInFloatingWindow uses to get from a static handler
                    // to this view model.
                    superG.MainVM = this;
                    // Undo history is cleared so it does not carry over into the newly loaded
                    // group.
                    UndoRedo.ClearStacks();
                    // Through the SearchText setter, this also invalidates the cached enumerator
                    // when the text was not already empty.
                    SearchText = string.Empty;
                    NewItemsAmount = 1;
                    OnPropertyChanged(nameof(SuperG));
                }
            }

            get { return superG; }
        }

        public CustomViewModelBase FloatingWindowDataContext { get; set; }

        /// <summary>
        /// Static, so there is at most one floating window across all instances;
        /// ShowInFloatingWindow closes the previous one before opening another.
        /// </summary>
        private static FloatingView floatingWindow;

        private bool _isGroupedDataPresent;
        public bool IsGroupedDataPresent
        {
            get
            {
                return _isGroupedDataPresent;
            }
            set
            {
                _isGroupedDataPresent = value;
                // Only true expands the children; setting false leaves the expansion as it is.
                if (_isGroupedDataPresent)
                {
                    VMOperations.ExpandCollapseChildren(superG, true);
                }

                OnPropertyChanged(nameof(IsGroupedDataPresent));
            }
        }

        #endregion Propriedades
        
        #region Commands
        
        #region Data modification commands


        public static ICommand DeleteElementCommand
        {
            get
            {
                // A new command object is built on each read, so bindings that read this property
                // at different times hold different objects.
                _deleteElement = new DelegateCommand<CustomViewModelBase>(DeleteDataUnit, CanExecuteDeleteElement);
                return _deleteElement;
            }
        }

        public static ICommand DeleteElementsCommand
        {
            get
            {
                _deleteElements = new DelegateCommand<IList>(DeleteElements, CanExecuteDeleteElements);
                return _deleteElements;
            }
        }

        public static ICommand AddElementCommand
        {
            get
            {
                _addElement = new DelegateCommand<CustomViewModelBase>(AddDataUnit);
                return _addElement;
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                if (_searchElement == null)
                {
                    // Built once and cached. It can run only with non-empty search text; the bool
                    // argument gives the direction, with true meaning forward.
                    _searchElement = new DelegateCommand<bool>(SearchElement, n => SearchText != string.Empty);
                }

                return _searchElement;
            }
        }

        public ICommand ReplaceCommand
        {
            get
            {
                if (_replaceElement == null)
                {
                    _replaceElement = new DelegateCommand<string>(ReplaceElement, CanExecuteReplace);
                }

                return _replaceElement;
            }
        }

        public ICommand ReplaceSelectedChildrensAtribValuesCommand
        {
            get
            {
                // Built anew on every read, like the undo, redo and add-item commands.
                _replaceSelectedAtribValues = new DelegateCommand<IDummyManager>(ReplaceSelectedChildrenAttribsValue, CanExecuteReplaceSelectedChildrenAttribsValue);
                return _replaceSelectedAtribValues;
            }
        }

        public ICommand UndoCommand
        {
            get
            {
                // Binds to the UndoRedo instance current at the time of reading; a command read
                // before another MainViewModel was constructed still targets the old instance.
                _undoCommand = new DelegateCommand(UndoRedo.Undo, UndoRedo.CanUndo);
                return _undoCommand;
            }
        }

        public ICommand RedoCommand
        {
            get
            {
                _redoCommand = new DelegateCommand(UndoRedo.Redo, UndoRedo.CanRedo);
                return _redoCommand;
            }
        }


        public ICommand AddItemCommand
        {
            get
            {
                _addItem = new DelegateCommand<int>(AddItemAndCopyFromDummy, CanExecuteAddItem);
                return _addItem;
            }
        }

        public static ICommand ImageFileSelectorCommand
        {
            get
            {
                _imageFileSelector = new DelegateCommand<AttributeVM>(ImageFileSelect);
                return _imageFileSelector;
            }
        }

        public static ICommand StdFileSelectorCommand
        {
            get
            {
                _stdFileSelector = new DelegateCommand<AttributeVM>(StdFileSelect);
                return _stdFileSelector;
            }
        }

        public static ICommand FolderSelectorCommand
        {
            get
            {
                _folderSelector = new DelegateCommand<AttributeVM>(FolderSelect);
                return _folderSelector;
            }
        }

        public ICommand CallElementCommand
        {
            get
            {
                _callSelectedElement = new DelegateCommand<DataUnit>(element =>
                {
                    element.SelectMe();
                });
                return _callSelectedElement;
            }
        }

        public ICommand ClearAtribValuesCommand
        {
            get
            {
                _clearAtribValues = new DelegateCommand(ClearAtribValues);
                return _clearAtribValues;
            }
        }

        public static ICommand SetSelectedElementCommand => _setSelectedElement;

        public static ICommand ShowInFloatingWindowCommand => _showInFloatingWindowCommand;

        public static ICommand ShowModelSelectionCommand => _showModelSelectionCommand;

        public ICommand ClearSelectedAtribCommand => new DelegateCommand(ClearSelectedAtrib);

        /// <summary>
        /// Assumes SuperG.SelectedStereoGroup is set when the command executes.
        /// </summary>
        public ICommand ResetDummyCommand => new DelegateCommand(() => SuperG.SelectedStereoGroup.ResetDummy());

        #endregion Data modification commands


        #region Attribute Commands

        private static DelegateCommand<AttributeVM> _setAttribValueToDefault = new DelegateCommand<AttributeVM>(SetAttribValueToDefault);


        public static ICommand SetAttribValueToDefaultCommand => _setAttribValueToDefault;

        public ICommand SetAllValuesToDefaultCommand => new DelegateCommand(() => SuperG.Model.SetChildrenAttribsValueToDefaultValue(setDummies: true));

        /// <summary>
        /// Publishes the event with a null payload; this view model does nothing more itself.
        /// </summary>
        public ICommand ApplyGroupedDataUnitValueChangesCommand => new DelegateCommand(() => eventAggregator.GetEvent<ApplyGroupedDataUnitValueChangesEvent>().Publish(null));


        #endregion Attribute Commands

        #endregion Commands

        #region Acciones

        #region Data Modification

        /// <summary>
        /// The selection is mapped to its models and removed in one call, and the result of that
        /// call becomes a single undo entry for the whole selection.
        /// </summary>
        private static void DeleteElements(IList elementsToRemove)
        {
            var dataUnitsList = elementsToRemove.Cast<CustomViewModelBase>().Select(itemVM => itemVM.Model).ToList();
            UndoRedo.InsertInUnDoRedoForDeleteElements(DataOperators.RemoveDataUnit(dataUnitsList));
        }

        /// <summary>
        /// Rule: nothing is deletable from a null or empty list. Every item needs an editable
        /// parent and a model whose Userdata is exactly "true", which is the mark AddDataUnit and
        /// AddItemAndCopyFromDummy set. One fixed unit in a mixed selection disables the whole
        /// command.
        /// </summary>
        private static bool CanExecuteDeleteElements(IList itemsToRemove)
        {
            if (itemsToRemove == null)
                return false;
            else if (itemsToRemove.Count == 0)
                return false;

            return itemsToRemove.Cast<CustomViewModelBase>().All(item => item.Parent.Editable && item.Model.Userdata == "true");
        }


        private static void DeleteDataUnit(CustomViewModelBase element)
        {
            // A single delete reuses the list path, so it also produces one undo entry.
            DeleteElements(new List<CustomViewModelBase>() { element });
        }

        private static bool CanExecuteDeleteElement(CustomViewModelBase element)
        {
            // Unlike the list version, this also rejects an element that has no parent.
            if (VMOperations.IsNull(element) || VMOperations.IsNull(element.Parent))
                return false;

            return element.Parent.Editable && element.Model.Userdata == "true";
        }


        private static void AddDataUnit(CustomViewModelBase parent)
        {
            // The new unit's type comes from the parent's SelectedChildType stereotype. A null
            // result means nothing was added, and no undo entry is recorded.
            var dataUnitToAdd = DataOperators.AddDataUnit(parent.Model, parent.SelectedChildType.Stereotype);
            if (dataUnitToAdd != null)
            {
                // Marking the unit as user data makes it deletable by the delete commands.
                dataUnitToAdd._userdata = "true";
                UndoRedo.InsertInUnDoRedoForAddElements(dataUnitToAdd);
            }
        }

        #endregion Data Modification
        #region Search and Replace

        private void SearchElement(bool isForward)
        {
            SearchResultVisibility = true;

            // First step of a new search: the list is built once, in reverse for backward, and
            // fixed until something invalidates the enumerator.
            if (_matchingElementsEnumerator == null)
            {
                SearchIndex = 0;
                _searchIsForward = isForward;
                matches = _searchIsForward ? FindMatches(_searchText, SuperG.GetAllChildrenDeep()).ToList()
                    : FindMatches(_searchText, SuperG.GetAllChildrenDeep()).Reverse().ToList();
                SearchCount = matches.Count;
                _matchingElementsEnumerator = matches.GetEnumerator();
            }
            else if (isForward != _searchIsForward)
            {//Cambia de dirección
                _searchIsForward = isForward;
                var currentMatchingElement = _matchingElementsEnumerator.Current;
                matches = matches.Reverse().ToList();
                _matchingElementsEnumerator = matches.GetEnumerator();
                while (currentMatchingElement != _matchingElementsEnumerator.Current)
                {
                    _matchingElementsEnumerator.MoveNext();
                }
            }

            // When the end is reached, the search restarts from the first match in the same
            // direction. With zero matches it stops instead, leaving the counter visible with a
            // count of 0.
            if (!_matchingElementsEnumerator.MoveNext())
            {//No hay más coincidencias
                _matchingElementsEnumerator = null;
                if (SearchCount != 0) SearchElement(isForward);//Vuelve a empezar la búsqueda
                return;
            }

            // Trace with three matches. Forward shows 1, 2, 3, then the restart shows 1 again.
            // Backward from a fresh search first gives -1, which becomes 3, then 2 and 1.
            SearchIndex = isForward ? SearchIndex + 1 : SearchIndex - 1;
            if (SearchIndex < 0)
            {
                SearchIndex = SearchCount;
            }

            var element = _matchingElementsEnumerator.Current;
            SuperG.SelectedElement = element;
            // Expanding the ancestors makes the newly selected match visible in the tree.
            element.ExpandAllParents();
        }

        private void ReplaceElement(string mode)
        {
            if (mode == "All")
            {
                // CanExecuteReplace lets replace-all run only when every match is an editable
                // attribute; any other match is skipped, so the undo entry and the reset below are
                // always reached.
                foreach (AttributeVM atrib in matches.OfType<AttributeVM>())
                {
                    if (!atrib.Editable) continue;
                    // Writes the model value directly rather than atrib.Value; the whole batch is
                    // then recorded by the single undo call below.
                    atrib.ModelAtrib.Value = _Library.StringUtils.Replace(atrib.Value.ToString(), _searchText, (string)_replacementValue);
                }
                UndoRedo.InsertInUnDoRedoForReplaceAttribsValue(matches);
                // The values have changed, so the next search rebuilds the match list.
                _matchingElementsEnumerator = null;
            }
            else
            {
                // CanExecuteReplace allows this mode only when the current match is an
                // AttributeVM.
                var atrib = (AttributeVM)_matchingElementsEnumerator.Current;
                atrib.Value = _Library.StringUtils.Replace(atrib.Value.ToString(), _searchText, (string)_replacementValue);
                // After replacing the text in the current match, the search moves on to the next
                // match.
                SearchElement(true);
            }
        }

        /// <summary>
        /// Returns false with no active search. When the current match has a description, it is
        /// rejected if the attribute is not editable or its description contains the search text.
        /// As a side effect it publishes the replacement type and the enum values for the UI. "All"
        /// also needs every match to pass CanExecuteReplaceAll.
        /// </summary>
        private bool CanExecuteReplace(string mode)
        {//mode = None, All

            if (_matchingElementsEnumerator == null)
            {
                return false;
            }

            if (_matchingElementsEnumerator.Current is AttributeVM atrib)
            {
                if (atrib.Model.Desc != null && (!atrib.Editable ||
                    atrib.Model.Desc.Contains(_searchText))) return false;

                ReplacementValueType = atrib.BType;
                if (atrib.BType == "EnumType")
                {
                    ReplacementEnumTypeValues = atrib.ModelAtrib.GetEnumValues();
                }

                return mode != "All" || CanExecuteReplaceAll(mode);
            }

            return false;
        }

        /// <summary>
        /// mode is not read; the check covers the whole match list, not only the current element.
        /// </summary>
        private bool CanExecuteReplaceAll(string mode)
        {//mode = None, All
            return matches.All(elem => elem is AttributeVM atrib && atrib.Editable);
        }

        /// <summary>
        /// Each selected child takes its attribute values from the dummy child with the same name.
        /// SingleOrDefault throws if two dummy children share a name. The whole selection becomes
        /// one undo entry.
        /// </summary>
        private void ReplaceSelectedChildrenAttribsValue(IDummyManager stereoGroup)
        {
            foreach (var targetCustomVM in stereoGroup.SelectedChildren)
            {
                stereoGroup.DummyItem.Children.SingleOrDefault(dat => dat.Name == targetCustomVM.Name).CopyAttributeValues(targetCustomVM);
            }
            UndoRedo.InsertInUnDoRedoForReplaceAttribsValue(stereoGroup.SelectedChildren);
        }

        private bool CanExecuteReplaceSelectedChildrenAttribsValue(IDummyManager stereoGroup)
        {
            // Disabled for a null group or for a null or empty selection.
            if (stereoGroup == null || stereoGroup.SelectedChildren == null || !stereoGroup.SelectedChildren.Any())
                return false;

            var selectedChildrenValidAndRepited = stereoGroup.SelectedChildren.Where(ch => ch != null).ToList();
            var selectedAttribsVM = selectedChildrenValidAndRepited.GetChildren(n => n.Children).OfType<AttributeVM>().ToList();
            // Disabled when the selection contains attributes and every one of them is read-only.
            if (selectedAttribsVM.Any())
            {
                if (selectedAttribsVM.All(at => at.IsReadOnly)) return false;
            }

            // Distinct names of the selected children; the dummy attributes under the dummy
            // children with those names must then pass CheckAttribs.
            var selectedChildNames = selectedChildrenValidAndRepited.GroupBy(child => child.Name).Select(grp => grp.First().Name);
            return stereoGroup.DummyItem.Children.Where(child => selectedChildNames.Contains(child.Name)).GetChildren(n => n.Children).OfType<AttributeVM>().ToArray().CheckAttribs();
        }

        /// <summary>
        /// Only direct selected children that are editable attributes are cleared, by writing an
        /// empty string to the model. The undo entry covers the whole selection, even when nothing
        /// was cleared.
        /// </summary>
        private void ClearAtribValues()
        {
            var selectedChildren = SuperG.SelectedStereoGroup.SelectedChildren;
            if (selectedChildren != null)
            {
                selectedChildren.Where(child => child is AttributeVM).Cast<AttributeVM>()
                    .Where(at => at.Editable)
                    .ForEach(at => at.ModelAtrib.Value = string.Empty);

                UndoRedo.InsertInUnDoRedoForReplaceAttribsValue(selectedChildren);
            }
        }

        private void ClearSelectedAtrib()
        {
            if (SuperG.SelectedElement is AttributeVM atrib && atrib.Editable)
            {
                // Uses the model's ProperEmptyVal rather than an empty string, and goes through
                // atrib.Value, unlike ClearAtribValues.
                atrib.Value = atrib.ModelAtrib.ProperEmptyVal();
            }
        }

        private static void SetAttribValueToDefault(AttributeVM attributeVM)
        {
            attributeVM.Value = attributeVM.ModelAtrib.DefaultValue;
        }

        #endregion Search and Replace

        #region Add Items

        /// <summary>
        /// Clones the dummy's model itemAmount times into the selected group. The clones are marked
        /// as user data so that they can be deleted, and they are recorded as one undo entry. The
        /// dummy's constraints are then checked again.
        /// </summary>
        private void AddItemAndCopyFromDummy(int itemAmount)
        {
            var newElements = DataOperators.CloneDataUnit(SuperG.SelectedStereoGroup.DummyItem.Model, SuperG.SelectedStereoGroup.SelectedGroup.Model, itemAmount);
            newElements.ForEach(item => item._userdata = "true");
            UndoRedo.InsertInUnDoRedoForAddElements(newElements);
            SuperG.SelectedStereoGroup.DummyItem.CheckConstraintsOnDummy(false);
        }


        /// <summary>
        /// itemAmount is not read; the selected stereo group alone decides.
        /// </summary>
        private bool CanExecuteAddItem(int itemAmount)
        {
            if (VMOperations.IsNull(SuperG.SelectedStereoGroup))
                return false;

            return SuperG.SelectedStereoGroup.CanAddItem();
        }
        #endregion Add Items

        #region SetFileName & SetDirectory

        private static void ImageFileSelect(AttributeVM attrib)
        {
            if (attrib.IsReadOnly) 
                return;

            var fileDialog = new OpenFileDialog();

            string filename;
            
            #region actualizar la tool con la imagen que tiene seleccionada

            // When the current value refers to an image that comes from a file, the dialog opens
            // with that file name already selected.
            if (!string.IsNullOrEmpty(attrib.Value.ToString()))
            {
                CYMEMEX_HMI_ImgMngr.GetInfoFromRef(attrib.Value.ToString(), out var imgType, out var imgOrigin, out filename);
                if (imgOrigin == CYMEMEX_HMI_ImgMngr.imgOrigen.FILE)
                {
                    fileDialog.FileName = filename;
                }
            }
            #endregion
            fileDialog.InitialDirectory = ApplicationOptionsManager.AppOptionsManager.PathForImages;

            if (fileDialog.ShowDialog() == false)
                return;

            // Remembers the chosen folder for the next time the dialog opens.
            ApplicationOptionsManager.AppOptionsManager.PathForImages = fileDialog.FileName.ExtractPathFromFullPath();
            var newFileName = fileDialog.SafeFileName;
            // SafeFileName has no folder part, so LastIndexOf returns -1 and the whole name is
            // kept.
            var shortFileName = newFileName.Substring(newFileName.LastIndexOf('\\') + 1);
            var foundedFilePath = GlobalVariables.IToolTempImagesFolderPath + shortFileName;
            // If no file with this name exists in the temp images folder, the loop is skipped and
            // the file is copied below.
            if (!File.Exists(foundedFilePath)) foundedFilePath = null;
            // A file with the same name and the same contents is reused. Otherwise an underscore
            // is added before the extension and the search is repeated. Example: logo.png exists
            // with different contents, so logo_.png is tried; if that also differs, logo__.png is
            // tried.
            while (foundedFilePath != null && !FileUtils.FilesAreEqual(fileDialog.FileName, foundedFilePath))
            {
                //If file equal to reference dont bother. If not equal rename and change ref.
                newFileName = newFileName.Split('.')[0] + "_." + newFileName.Split('.')[1];
                foundedFilePath = Directory.GetFiles(GlobalVariables.IToolTempImagesFolderPath)
                    .SingleOrDefault(file => file.EndsWith(newFileName));
            }

            // Copies only when no identical file under the chosen name is already in the temp
            // folder.
            if (foundedFilePath == null)
            {
                CYMEMEXFileMngr.Try2FileCopy(fileDialog.FileName, GlobalVariables.IToolTempImagesFolderPath + newFileName);
            }
            // Stores only the file name, with the image:file: prefix, not the folder.
            attrib.Value = "image:file:" + newFileName;
        }

        private static void StdFileSelect(AttributeVM attrib)
        {
            // The dialog opens on the current value, which must be a string for the cast.
            var fileDialog = new OpenFileDialog { FileName = (string)attrib.Value };

            if (fileDialog.ShowDialog() == false)
                return;

            // Stores the file name without its folder.
            attrib.Value = fileDialog.SafeFileName;
        }

        private static void FolderSelect(AttributeVM attrib)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = (string)attrib.Value
            };

            // The value changes only when the dialog returns OK, and then holds the full folder
            // path.
            if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            attrib.Value = fbd.SelectedPath;
        }

        #endregion Set FileName & SetDirectory

        public void SelectElement(DataUnit element)
        {
            TracerScreen.WriteLineTime("1 SelectElement(DataUnit element={0})", element);
            // Finds the view model that wraps this model. If none does, null is assigned; if
            // several do, SingleOrDefault throws.
            var customVM = SuperG.GetAllChildrenDeep().SingleOrDefault(vm => vm.Model == element);
            SuperG.SelectedElement = customVM;
        }

        private static void SetSelectedElement(CustomViewModelBase element)
        {
            // A static handler has no instance, so it reaches the owning group through the
            // element's ancestors.
            element.GetParent<SuperGroup>().SelectedElement = element;
        }

        private static void ShowInFloatingWindow(CustomViewModelBase element)
        {
            var mainVm = element.GetParent<SuperGroup>().MainVM;
            // The data context is set before the view is constructed from mainVm.
            mainVm.FloatingWindowDataContext = element;
            floatingWindow?.Close();
            floatingWindow = new FloatingView(mainVm);
            floatingWindow.Show();
        }

        private static void ShowModelSelection(AttributeVM element)
        {
            NewProjectNS modelSelection = null;
            // modelSelection is filled by reference, and the value changes only when the dialog
            // reports true.
            if (GlobalCommands.DisplayAndSelectIEDFamily(ref modelSelection, false, true) == true)
            {
                element.Value = modelSelection.SelectedModel;
            }
        }

        #endregion Actions

        #region Methods

        /// <summary>
        /// A lazy iterator over elements whose models are shown; SearchElement calls ToList at
        /// once, so the options are read when the search is built. Attributes match on their value,
        /// using the enum value for "EnumType". An element under a ResourceGroup can also match on
        /// its description when OnlyEditableValues is off, so one attribute can be yielded twice.
        /// </summary>
        private IEnumerable<CustomViewModelBase> FindMatches(string searchText, IEnumerable<CustomViewModelBase> elements)
        {
            var elementsShowed = elements.Where(el => el.Model.Show);
            foreach (CustomViewModelBase element in elementsShowed)
            {
                if (element is AttributeVM atrib && atrib.Value != null && (atrib.Editable || !OnlyEditableValues))
                {
                    string atribValueStr;
                    if (atrib.BType == "EnumType")
                        atribValueStr = atrib.EnumValue;
                    else
                        atribValueStr = atrib.Value.ToString();
                    if (_Library.StringUtils.CompareStrings(searchText, atribValueStr, 
                        MatchCase, MatchWholeWord)) yield return atrib;
                }

                if (!OnlyEditableValues && element.GetParent<ResourceGroup>() != null &&
                    _Library.StringUtils.CompareStrings(searchText, element.Model.Desc, 
                        MatchCase, MatchWholeWord)) yield return element;
            }
        }

        #endregion Methods
    }
}
