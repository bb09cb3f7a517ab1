/*
 * Models one data attribute of a data object, or one basic attribute nested inside a structured
 * attribute, as a node in the selectable tree. The public constructor builds a top-level attribute
 * under a data object. SetupChildren resolves struct types from the SCL templates and builds child
 * nodes with the private constructor, then SetValuesForDai creates the node's DAIValue list.
 * Defaults from Consts select attributes and values by CDC, SetValuesSignalsAndSelect later
 * reconciles leaves with the IED's ICF signals, and AssignUsedFCDA records the FCDAs that use each
 * leaf. Struct nodes forward these operations to their children, so the work happens at leaves,
 * where bdas is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Varios;

namespace CIDImporter.ViewModels
{
    public class DAVM : CustomViewModelBase<tAbstractDataAttribute>
    {
        private tAbstractDataAttribute model;

        private List<DAVM> bdas;

        public readonly bool IsSpecialBtype;

        private PropertyObserver<DAVM> _selectedChangeObserver;

        public tDAType DAType;

        public List<FCDAVM> FcdasUsingThis = new List<FCDAVM>();

        private string cdc;

        public readonly tFCEnum FC;

        /// <summary>
        /// Child nodes inherit IED, CDC and functional constraint from the parent attribute and
        /// extend its dotted name, so "a" plus "b" gives "a.b". CanBeAffectedByOrigin is not set
        /// here, so it stays false for nested attributes.
        /// </summary>
        private DAVM(tAbstractDataAttribute tDA, DAVM parentDAVM,IEnumerator validChildren = null)
        {
            ParentIED = parentDAVM.ParentIED;
            Parent = parentDAVM;
            cdc = parentDAVM.cdc;
            FC = parentDAVM.FC;
            ComplexDaName = parentDAVM.ComplexDaName + "." + tDA.name;
            IsSpecialBtype = Consts.NonConfigurableTypes.Contains(tDA.bType);
            SetupChildren(tDA, validChildren);
        }

        public DAVM(tDA tDA, BaseDOVM parentDOVM, IEnumerator validChildren = null)
        {
            ParentIED = parentDOVM.ParentIED;
            Parent = parentDOVM;
            cdc = parentDOVM.Model.cdc;
            // Must be set before SetupChildren, because the DAIValue constructors it triggers read
            // this flag to build origin-category values. ComplexDaName and FC are likewise set
            // first so that children can copy them.
            CanBeAffectedByOrigin = parentDOVM.OriginDa != null;
            
            

            ComplexDaName = tDA.name;
            IsSpecialBtype = Consts.NonConfigurableTypes.Contains(tDA.bType);
            FC = tDA.fc;
            SetupChildren(tDA, validChildren);

            CheckIfSelectedByDefault();

            
            
            // Registered after the default selection, so the constructor's own selection runs
            // before the handler exists. Later changes notify the parent data object and refresh
            // ShowValues, which depends on IsSelected.
            _selectedChangeObserver = new PropertyObserver<DAVM>(this)
                   .RegisterHandler(da => da.IsSelected, at =>
                    {
                        parentDOVM.DAChildSelected(this);
                        OnPropertyChanged("ShowValues");
                    });

            
        }

        public override tAbstractDataAttribute Model
        {
            get
            {
                return model;
            }
        }



        public IList<DAVM> BDAs { get { return bdas; } }


        public bool CanBeAffectedByOrigin { get; private set; }
        public bool ShowValues
        {
            // Values are shown only for a fully selected (not mixed) configurable attribute, and
            // only when it is an enumeration or can be affected by origin.
            get { return IsSelected==true && !IsSpecialBtype && (CanBeAffectedByOrigin || IsEnum()); }
        }

        public bool IsEnum()
        {
            return Consts.EnumDAbTypes.Contains(model.bType);
        }

        public IList<DAIValue> ValuesForDai { get; private set; }

        public string FullName
        {
            get
            {

                // Walks up nested attributes recursively; at the top level it appends to the data
                // object's name before RightOf is applied.
                if (Parent is DAVM)
                    return ((DAVM)Parent).FullName + "." + Model.name;
                else
                    return (((DOVM)Parent).FullName + "." + Model.name).RightOf('.');
            }
    }

        public string FCDAPath
        {
            get
            {

                if (Parent is DAVM)
                    return ((DAVM)Parent).FCDAPath + "." + Model.name;
                else
                    return ((DOVM)Parent).FCDAPath + "." + Model.name;
            }
        }

        public string ComplexDaName { get; private set; }
        public override bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Only a change into true resets the value selections to their defaults before the
                // state propagates.
                if (value == true && _isSelected != true)
                {
                    CheckDefaultValues();

                }


                SetIsChecked(value, true, true);
            }
        }

        internal void SetupChildren(tAbstractDataAttribute tDA, IEnumerator validChildren)
        {
            model = tDA;
            IsExpanded = true;
            // A struct's type id must resolve to exactly one DAType, because SingleOrDefault
            // throws on duplicates.
            if (tDA.IsStruct())
            {

                DAType = MainViewModel.SCL.DataTypeTemplates.DAType.SingleOrDefault(dat => dat.id == tDA.type);

                // When the type is missing, the IED is flagged invalid and the early return skips
                // SetValuesForDai, so ValuesForDai and Children stay null.
                if (DAType == null)
                {
                    if (tDA.type == null)
                    {
                        AddCIDLoadingError(ParentIED.Name + " - Missing type in Da name = " + tDA.name);
                    }
                    else
                    {
                        AddCIDLoadingError(ParentIED.Name + " - tDAType " + tDA.type + "(in Da name = )" + tDA.name + " not found" );
                    }
                    ParentIED.InvalidIED = true;
                    return;
                }



                // The enumerator names a path of child attributes. Only its next name is consumed,
                // and the same enumerator is handed to that child, so a path builds a single chain
                // instead of every BDA. An exhausted enumerator or an unknown name leaves an empty
                // list, which still counts as a struct.
                if (validChildren != null)
                {
                    if(bdas == null)
                    {
                        bdas = new List<DAVM>();
                    }

                    if(validChildren.MoveNext())
                    {
                        tBDA bda = DAType.BDA.SingleOrDefault(b => b.name == validChildren.Current.ToString());

                        if(bda!=null)
                        {
                            bdas.Add(new DAVM(bda, this, validChildren));

                        }

                    }
                }
                else
                {
                    bdas = DAType.BDA.Select(bda => new DAVM(bda, this)).ToList();
                }

                if (bdas!=null)
                {
                    Children = bdas.Cast<ISelectable>().ToList();
                    bdas.ForEach(bda => bda.CheckIfSelectedByDefault());
                }
                
            }

            // Runs for struct and leaf nodes alike.
            SetValuesForDai();
        }

        private void SetValuesForDai()
        {

            // A non-enumeration gets one generic value with ordinal "0", so its path ends in "/0".
            // A basic enumeration type other than the three listed leaves ValuesForDai null.
            if (IsEnum())
            {
                if (Consts.BasicEnumTypes.Contains(model.bType))
                {
                    switch (model.bType)
                    {
                        case "Dbpos":
                            ValuesForDai = Consts.DbposEnumType.Select(en => new DAIValue(en.Value, this, en.ord)).ToList();
                            break;
                        case "Check":
                            ValuesForDai = Consts.CheckEnumType.Select(en => new DAIValue(en.Value, this, en.ord)).ToList();
                            break;
                        case "Tcmd":
                            ValuesForDai = Consts.TcmdEnumType.Select(en => new DAIValue(en.Value, this, en.ord)).ToList();
                            break;
                    }
                }
                else
                {

                        tEnumType enumType = MainViewModel.SCL.DataTypeTemplates.EnumType.SingleOrDefault(en => en.id == model.type);

                        if (enumType == null)
                        {
                            AddCIDLoadingError(ParentIED.Name + " - tEnumType " + model.type + " not found");
                            ParentIED.InvalidIED = true;
                        }
                        else
                            ValuesForDai = enumType.EnumVal.Select(en => new DAIValue(en.Value, this, en.ord)).ToList();
                }
            }
            else
                ValuesForDai = new List<DAIValue>(){ new DAIValue("Value", this, "0") };

        }

        public void CheckIfSelectedByDefault()
        {
            if (bdas == null)
            {
                // Leaf defaults are keyed by CDC and by the dotted ComplexDaName, so a nested
                // attribute must match as "parent.child". Setting IsSelected true here already
                // resets the values, and the next call applies value defaults even to unselected
                // leaves.
                if (Consts.SelectedDAsByDefault.ContainsKey(cdc)
                    && Consts.SelectedDAsByDefault[cdc].Any(s => s == this.ComplexDaName))
                {
                    IsSelected = true;
                }

                CheckDefaultValues();

            }
            else
            {
                bdas.ForEach(child => child.CheckIfSelectedByDefault());
            }
        }


        private void CheckDefaultValues()
        {
            if (bdas == null)
            {
                if(ValuesForDai == null)
                {
                    return;
                }

                // Value defaults are keyed by the attribute's own name, not its dotted path. Every
                // value is selected first and then unlisted ones are cleared, so defaults
                // {"on","off"} over values on, off, x leave only x unselected.
                ValuesForDai.ForEach(val => val.IsSelected = true);

                if (Consts.SelectedValuesByDefault.ContainsKey(cdc)
                        && Consts.SelectedValuesByDefault[cdc].ContainsKey(model.name))
                {
                    string[] selectedVals = Consts.SelectedValuesByDefault[cdc][model.name];

                    foreach (DAIValue val in ValuesForDai)
                    {
                        if (!selectedVals.Contains(val.Value))
                        {
                            val.IsSelected = false;
                        }
                    }

                }
            }
            else
            {
                bdas.ForEach(child => child.CheckDefaultValues());
            }

        }

        public void SetValuesSignalsAndSelect()
        {
            if (bdas == null)
            {
                // Special basic types skip signal matching and keep the selections from
                // CheckDefaultValues. The leaf ends up selected when any of its values is, and the
                // parent is re-derived.
                if(!IsSpecialBtype)
                    ValuesForDai.ForEach(val => val.SetSignalInICF());
                
                SetIsChecked(ValuesForDai.Any(val => val.IsSelected), true, true);
            }
            else
            {
                bdas.ForEach(child => child.SetValuesSignalsAndSelect());
            }
        }

        public void AssignUsedFCDA(FCDAVM fcdavm)
        {
            if (bdas == null)
            {
                // Only leaves record the FCDA; a struct passes it down to all its descendants.
                FcdasUsingThis.AddUnique(fcdavm);
            }
            else
            {
                bdas.ForEach(child => child.AssignUsedFCDA(fcdavm));
            }
        }
    }
}
