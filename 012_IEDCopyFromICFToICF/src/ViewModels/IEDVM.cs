/*
 * Wraps one IED item of the loaded model as a selectable grid row that holds its original id and
 * name plus editable NewID and NewName, which start equal to them. Through IDataErrorInfo it
 * validates those new values, but only while the row is selected. A new value is rejected when it
 * clashes with an IED already in the main view model's group or with another selected row.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;
using System.ComponentModel;

namespace IEDCopyFromICFToICF.ViewModels
{
    public class IEDVM : ViewModelBase, IDataErrorInfo
    {
        public IEDVM(Item iedPosition, MainViewModel mainViewModel, String CPTDesc)
        {
            _mainViewModel = mainViewModel;
            Id = Convert.ToInt32(iedPosition.GetAttribValue("IED_id"));
            Attrib name = iedPosition.GetAttribByName("IED_name");
            // UnsolvedName keeps the raw _value of the name attribute, while Name and NewName use
            // its resolved Value.
            UnsolvedName = name._value;
            Name = name.Value.ToString();
            NewName = name.Value.ToString();
            NewID = Id;
            CPTName = CPTDesc;
            // A name attribute with a referenced element marks a real IED; without one, the IED is
            // treated as virtual.
            IsNotVirtualIED = (name.ReferencedElement != null);

            ModelIED = iedPosition;
        }

        public Item ModelIED { get; private set; }
        public int Id { get; private set; }
        public string Name { get; private set; }

        public string UnsolvedName { get; private set; }

        public String CPTName { get; private set; }
        public int? NewID { get; set; }
        public string NewName { get; set; }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raising NewName and NewID makes bindings re-query the indexer, so errors appear
                // or disappear as the row is selected or deselected.
                _isSelected = value; OnPropertyChanged("IsSelected"); OnPropertyChanged("NewName"); OnPropertyChanged("NewID");
            }
        }

        public bool IsNotVirtualIED { get; private set; }

        /// <summary>
        /// The first character must be a letter or underscore and at least one more character must
        /// follow, so "A" fails and "A1" or "_x" passes.
        /// </summary>
        readonly Regex regExp = new Regex(@"^[A-Za-z_][A-Za-z0-9_]+$");
        MainViewModel _mainViewModel;

        public string this[string columnName]
        {
            get
            {
                if (IsSelected)
                {
                    if (columnName == "NewName")
                    {
                        if (string.IsNullOrEmpty(this.NewName) || !regExp.IsMatch(this.NewName))
                        {
                            return UITextLookupConverter.Traduccion("StringHasInvalidCharacters");
                        }

                        // Names in the existing group are compared trimmed and case-insensitively,
                        // but other selected rows are compared exactly, so "ied1" clashes with an
                        // existing "IED1" yet not with a selected row named "IED1".
                        if (_mainViewModel.iedsGroup.Items.Any(it => it.Attributes.SingleOrDefault(at => at.Name == "IED_name" && at.Value != null && at.Value.ToString().ToUpper().Trim() == this.NewName.ToUpper().Trim()) != null)
                        || _mainViewModel.IEDPositions.Except(this.AsEnumerable()).Any(p => p.NewName == this.NewName && p.IsSelected))
                        {
                            return UITextLookupConverter.Traduccion("MsgIEDNameVirtualExists");
                        }
                    }

                    if (columnName == "NewID")
                    {
                        // Valid ids run from 0 to 254, so 255 is rejected.
                        if (NewID == null || NewID < 0 || NewID >= 255)
                        {
                            return UITextLookupConverter.Traduccion("MsgIdentifierError");
                        }

                        // The existing id is compared as trimmed text with NewID's text, so an
                        // attribute "7" matches NewID 7.
                        if (_mainViewModel.iedsGroup.Items.Any(it => it.Attributes.SingleOrDefault(at => at.Name == "IED_id" && at.Value != null && at.Value.ToString().ToUpper().Trim() == NewID.ToString()) != null)
                            || _mainViewModel.IEDPositions.Except(this.AsEnumerable()).Any(p => p.NewID == this.NewID && p.IsSelected))
                        {
                            return UITextLookupConverter.Traduccion("MsgIEDVirtualExists");
                        }
                    }

                }
                // An empty string means the value is valid, which unselected rows always report.
                return "";
            }
        }

        /// <summary>
        /// Errors are reported per property only, never for the whole object.
        /// </summary>
        public string Error => string.Empty;
    }
}
