/*
 * Wraps one IED position item for the copier grid. It reads the item's id, its name and whether
 * the name attribute references an element, and it holds the NewName and NewID the user enters for
 * a selected position. Validation runs through IDataErrorInfo and only for selected rows. Each
 * check compares the entry with the original names and ids of every position in the owning
 * MainViewModel, and with the new values entered on the other positions, so copies clash neither
 * with existing IEDs nor with each other.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IEDPositionCopier.ViewModels
{
    public class IEDVM : ViewModelBase, IDataErrorInfo
    {
        private bool _isSelected;

        /// <summary>
        /// Requires a letter or underscore followed by at least one more letter, digit or
        /// underscore, so a one-character name such as "A" fails.
        /// </summary>
        readonly Regex regExp = new Regex(@"^[A-Za-z_][A-Za-z0-9_]+$");

        private MainViewModel _mainViewModel;

        public IEDVM(Item iedPosition, MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;

            Id = Convert.ToInt16(iedPosition.GetAttribValue("IED_id"));
            Attrib iedNameAttrib = iedPosition.GetAttribByName("IED_name");
            // UnsolvedName keeps the attribute's raw _value, while Name takes the resolved Value
            // as text.
            UnsolvedName = iedNameAttrib._value;
            Name = iedNameAttrib.Value.ToString();

            if (iedNameAttrib.ReferencedElement != null)
            {
                IsNotVirtualIED = true;
            }
            else
            {
                IsNotVirtualIED = false;
            }


            ModelIED = iedPosition;

        }

        public Item ModelIED { get; private set; }

        public Int16 Id { get; private set; }
        public string Name { get; private set; }

        public string UnsolvedName { get; private set; }

        public int? NewID {  get; set; }

        public string NewName { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Selecting or deselecting a row also raises change notifications for NewName and
                // NewID, so the grid re-queries the indexer and shows or clears their errors.
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(NewName));
                OnPropertyChanged(nameof(NewID));
            }
        }

        public bool IsNotVirtualIED {  get; private set; }

        public string this[string columnName]
        {
            get
            {
                if (IsSelected)
                {
                    if (columnName == "NewName")
                    {
                        if (string.IsNullOrEmpty(NewName) || !regExp.IsMatch(NewName))
                        {
                            return UITextLookupConverter.Traduccion("StringHasInvalidCharacters");
                        }
                        if (_mainViewModel.IEDPositions.Any(p => p.Name == NewName)
                            || _mainViewModel.IEDPositions.Except(this.AsEnumerable()).Any(p => p.NewName == NewName))
                        {
                            return UITextLookupConverter.Traduccion("MsgIEDNameVirtualExists");
                           
                        }
                    }

                    if (columnName == "NewID")
                    {
                        // Accepted ids run from 0 to 254, so 255 or an empty cell (null NewID) is
                        // rejected.
                        if (!NewID.HasValue || NewID <0 || NewID >= 255)
                        {
                            return UITextLookupConverter.Traduccion("MsgIdentifierError");
                        }
                        if (_mainViewModel.IEDPositions.Any(p => p.Id == NewID)
                            || _mainViewModel.IEDPositions.Except(this.AsEnumerable()).Any(p => p.NewID == NewID))
                        {
                            return UITextLookupConverter.Traduccion("MsgIEDVirtualExists");
                           
                        }
                    }
                }
                return "";
            }
        }

        public string Error
        {
            get {
                return string.Empty;
            }
        }
    }
}
