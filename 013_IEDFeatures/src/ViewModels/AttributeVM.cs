/*
 * Wraps an Attrib model for binding to a view. Reads and writes go through the model's Value,
 * while the raw _value backs TrueValue, IsModified and the checks for % and # wrapping. A
 * PropertyObserver on the model's Value re-raises notifications for every derived property, so any
 * write, including SetValue, refreshes the view. Edits made through Value or TrueValue add an undo
 * entry when CanUndoRedo is set; SetValue on its own does not.
 */
using Cymemex.Common.ResourceLibrary.Varios;
using Cymemex.Common.ICFDataManager.Models;
using System;
using System.Linq;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IEDFeatures.ViewModels
{
    /// <summary>
    /// Esta clase es usada como interfaz con la vista para los attributos normales
    /// </summary>
    public sealed class AttributeVM : CustomViewModelBase
    {
        #region Campos

        private readonly Attrib _attribute;
        public bool CanBeInModeAuto;
        private PropertyObserver<Attrib> _atribValueChangeObserver;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public AttributeVM(Attrib attribute) : this(attribute, null, true)            
        {
            
        }

        public AttributeVM(Attrib attribute, CustomViewModelBase parent, bool headerVisible)
        {
            _parent = parent;

            _attribute = attribute;
            _model = attribute;
            CanUndoRedo = true;
            HeaderVisible = headerVisible;
            // This is a snapshot of the raw value taken at construction, so IsModified reports
            // edits made since this wrapper was built.
            OriginalValue = _attribute._value;
            _atribValueChangeObserver = new PropertyObserver<Attrib>(_attribute)
                .RegisterHandler(at => at.Value, at =>
                {
                    // Every property derived from the model value is listed here; a new derived
                    // property must be added too, or the view will not refresh when the value
                    // changes.
                    OnPropertyChanged("Value");
                    OnPropertyChanged("EnumValue");
                    OnPropertyChanged("MSEnumValues");
                    OnPropertyChanged("ModeAuto");
                    OnPropertyChanged("IsModified");
                    OnPropertyChanged("TrueValue");
                    OnPropertyChanged("RefIconType");
                    OnPropertyChanged("ReferencedElementsAttribVM");
                });
        }

        public bool HasInitialValue { get; set; }
        #region Properties

        public object Value
        {
            get
            {
                var attributeValue = _attribute.Value;
                // A value wrapped in % at both ends displays as empty, so "%x%" shows "", while
                // TrueValue still returns the raw text.
                return attributeValue.ToString().StartsAndEndsWith("%") ? string.Empty : attributeValue;
            }
            set
            {
                // Null writes, read-only attributes and attributes flagged with HasInitialValue
                // are silently ignored, and no undo entry is recorded for them.
                if(IsReadOnly || value == null || HasInitialValue)
                {
                    return;
                }
                SetValue(value);
                if (CanUndoRedo)
                {                    
                    MainViewModel.UndoRedo.InsertInUnDoRedoForChangeAttribValue(ModelAtrib);
                }
            }
        }

        public object TrueValue
        {
            get
            {
                return _attribute._value;
            }
            set
            {
                // Unlike the Value setter, this one ignores HasInitialValue, so it can still write
                // an attribute whose Value setter is blocked.
                if (value != null)
                {                    
                    if (!IsReadOnly)
                    {
                        SetValue(value);
                        if (CanUndoRedo)
                        {                            
                            MainViewModel.UndoRedo.InsertInUnDoRedoForChangeAttribValue(ModelAtrib);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forma de cambiar el valor sin que sea registrado como cambio pero si en al bd
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(object value)
        {
            _attribute.Value = value;
        }

        public string OriginalValue { get; set; }

        public string BType
        {
            get { return _attribute.bType; }
        }

        public bool AcceptsReferences
        {
            // Any ValKind containing "Ref", such as "Set_or_Ref", counts as accepting references.
            get { return _attribute.ValKind.Contains("Ref"); }
        }

        public string RefIconType
        {
            get
            {
                // Only "Set_or_Ref" attributes choose between the reference and value icons, based
                // on whether the raw value is wrapped in %; every other kind uses the generic link
                // icon.
                if(ModelAtrib.ValKind == "Set_or_Ref")
                {
                    if (ModelAtrib._value.StartsAndEndsWith("%"))
                    {
                        return "/Cymemex.Common.ResourceLibrary;component/Images/VlinkRef.png";
                    }
                    return "/Cymemex.Common.ResourceLibrary;component/Images/VlinkVal.png";
                }
                return "/Cymemex.Common.ResourceLibrary;component/Images/Vlink.png";
            }
        }

        public Attrib ModelAtrib { get { return _attribute; } }
        public AttributeVM ReferencedElementsAttribVM
        {
            get
            {
                // SolveValue runs on each read so that ReferencedElementsAttrib is current, and
                // each read builds a new AttributeVM with no parent and a visible header.
                _attribute.SolveValue();
                return _attribute.ReferencedElementsAttrib == null ? null : new AttributeVM(_attribute.ReferencedElementsAttrib);
            }
        }
        public string EnumValue 
        {
            get
            {
                return ModelAtrib.GetEnumValue;
            }
        }
        public string MSEnumValues
        {
            get
            {
                return string.Join(";", ModelAtrib.GetMSEnumValues);
            }
        }
        public bool ValueIsZpath()
        {
            return _attribute._value.StartsAndEndsWith("#");
        }
        public bool IsModified
        {
            get
            {
                // This compares raw text with OriginalValue, so setting the text back to its
                // original clears the flag.
                return _attribute._value != OriginalValue;
            }
        }
        public bool ModeAuto
        {
            get
            {
                // Auto mode shows only while the value is unedited, the model's Config is "Auto"
                // and the owner has set CanBeInModeAuto.
                return !IsModified && _attribute.Config == "Auto" && CanBeInModeAuto;
            }            
        }
        public object FakeValue
        {
            get { return "Auto"; }
            // This write skips the Value setter's checks and its undo recording, and the getter
            // always returns "Auto".
            set { SetValue(value); OnPropertyChanged("FakeValue"); }
        }
        public string RequiredMark
        {
            get
            {
                return ModelAtrib.Use == "required" ? "*" : string.Empty;
            }
        }

        public bool HeaderVisible { get; set; }
        public ICommand ClearAtribCommand
        {
            get
            {
                // Each read of the property creates a new command instance.
                return new Commands.DelegateCommand(
                    () =>
                    {
                        // Clearing goes through the Value setter, so it is recorded for undo and
                        // does nothing while HasInitialValue is set.
                        Value = ModelAtrib.ProperEmptyVal();
                    }
                    , () => 
                    {
                        return !IsReadOnly;
                    });
            }
        }
        #endregion
    }
}
