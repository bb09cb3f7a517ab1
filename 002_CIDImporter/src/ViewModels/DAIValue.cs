/*
 * Represents one selectable value of a leaf data attribute, either an enumeration entry or the
 * single generic value, and links it to a matching signal in the IED's ICF list. For attributes
 * that can be affected by an origin, it also carries one OrcatValue per origin category,
 * preselected from per-CDC defaults. SetSignalInICF matches by tag, selects the values it finds
 * and removes their signals from the IED's missing list.
 */
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Varios;
using Cymemex.Common.Infrastructure.ViewModel;

namespace CIDImporter.ViewModels
{
    using tDAI = Cymemex.Common.ICFDataManager.Models.Item;
    public class DAIValue : ViewModelBase
    {
        private string _value;
        private string _ordValue;
        private DAVM daVM;

        /// <summary>
        /// Values start selected; DAVM.CheckDefaultValues and SetSignalInICF later narrow this.
        /// </summary>
        private bool _isSelected =true;
        public tDAI SignalInICF;

        private OrcatValue[] orCatValues = new OrcatValue[0];

        public DAIValue(string value, DAVM davm , string ordValue)
        {
            _value = value;
            _ordValue = ordValue;
            daVM = davm;

            if(davm.CanBeAffectedByOrigin)
            {
                ISelectable parent = davm.Parent;

                // Climbs from the attribute through nested attribute levels to the owning data
                // object to read its CDC.
                while(!(parent is BaseDOVM))
                {
                    parent = parent.Parent;
                }

                string cdc = (parent as BaseDOVM).Model.cdc;

                orCatValues = MainViewModel.OrcatEnumValues.Select((en) =>
                {
                    return new OrcatValue()
                    {
                        Value = en.Value,
                        OrdValue = en.ord
                    };
                }).ToArray();



                // Indices in these defaults are positions in the OrcatEnumValues order used to
                // build the array above.
                if (Consts.OrCatSelectedValues.ContainsKey(cdc)
                    && Consts.OrCatSelectedValues[cdc].ContainsKey(value))
                {
                    foreach(int orCatIndex in Consts.OrCatSelectedValues[cdc][value])
                    {
                        orCatValues[orCatIndex].IsSelected = true;
                    }
                }
            }
        }

     

        public string Value { get { return _value; } }

        public string OrdValue { get { return _ordValue; } }

        public bool IsSelected { 
            get { return _isSelected;  } 
            set { _isSelected  = value; OnPropertyChanged("IsSelected"); }
        }

        public OrcatValue[] OrCatValues
        {
            get { return orCatValues; }
            set { orCatValues = value; OnPropertyChanged("OrCatValues"); }
        }

        /// <summary>
        /// For example, parent path "X.Y" with ordinal "3" gives "X.Y/3".
        /// </summary>
        public string FCDAPath => daVM.FCDAPath + "/" + OrdValue;

        public void SetSignalInICF()
        {
            var fcdaPath = FCDAPath;
            
            // SingleOrDefault throws if two signals share the tag. A match is removed from
            // SignalsMissingInCID, so it no longer counts as missing. When nothing matches, the
            // origin-category entries keep their constructor selection.
            SignalInICF = daVM.ParentIED.SignalsInIED.SingleOrDefault(it => it.Tag == fcdaPath);

            if (SignalInICF == null)
            {
                IsSelected = false;
            }
            else
            {
                IsSelected = true;
                daVM.ParentIED.SignalsMissingInCID.Remove(SignalInICF);
                orCatValues.ForEach(orVal => orVal.SetSignalInICF(fcdaPath, daVM.ParentIED));
            }

        }

        public class OrcatValue : ViewModelBase
        {
            private bool _isSelected;
            public tDAI SignalInICF;
            public string Value { get; set; }
            public string OrdValue { get; set; }

            public bool IsSelected { 
                get
                {
                    return _isSelected;
                }

                set
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            public void SetSignalInICF(string fcdaPath, IEDVM parentIED)
            {
                // Origin-category tags append their own ordinal to the value path, so "X.Y/3" with
                // ordinal "2" becomes "X.Y/3.2".
                SignalInICF = parentIED.SignalsInIED.SingleOrDefault(it => it.Tag == fcdaPath +"." + OrdValue);

                if (SignalInICF == null)
                {
                    IsSelected = false;
                }
                else
                {
                    IsSelected = true;
                    parentIED.SignalsMissingInCID.Remove(SignalInICF);
                }
            }
        }
    }
}
