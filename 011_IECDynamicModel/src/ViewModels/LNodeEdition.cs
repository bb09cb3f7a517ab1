/*
 * Supports creating or editing one logical node inside a logical device. The user picks a prefix,
 * an instance and an LN class, and then picks which data objects and attributes the node should
 * hold. Choosing a class name runs a chain of setters: the class name setter, then the
 * SelectedLNClass setter, which works out the next free instance and rebuilds a tree of nested
 * view models (LNClassVM, then DataObjectVM, then SubDataObjectVM and DataAttributeVM) from the
 * NSD definitions. The editing constructor replays an existing node's data objects onto that fresh
 * tree. Validation goes through IDataErrorInfo: the indexer records per-field flags in a shared
 * array, and CanFinishEdit reads that array. BaseDataVM applies presence-condition rules such as
 * mandatory, all-or-none and at-least-one whenever a selection changes.
 */
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using IECDynamicModel.NSDSchemaV2;
using IECDynamicModel.Views;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using System.ComponentModel.Design;
using Cymemex.Common.Infrastructure;
using System.Collections.ObjectModel;
using Cymemex.Common.ICFDataManager.Models;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;

namespace IECDynamicModel.ViewModels
{
    /// <summary>
    /// Per-field messages come from the indexer, while the object-level Error stays empty, so a
    /// binding sees problems only for the property that it validates.
    /// </summary>
    public class LNodeEdition : ViewModelBase, IDataErrorInfo
    {
        #region Fields
        
        /// <summary>
        /// Stays null when a new node is being created. It is set only by the editing constructor,
        /// and the LLN0 check and the duplicate-instance check use it so that the edited node is
        /// not counted against itself.
        /// </summary>
        LNodeVM editedLN = null;
        LDeviceVM targetLD;
        string selectedPrefix;
        int selectedInst;
        string selectedLNClassName;
        /// <summary>
        /// Besides holding the current class, this serves as the template that is cloned when the
        /// user types a valid class name that is not in the NSD list.
        /// </summary>
        LNClass selectedLNClass = null;
        LNClassVM selectedLNClassVM;
        UserCDC _selectedUserCDC;
        #endregion

        #region Constructors

        /// <summary>
        /// LLN0 is left out of the pickable names. Until a class is chosen, SelectedLNClassVM stays
        /// null, so CanFinishEdit returns false and the add-extended-DO command is disabled.
        /// </summary>
        public LNodeEdition(LDeviceVM targetLD)
        {
            SelectedPrefix = "";
            this.targetLD = targetLD;
            LNClasses = new ObservableCollection<string>(
                NSDInfo.LNClasses.Where(ln => ln.Name != "LLN0").Select(ln => ln.Name)
                );
            IsPrefInstClassEnabled = true;
        }

        /// <summary>
        /// The base constructor gets the parent cast as LDeviceVM. editedLN must be assigned before
        /// SelectedLNClassName: ValidateLNClass compares the LD's LLN0 against editedLN, and if
        /// that check fails no SelectedLNClassVM is built and the loops below would dereference
        /// null.
        /// </summary>
        public LNodeEdition(LNodeVM lnodeVM) : this((lnodeVM.Parent as LDeviceVM))
        {
            editedLN = lnodeVM;
            SelectedLNClassName = lnodeVM.LNclassNSD.Name;
            // This must follow the class name assignment, because the class setter overwrites the
            // instance with "highest + 1". For example, an existing node with Inst "3" gets 4 from
            // the setter (if it is the highest), and this line restores 3. int.Parse throws if the
            // instance is not numeric.
            selectedInst = string.IsNullOrEmpty(lnodeVM.Inst) ? 0 : int.Parse(lnodeVM.Inst);
            SelectedLNDesc = lnodeVM.Model.desc;
            SelectedPrefix = lnodeVM.Prefix;
            // An LLN0 node (tLN0 model) keeps its prefix, instance and class locked.
            IsPrefInstClassEnabled = !(lnodeVM.Model is tLN0);
            // The first pass matches existing data objects to the NSD list by exact name. An
            // extended DO ("E") that has no NSD match is recreated as a placeholder.
            // Multi-instance names such as "Ind2" do not match exactly, so here they resolve to
            // null and are skipped. The second pass handles them.
            foreach (var origDo in lnodeVM.DOs)
            {
                DataObjectVM dataoObjVM = SelectedLNClassVM.DataObjectVMList.SingleOrDefault(d => d.Name == origDo.Name);
                if (dataoObjVM == null && origDo.PresCond == "E")
                {
                    dataoObjVM = AddExtendedDO(origDo);
                }
                dataoObjVM?.SetSelectionState(origDo);
            }

            // The second pass covers multi-instance DOs and deselects any single DO that the node
            // lacks, which overrides the defaults set by Initialize.
            foreach (var dataoObjVM in SelectedLNClassVM.DataObjectVMList)
            {
                if (dataoObjVM.IsMulti)
                {
                    // Counts instances by stripping trailing digits. For example, existing Ind1,
                    // Ind2 and Ind3 give Instances = InstancesInit = 3, so SelectionModified
                    // starts false, and the selection state is copied from the first match.
                    var res = lnodeVM.DOs.Where(d => dataoObjVM.Name == d.Name.TrimEndDigits());
                    dataoObjVM.InstancesInit = dataoObjVM.Instances = res.Count();
                    if (dataoObjVM.Instances > 0)
                    {
                        dataoObjVM.IsSelected = true;
                        dataoObjVM.SetSelectionState(res.First());
                    }
                }
                else
                {
                    if (!lnodeVM.DOs.Any(d => d.Name == dataoObjVM.Name))
                        dataoObjVM.IsSelected = false;
                }
            }
        }

        #endregion constructors

        public bool IsPrefInstClassEnabled { get; private set; }

        /// <summary>
        /// Raising SelectedInst as well makes the binding re-check the instance, because its
        /// uniqueness test uses the string prefix + class + instance.
        /// </summary>
        public string SelectedPrefix
        {
            get { return selectedPrefix; }
            set
            {
                selectedPrefix = value;
                OnPropertyChanged("SelectedPrefix");
                OnPropertyChanged("SelectedInst");
            }
        }

        public int SelectedInst
        {
            get { return selectedInst; }
            set
            {
                selectedInst = value;
                OnPropertyChanged("SelectedInst");
            }
        }
        
        public string SelectedLNDesc { get; set; }
        
        public ObservableCollection<string> LNClasses { get; private set; }

        /// <summary>
        /// A null value is ignored. Any other name is stored even when invalid, so the indexer can
        /// report it, but only a valid name replaces SelectedLNClass.
        /// </summary>
        public string SelectedLNClassName
        {
            get { return selectedLNClassName; }
            set
            {
                if (value == null)
                    return;

                selectedLNClassName = value;
                if (ValidateLNClass(selectedLNClassName))
                {  
                    LNClass selection = NSDInfo.LNClasses.SingleOrDefault(ln => ln.Name == selectedLNClassName);
                    // The name passed ValidateLNClass but is not in NSD, for example "ABCD". It is
                    // added to the list and built either as a renamed clone of the current class,
                    // which keeps its data objects, or as an empty LNClass if no class was chosen
                    // yet.
                    if (selection == null)
                    {
                        LNClasses.Add(selectedLNClassName);
                        
                        if (selectedLNClass != null)
                        {
                            selection = DataOperators.CloneObject(selectedLNClass);
                            selection.Name = selectedLNClassName;
                        }
                        else
                        {
                            selection = new LNClass(selectedLNClassName);
                        }                        
                    }
                    SelectedLNClass = selection;
                }
                OnPropertyChanged("SelectedLNClassName");
                OnPropertyChanged("SelectedInst");
            }
        }

        /// <summary>
        /// The value must not be null, since its Name is read. Setting it rebuilds
        /// SelectedLNClassVM and discards all earlier data-object selections.
        /// </summary>
        public LNClass SelectedLNClass
        {
            get { return selectedLNClass; }
            set
            {
                selectedLNClass = value;
                if (selectedLNClass.Name != "LLN0")
                {
                    // Picks the node of this class with the highest numeric instance. For example,
                    // instances "1" and "4" give 5, and no such node gives 1. Convert.ToInt32
                    // throws if a same-class instance is not numeric. For LLN0 the instance is
                    // left untouched.
                    LNodeVM maxLnOfSameClass =
                        targetLD.LNodes.Where(ln => ln.LNClass == selectedLNClass.Name && !string.IsNullOrEmpty(ln.Inst)).OrderBy(ln => Convert.ToInt32(ln.Inst)).LastOrDefault();
                    if (maxLnOfSameClass != null && string.IsNullOrEmpty(maxLnOfSameClass.Inst))
                        SelectedInst = 0;
                    else
                        SelectedInst = (maxLnOfSameClass == null) ? 1 : int.Parse(maxLnOfSameClass.Inst) + 1;
                }
                // The root-LD flag decides which mandatory LLN0 data objects get locked.
                SelectedLNClassVM = new LNClassVM(selectedLNClass, targetLD.IsRootLD);
                OnPropertyChanged("SelectedInst");
            }
        }

        public LNClassVM SelectedLNClassVM
        {
            get { return selectedLNClassVM; }
            set
            {
                selectedLNClassVM = value;
                OnPropertyChanged("SelectedLNClassVM");
            }
        }

        public List<UserCDC> ConfigurableCDCs { get { return DOVM.ConfigurableCDCs; } }

        /// <summary>
        /// Choosing a CDC that has variants preselects its first variant. Otherwise the variant is
        /// cleared. The notifications refresh the variant list and its visibility in the view.
        /// </summary>
        public UserCDC SelectedUserCDC
        {
            get { return _selectedUserCDC; }
            set
            {
                _selectedUserCDC = value;

                if (_selectedUserCDC != null && _selectedUserCDC.Variants.AnyAndNotNull())
                {
                    SelectedVariant = _selectedUserCDC.Variants[0];
                    CDCHasVariants = true;
                }
                else
                {
                    SelectedVariant = null;
                    CDCHasVariants = false;
                }
                OnPropertyChanged("CDCHasVariants");
                OnPropertyChanged("SelectedVariant");
                OnPropertyChanged("ConfigurableCDCVariants");
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when the selected CDC has no variants.
        /// </summary>
        public List<string> ConfigurableCDCVariants
        {
            get
            {
                if (_selectedUserCDC != null && _selectedUserCDC.Variants.AnyAndNotNull())
                {
                    return _selectedUserCDC.Variants;
                }
                return null;
            }
        }

        public string SelectedVariant { get; set; }
        public bool CDCHasVariants { get; set; }

        /// <summary>
        /// A new command is created on each get. It is enabled only once a user CDC is chosen and a
        /// class view model exists.
        /// </summary>
        public ICommand AddExtendedDOCommand
        {
            get { return new DelegateCommand(() => AddExtendedDO(), () => SelectedUserCDC != null && SelectedLNClassVM != null); }
        }

        /// <summary>
        /// Adds a placeholder DO named "Extended" with the chosen CDC and variant. Adding a second
        /// one before renaming the first makes the DataObjectVM name check report "Duplicate Name".
        /// </summary>
        void AddExtendedDO()
        {
            var dataObjPlaceHolder = new DataObject()
            {
                Name = "Extended",
                Type = SelectedUserCDC.id,
                PresCond = "E",
                Variant = SelectedVariant
            };
            AddExtendedDO(dataObjPlaceHolder);
        }
         
        /// <summary>
        /// Used by the editing constructor to rebuild an existing extended DO, taking its name, CDC
        /// type and variant from the existing DOVM.
        /// </summary>
        public DataObjectVM AddExtendedDO(DOVM origDo)
        { 
            var dataObjPlaceHolder = new DataObject()
            {
                Name = origDo.Name,
                Type = origDo.Model.cdc,
                PresCond = "E",
                Variant = origDo.Variant
            };            
            return AddExtendedDO(dataObjPlaceHolder);
        }

        /// <summary>
        /// The new DO starts selected with its dataNs attribute selected and locked. It lives only
        /// in the current class view model, so changing the class discards it.
        /// </summary>
        DataObjectVM AddExtendedDO(DataObject dataObj)
        {
            var dataObjPlaceHolder = new DataObjectVM(dataObj, SelectedLNClassVM);
            
            dataObjPlaceHolder.IsSelected = true;
            dataObjPlaceHolder.DataNsSelected(true);
            SelectedLNClassVM.DataObjectVMList.Add(dataObjPlaceHolder);
            return dataObjPlaceHolder;
        }

        public ICommand FinishEditCommand
        {
            get
            {
                return new DelegateCommand(() => { }, CanFinishEdit);
            }
        }

        /// <summary>
        /// Editing can finish only when a class is loaded, no field flag in errors is set and no
        /// data object reports a name error. The flags are updated only when the indexer is
        /// queried, so they reflect the last validation.
        /// </summary>
        private bool CanFinishEdit()
        {
            if (SelectedLNClassVM != null &&
                errors.All(e => !e) &&
                SelectedLNClassVM.DataObjectVMList.All(dovm => String.IsNullOrEmpty(dovm.Error)))
            {
                return true;

            }
            return false;
        }
        bool lNClassError;

        /// <summary>
        /// Index 0 is the prefix, 1 is the instance and 2 is the class, as filled by the indexer.
        /// </summary>
        bool[] errors = new bool[3];

        /// <summary>
        /// Writes defaults into the DAIs of a DOI. Only plain user-CDC attributes are used, meaning
        /// those with no Reftype, no Ref entries and a non-null Default. The DO description is then
        /// written to the "d" DAI when that DAI exists.
        /// </summary>
        public void SetDefaultValues(tDOI doi, LNodeEdition.DataObjectVM dataObjVM)
        {
            if (dataObjVM == null)
                return;

            //Get elements marked with Default
            if (dataObjVM.UserCDC != null)
            {
                foreach (var at in dataObjVM.UserCDC.At.Where(at => at.Reftype == null && !at.Ref.Any() && at.Default != null))
                {
                    // A conditional attribute gets its default only when its condition matches.
                    // Single throws unless exactly one condition in Conditions has that name.
                    if (!String.IsNullOrEmpty(at.Condition))
                    {
                        var condition = dataObjVM.Conditions.Single(cond => at.ConditionName.Equals(cond.Name));
                        // The bool is compared as lower-case text. For example, a condition Value
                        // of true gives "True", lowered to "true", which matches a ConditionVal of
                        // "true".
                        if (!at.ConditionVal.Equals(condition.Value.ToString().ToLower()))
                            continue;
                    }

                    tDAI dai = doi.GetDAI(at.Name);
                    if (dai != null)
                        dai.SetValue(at.Default);
                }
            }
            
            tDAI desc = doi.GetDAI("d");
            if (desc != null)
                desc.SetValue(dataObjVM.Desc);
        }
        #region Validation

        /// <summary>
        /// Any class except LLN0 must be exactly four capital letters. "XCBR" passes. "XCBR1" fails
        /// because the only match, "XCBR", is not the whole name. "ABCDEFGH" fails because it
        /// yields two matches.
        /// </summary>
        private bool ValidateLNClass(string lnClass)
        {
            if (lnClass == "LLN0")
            {
                // When a new node is created, editedLN is null, so this returns true only when the
                // LD has no LLN0 yet.
                return (targetLD.LNodes.FirstOrDefault(ln => ln.LNClass == "LLN0") == editedLN);                // target LD don't have LLN0 or LLN0 is edited
            }

            MatchCollection matches = Regex.Matches(lnClass, "[A-Z]{4}", RegexOptions.None);                      // check name match with Uppercase string starts and ends with 4 CapitalLetters
            return (matches.Count == 1 && matches[0].Value == lnClass);
            
        }

        /// <summary>
        /// WPF calls this for each bound property. Besides returning the message, it updates the
        /// errors flags and LNClassError and raises Error, so CanFinishEdit is re-evaluated.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                var message = string.Empty;

                switch (propertyName)
                {
                    case "SelectedPrefix":
                        // LN prefix
                        errors[0] = false;
                        if (!CIDOperators.IsValidLnPrefix(SelectedPrefix))
                        {
                            errors[0] = true;
                            message = "Invalid LN prefix";
                        }
                        break;
                    case "SelectedInst":
                        // LN inst
                        errors[1] = false;
                        // Builds the same key the model produces for other nodes. For example,
                        // prefix "" with class "XCBR" and instance 2 gives "XCBR2", and any other
                        // node in the LD with that key is a clash.
                        if (selectedLNClass != null &&
                            targetLD.LNodes.Any(ln => ln != editedLN && ln.Model.GetPrefixlnClassInst() == (selectedPrefix + SelectedLNClassName + SelectedInst.ToString())))
                        {
                            errors[1] = true;
                            message = "Invalid LN inst";
                        }
                        break;
                    case "SelectedLNClassName":
                        // LN Class
                        errors[2] = false;
                        if (!ValidateLNClass(SelectedLNClassName))
                        {
                            errors[2] = true;
                            message = "Invalid LN Class";
                            LNClassError = true;
                        }
                        else
                        {
                            LNClassError = false;
                        }
                        break;
                }
                OnPropertyChanged("Error");
                return message;

            }
        }

        /// <summary>
        /// Always empty. Field errors are reported only through the indexer.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Exposes class-name invalidity as a separate property. The indexer sets it on each
        /// "SelectedLNClassName" check.
        /// </summary>
        public bool LNClassError
        {
            get { return lNClassError; }
            set
            {
                lNClassError = value;
                OnPropertyChanged("LNClassError");
            }
        }

        #endregion

        /// <summary>
        /// Wraps one NSD LN class with one DataObjectVM per NSD data object. The constructor that
        /// takes the root flag also locks and selects the mandatory LLN0 data objects. The
        /// one-argument constructor skips that step.
        /// </summary>
        public class LNClassVM : ViewModelBase
        {
            LNClass lnCLassNSD;
            ObservableCollection<DataObjectVM> dataObjectVM;
            /// <summary>
            /// lnCLassNSD must be assigned before the list is built, because each DataObjectVM's
            /// Initialize reads NSDLnCLass to resolve the "MFln0" and "MOln0" conditions.
            /// </summary>
            public LNClassVM(LNClass lnCLassNSD, bool isRootLD)
            {
                this.lnCLassNSD = lnCLassNSD;
                DataObjectVMList = new ObservableCollection<DataObjectVM>(lnCLassNSD.DataObjectsList.Select(d=>new DataObjectVM(d,this)));

                if(lnCLassNSD.Name == "LLN0")
                {
                    var mandatoryDOs = isRootLD ? Consts.MandatoryInRootLN0 : Consts.MandatoryInLN0;
                    var mandatoryInLN0 = DataObjectVMList.Where(dataObj => mandatoryDOs.Contains(dataObj.Name));
                    foreach(var m in mandatoryInLN0)
                    {
                        m.IsEditable = false;
                        m.IsSelected = true;
                    }
                }

            }

            public LNClassVM(LNClass lnCLassNSD)
            {
                this.lnCLassNSD = lnCLassNSD;
                DataObjectVMList = new ObservableCollection<DataObjectVM>(lnCLassNSD.DataObjectsList.Select(d => new DataObjectVM(d, this)));                
            }

            public LNClass NSDLnCLass { get { return lnCLassNSD; } }

            public ObservableCollection<DataObjectVM> DataObjectVMList
            {
                get { return this.dataObjectVM; }
                set
                {
                    this.dataObjectVM = value;
                    OnPropertyChanged("DataObjectVMList");
                }
            }
        }

        public class DataObjectVM : BaseDataVM, IDataErrorInfo
        {
            /// <summary>
            /// A boolean switch defined by a user-CDC attribute. Its Value decides which data
            /// attributes are required or unsupported, through condition strings of the form
            /// "name:bool".
            /// </summary>
            public new class Condition : ViewModelBase
            {
                bool val;

                public string Desc { get; private set; }
                public bool Value
                {
                    get { return val; }
                    // First every attribute's MustExist is cleared and it is re-initialized from
                    // its presence condition, which drops manual selections. Then the matching
                    // lists are applied. For example, with "controllable:true" and Value true,
                    // each name in the comma list becomes MustExist, which also selects it. Single
                    // throws if a listed name is missing.
                    set
                    {
                        val = value;
                        dataObjectVM.DataAttributeVMList.ForEach(da =>
                        {
                            da.MustExist = false;
                            da.Initialize();
                        });
                        foreach (var daList in conditionalMustDAs)
                        {
                            if (bool.Parse(daList.condition.Split(':')[1]) == val)
                            {
                                foreach (var daName in daList.Value.Split(','))
                                {
                                    dataObjectVM.DataAttributeVMList.Single(d => d.Name == daName).MustExist = true;
                                }
                            }
                        }

                        // Attributes listed as unsupported for the current value are deselected
                        // and locked. Names that are absent are skipped here, unlike the
                        // must-exist list above.
                        foreach (var notsupportedDAs in conditionalNotsupportedDAs)
                        {
                            if (bool.Parse(notsupportedDAs.condition.Split(':')[1]) == val)
                            {
                                foreach (var daName in notsupportedDAs.Value.Split(','))
                                {
                                    var da = dataObjectVM.DataAttributeVMList.SingleOrDefault(d => d.Name == daName);
                                    if (da != null)
                                    {
                                        da.IsSelected = false;
                                        da.IsEditable = false;
                                    }
                                }
                            }
                        }

                        // The "controllable" switch also sets every CO attribute to be required
                        // and selected when true. When false, it sets them not required and
                        // unselected.
                        if(Name == "controllable")
                        {
                            foreach(var da in dataObjectVM.DataAttributeVMList.Where(da => da.NSDAttribute.Fc == "CO"))
                            {
                                da.MustExist = val;
                                da.IsSelected = val;
                            }
                        }
                    }
                }

                IEnumerable<MustExistDAs> conditionalMustDAs;
                IEnumerable<NotSupportedDAs> conditionalNotsupportedDAs;
                AT at;
                LNodeEdition.DataObjectVM dataObjectVM;

                public readonly string Name;
                /// <summary>
                /// The lists are filtered down to entries for this condition's name. Assigning
                /// Value at the end runs the setter immediately, so the owning DO's attribute list
                /// must already be populated. at.Default must parse as "true" or "false", or
                /// bool.Parse throws.
                /// </summary>
                public Condition(DataObjectVM dataObjectVM, IEnumerable<MustExistDAs> conditionalMustDAs, IEnumerable<NotSupportedDAs> conditionalNotsupportedDAs, AT cond)
                {
                    this.dataObjectVM = dataObjectVM;
                    at = cond;
                    Name = at.Name;
                    Desc = at.Desc;
                    this.conditionalMustDAs = conditionalMustDAs.Where(daList => daList.condition.Split(':')[0] == Name);
                    this.conditionalNotsupportedDAs = conditionalNotsupportedDAs.Where(daList => daList.condition.Split(':')[0] == Name);
                    Value = bool.Parse(at.Default);
                }                
            }

            public DataObject NSDDataObject { get { return dataObject; } }

            DataObject dataObject;
            
            public readonly LNClassVM ParentLNClass;
            
            public UserCDC UserCDC;
            /// <summary>
            /// Null means this DO has no conditions or no "controllable" condition. Otherwise it
            /// returns that condition's current value.
            /// </summary>
            public bool? IsControllable
            {
                get
                {
                    if (Conditions != null)
                    {
                        var ctrlConditon = Conditions.SingleOrDefault(c => c.Name == "controllable");
                        if (ctrlConditon != null)
                        {
                            return ctrlConditon.Value;
                        }
                    }

                    return null;
                }
            }

            /// <summary>
            /// Stays null unless the user CDC has conditional must-exist lists. Code that loops
            /// over it checks for null first.
            /// </summary>
            public List<Condition> Conditions
            {
                get;
                private set;
            }
            List<SubDataObjectVM> subDataObjectVM = new List<SubDataObjectVM>();
            public List<SubDataObjectVM> SubDataObjectVMList
            {
                get { return subDataObjectVM; }
                set
                {
                    subDataObjectVM = value;
                    OnPropertyChanged("SubDataObjectVMList");
                }
            }
            List<DataAttributeVM> dataAttributeVM = new List<DataAttributeVM>();
            public List<DataAttributeVM> DataAttributeVMList
            {
                get { return dataAttributeVM; }
                set
                {
                    dataAttributeVM = value;
                    OnPropertyChanged("DataObjectVMList");
                }
            }
            /// <summary>
            /// The structure is editable only when neither the DO nor any sub-DO is mapped, the DO
            /// is selected and its CDC is user-configurable.
            /// </summary>
            public bool IsEditableStructure
            {
                get
                {
                    bool noEditedSubDOs = SubDataObjectVMList != null ? SubDataObjectVMList.All(sdo => sdo.MappedElement == null) : true;
                    return (MappedElement == null && noEditedSubDOs) && IsSelected && IsKnownCDC;
                }
            }

            public DOVM MappedElement { get; set; }

            public bool IsKnownCDC { get { return UserCDC != null; } }

            /// <summary>
            /// The base constructor has already run Initialize by the time this body runs.
            /// Attributes come from the NSD CDC that matches the type, and the variant too when one
            /// is given. With no variant, the first CDC of that name wins, and its variant is
            /// written back to the model.
            /// </summary>
            public DataObjectVM(DataObject dataObject, LNClassVM parent): base(dataObject, parent)
            {
                this.dataObject = dataObject;
                ParentLNClass = parent;
                string type = dataObject.Type;
                string cymemex = dataObject.CymemexCDC;

                var dataObectNSD = NSDInfo.CDCs.FirstOrDefault(c => c.Name == type && (String.IsNullOrEmpty(dataObject.Variant) || c.Variant == dataObject.Variant));

                if (dataObectNSD != null)
                {
                    this.dataObject.Variant = dataObectNSD.Variant;
                    foreach (var subDOs in dataObectNSD.SubDataObject)
                    {
                        SubDataObjectVMList.Add(new SubDataObjectVM(subDOs, this));
                    }

                    foreach (var subDAs in dataObectNSD.DataAttribute)
                    {
                        DataAttributeVMList.Add(new DataAttributeVM(subDAs, this));
                    }
                }

                // Service attributes from the service CDC with the same type are appended after
                // the CDC's own attributes.
                var srvDataAt = NSDInfo.ServiceCDCs.FirstOrDefault(c => c.cdc == type);
                if(srvDataAt != null)
                {
                    foreach(var srv in srvDataAt.ServiceDataAttribute)
                    {
                        DataAttributeVMList.Add(new DataAttributeVM(srv, this));
                    }
                }

                // Moves the EX attributes to the end while keeping their relative order. For
                // example, [a, x(EX), b] becomes [a, b, x].
                var daEX = DataAttributeVMList.Where(da => da.NSDAttribute.Fc == "EX").ToList();
                daEX.ForEach(ex => DataAttributeVMList.Remove(ex)); //FCs EX should appear at the end
                daEX.ForEach(ex => DataAttributeVMList.Add(ex));

                // The user CDC is found by CymemexCDC id, and SingleOrDefault throws on duplicate
                // ids. Conditions are created only from must-exist lists. Not-supported lists
                // alone do not create a condition.
                UserCDC = DOVM.ConfigurableCDCs.SingleOrDefault(c => c.id == cymemex);
                if(UserCDC != null)
                {
                    var conditionalMustDAs = UserCDC.MustExistDAs.Where(daList => !string.IsNullOrEmpty(daList.condition));
                    var conditionalNotsupportedDAs = UserCDC.NotSupportedDAs.Where(daList => !string.IsNullOrEmpty(daList.condition));
                    if (conditionalMustDAs.Any())
                    {
                        var conditions = conditionalMustDAs.Select(daList => daList.condition.Split(':')[0]).Distinct();
                        var da = UserCDC.At.Where(at => conditions.Contains(at.Name));

                        Conditions = new List<Condition>(da.Select(cond => new Condition(this, conditionalMustDAs, conditionalNotsupportedDAs, cond)));
                    }
                }             
            }
            
            /// <summary>
            /// Resets Error on every query, and later checks overwrite earlier messages. "Ind1" is
            /// valid. "ind1" is invalid, and so is "Ind_1", which yields two matches. A name that
            /// appears more than once among the class's DOs, or that is listed as unsupported in
            /// SpecialDOs, is also rejected.
            /// </summary>
            public string this[string propertyName]
            {
                get
                {
                    Error = string.Empty;
                    if (propertyName == "Name")
                    {
                        MatchCollection matches = Regex.Matches(Name, @"[A-Z][0-9A-Za-z]*", RegexOptions.None);

                        if (!(matches.Count == 1 && matches[0].Value == Name))
                            Error = "Invalid Name";

                        if (ParentLNClass.DataObjectVMList.Where(dovm => dovm.Name == Name).Count() > 1)
                            Error = "Duplicate Name";

                        var isUnsupported = MainViewModel.SpecialDOs.SpecialDO.SingleOrDefault(spdo => spdo.Name == Name);
                        if (isUnsupported != null && isUnsupported.Unsupported)
                            Error = "Invalid Name";
                    }
                    return Error;
                }
            }

            string error;
            public string Error
            {
                get { return error; }
                set
                {
                    error = value;
                    OnPropertyChanged("Error");
                }
            }

            /// <summary>
            /// These are the siblings in the same class that share this DO's PresCondArgs, this DO
            /// included. The group rules in IsSelectedChanged use them.
            /// </summary>
            public override IEnumerable<BaseDataVM> PresCondRelatedItems
            { get { return ParentLNClass.DataObjectVMList.Where(da => da.dataObject.PresCondArgs == dataObject.PresCondArgs); } }

            /// <summary>
            /// Counts as modified when the DO's own selection or instance count changed or, while
            /// it is selected, when any sub-DO or attribute changed.
            /// </summary>
            public override bool SelectionModified
            {
                get
                {
                    if (!base.SelectionModified)
                    {
                        if (IsSelected)
                        {
                            return (SubDataObjectVMList.Any(sdo => sdo.SelectionModified) ||
                                DataAttributeVMList.Any(da => da.SelectionModified));
                        }
                        return false;
                    }
                    else
                        return true;
                }
            }

            /// <summary>
            /// Selects or deselects the dataNs attribute, if present, and locks it. The Name setter
            /// calls this so that a DO renamed away from its NSD name gets dataNs, and restoring
            /// the name removes it.
            /// </summary>
            public void DataNsSelected(bool value)
            {
                var dataNs = DataAttributeVMList.SingleOrDefault(da => da.Name == "dataNs");
                if (dataNs != null)
                {
                    dataNs.IsSelected = value;
                    dataNs.IsEditable = false;
                }
            }
            
            /// <summary>
            /// Copies selection from an existing DOVM and sets each Init flag equal to the current
            /// value, so SelectionModified starts false. The controllable condition is restored
            /// before the attribute loop because its setter re-initializes attribute selection,
            /// which that loop then overwrites.
            /// </summary>
            public void SetSelectionState(DOVM origDo)
            {
                if (this == null)
                    return;
                IsSelectedInit = IsSelected = true;

                if (Conditions != null)
                {                    
                    foreach (var c in Conditions)
                    {
                        if (c.Name == "controllable")
                            c.Value = origDo.IsControllable;
                    }
                }

                // Only sub-DOs present in the existing DO are updated, and their mapping is
                // carried over. Sub-DOs that are absent keep their defaults.
                foreach (var subdo in SubDataObjectVMList)
                {
                    var origsubdo = origDo.SDOs.SingleOrDefault(d => d.Name == subdo.Name);
                    if (origsubdo != null)
                    {
                        subdo.IsSelectedInit = subdo.IsSelected = origDo.SDOs.Any(d => d.Name == subdo.Name);
                        subdo.MappedElement = origsubdo.MappedElement;
                    }
                }

                // Each attribute is selected exactly when the existing model holds a tDA with the
                // same name.
                foreach (var dataAt in DataAttributeVMList)
                {
                    dataAt.IsSelectedInit = dataAt.IsSelected = origDo.Model.Items.OfType<tDA>().Any(d => d.name == dataAt.Name);
                }

                MappedElement = origDo.MappedElement;
            }
        }

        /// <summary>
        /// IsKnownCDC looks up its type among the configurable CDCs on each call, rather than
        /// storing a match.
        /// </summary>
        public class SubDataObjectVM : BaseDataVM
        {
            public SubDataObject NSDSubdataObject { get { return subDataObject; } }

            SubDataObject subDataObject;
            DataObjectVM parent;

            public bool IsEditableStructure { get { return (MappedElement == null) && IsSelected && IsKnownCDC; } }

            public DOVM MappedElement { get; set; }

            public bool IsKnownCDC { get { return DOVM.ConfigurableCDCs.Any(c => c.id == subDataObject.Type); } }

            public SubDataObjectVM(SubDataObject subDataObject, DataObjectVM parent): base(subDataObject, parent.ParentLNClass)
            {
                this.subDataObject = subDataObject;
                this.parent = parent;
                IsVisible = true;
            }

            /// <summary>
            /// These are the siblings under the same parent DO that share the PresCondArgs.
            /// </summary>
            public override IEnumerable<BaseDataVM> PresCondRelatedItems
            { get { return parent.SubDataObjectVMList.Where(da => da.subDataObject.PresCondArgs == subDataObject.PresCondArgs); } }
        }

        public class DataAttributeVM : BaseDataVM
        {
            public INSDAttribute NSDAttribute { get { return dataAttribute; } }
            public DataObjectVM parent;
            INSDAttribute dataAttribute;

            /// <summary>
            /// EX attributes are built but hidden in the view.
            /// </summary>
            public DataAttributeVM(INSDAttribute dataAttribute, DataObjectVM parent): base(dataAttribute, parent.ParentLNClass)
            {
                IsVisible = (dataAttribute.Fc != "EX");
                this.dataAttribute = dataAttribute;
                this.parent = parent;
            }
            public override IEnumerable<BaseDataVM> PresCondRelatedItems
            { get { return parent.DataAttributeVMList.Where(da => da.dataAttribute.PresCondArgs == dataAttribute.PresCondArgs); } }
        }

        /// <summary>
        /// Shared selection and editability state for DOs, sub-DOs and attributes, driven by the
        /// NSD presence condition. Init fields record the loaded state so that SelectionModified
        /// can compare against it.
        /// </summary>
        public abstract class BaseDataVM : ViewModelBase
        {
            public abstract IEnumerable<BaseDataVM> PresCondRelatedItems { get; }
            public bool IsSelectedInit = false;
            LNClassVM lNClassVM;
            bool isEditable = true;
            bool mustExist;
            bool isSelected = false;
            public int InstancesInit = 0;
            IDataBase dataBase;

            /// <summary>
            /// Initialize runs before the subclass constructor body, so it may use only dataBase
            /// and lNClassVM.
            /// </summary>
            public BaseDataVM(IDataBase dataBase, LNClassVM lNClassVM)
            {
                this.dataBase = dataBase;
                this.lNClassVM = lNClassVM;
                Desc = dataBase.DescId;
                name = dataBase.Name;
                Instances = 1;

                Initialize();                
            }

            /// <summary>
            /// Writes isSelected directly so that reinitializing does not trigger the group rules.
            /// Presence conditions not listed leave the item editable and unselected. MustExist is
            /// not reset here.
            /// </summary>
            public void Initialize()
            {
                IsEditable = true;
                isSelected = false;
                switch (dataBase.PresCond)
                {
                    //Mandatory DO        
                    case "M":
                    case "MOctrl":
                    case "MOsboEnhanced":
                    case "MOsboNormal":
                        IsEditable = false;
                        isSelected = true;
                        break;

                    //Mandatory DO in case of LN0
                    case "MFln0":
                    case "MOln0":
                        if (lNClassVM.NSDLnCLass.Name == "LLN0")
                        {
                            IsEditable = false;
                            isSelected = true;
                        }

                        break;

                    case "O":       //optional DO
                    case "E":       //extended DO
                    case "MOcdcNs":
                    case "MOoperTm":
                        break;

                    // IsMulti is only ever set, never cleared, so a later Initialize keeps it.
                    case "Omulti":
                        IsMulti = true;
                        break;

                    // Group items start selected. IsSelectedChanged keeps the group consistent
                    // afterwards.
                    case "AtLeastOne":
                    case "AllOrNonePerGroup":
                        isSelected = true;
                        break;
                }
            }

            public bool IsVisible { get; set; }
            /// <summary>
            /// Stores the value and notifies, then applies the group rule of the presence
            /// condition.
            /// </summary>
            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    SetIsSelected(value);
                    IsSelectedChanged(isSelected);
                }
            }

            /// <summary>
            /// Changes selection without the group rules, so the rules can update siblings without
            /// recursing.
            /// </summary>
            public void SetIsSelected(bool value)
            {
                isSelected = value;
                
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("IsMultiVisible");
                OnPropertyChanged("IsEditableStructure");
            }

            public bool IsEditable
            {
                // A required item is never editable, whatever its own flag says.
                get { return isEditable && !MustExist; }
                set
                {
                    isEditable = value;
                    OnPropertyChanged("IsEditable");
                }
            }
            /// <summary>
            /// Setting true also selects the item. Setting false leaves the selection as it is.
            /// </summary>
            public bool MustExist
            {
                get { return mustExist; }
                set
                {
                    mustExist = value;
                    if (mustExist == true)
                    {
                        IsSelected = true;
                    }
                    OnPropertyChanged("IsEditable");
                }
            }
            string name;
            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    if (this is LNodeEdition.DataObjectVM)
                    {
                        ((LNodeEdition.DataObjectVM)this).DataNsSelected(name != dataBase.Name);
                    }
                }
            }
            public string Desc { get; set; }
            public string Type { get { return dataBase.Type; } }

            public bool IsMulti { get; private set; }
            public bool IsMultiVisible { get { return IsMulti && IsSelected; } }
            public int Instances { get; set; }
            public int MinInstances { get { return 1; } }
            public int MaxInstances { get; private set; }

            public virtual bool SelectionModified
            {
                // For example, an Omulti item loaded with InstancesInit 2 and now set to 3 counts
                // as modified even if its selection did not change.
                get { return IsSelectedInit != IsSelected || (IsMulti && (Instances != InstancesInit)); }
            }

            /// <summary>
            /// AllOrNonePerGroup gives every group member the same value through SetIsSelected,
            /// which does not cascade. AtLeastOne undoes a deselection that would leave the group
            /// empty. For example, clearing the last selected member reselects it.
            /// </summary>
            public void IsSelectedChanged(bool newValue)
            {
                if (dataBase != null && !string.IsNullOrEmpty(dataBase.PresCond))
                {
                    switch (dataBase.PresCond)
                    {
                        case "AllOrNonePerGroup":
                            {         PresCondRelatedItems.ForEach(it => it.SetIsSelected(newValue));
                            }
                            break;
                        case "AtLeastOne":
                            if (PresCondRelatedItems.All(d => !d.IsSelected))
                                SetIsSelected(true);
                            break;
                    }

                }
            }
        }
    }
}
