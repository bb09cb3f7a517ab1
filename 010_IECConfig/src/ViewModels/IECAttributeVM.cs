/*
 * Wraps one configurable value behind getter, setter, checker and validity delegates, and exposes
 * it to the UI with undo, validation and change notification. Every constructor chains to the
 * four-delegate one, which uses a private backing field when no getter or setter is given, records
 * the starting value for IsModified, and sets the initial read-only state. The others then add
 * length limits, a MAC flag, possible values, an SCL attribute or a DAI/DA pair. Edits go through
 * the Value setter, which rounds, checks, records undo, writes the value scaled by the conversion
 * factor, and then notifies the parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary.Translation;
using DataUnit = Cymemex.Common.ICFDataManager.Models.DataUnit;

namespace IECConfig.ViewModels
{
	public delegate object GetValue();
	public delegate void SetValue(object val);
	public delegate bool CheckValue(object val);
	public delegate bool ValidValue();

	public class IECAttributeVM : IECDataViewModel
	{
		public event Action<IECAttributeVM> ValueChanged;
		private readonly GetValue valGetter;
		private readonly SetValue valSetter;
		public readonly CheckValue valChecker;
		public readonly ValidValue valValid;
		private object originalValue;
		private bool isReadOnly;
		private bool? isValueValid;
		private object value;
		private AT at;
		private long? minValue;
		private long? maxValue;

		public IECAttributeVM(string desc, GetValue valueGetter, SetValue valueSetter, CheckValue valueChecker, int maxLenght = 0, int minLenght = 1) :
			this(desc, valueGetter, valueSetter, valueChecker)
		{
			MaxLentgh = maxLenght;
			MinLentgh = minLenght;
		}

		public IECAttributeVM(string desc, GetValue valueGetter, SetValue valueSetter, bool isMAC) :
			this(desc, valueGetter, valueSetter, (CheckValue)null)
		{
			IsMAC = isMAC;
		}

		public IECAttributeVM(string desc, GetValue valueGetter, SetValue valueSetter, IEnumerable possibleValues, CheckValue valueChecker = null) :
			this(desc, valueGetter, valueSetter, valueChecker)
		{
			PossibleValues = possibleValues;
		}

		private readonly int convFactor = 1;

		private IList<object> selectedItems = new List<object>();

		public IECAttributeVM(string desc, GetValue valueGetter, SetValue valueSetter = null, CheckValue valueChecker = null)
		{
			_desc = desc;
			valGetter = valueGetter ?? (() => value);
			valSetter = valueSetter ?? (val => value = val);
			valChecker = valueChecker;
			originalValue = valGetter();

			// Attributes without a setter, or that are drop targets, start read-only.
			IsReadOnly = valueSetter == null || IsReference; 
		}

		public IECAttributeVM(string desc, GetValue valueGetter, SetValue valueSetter, ValidValue valueValid):
			this(desc, valueGetter, valueSetter, (CheckValue)null)
		{
			valValid = valueValid;
		}

		public IECAttributeVM(string desc, bool isReadOnly = true, string btype = "VisString") :
			this(desc, (GetValue)null, null)
		{
			BType = btype;
			
			IsReadOnly = isReadOnly;
		}

		public IECAttributeVM(AT at, GetValue valueGetter, SetValue valueSetter = null, CheckValue valueChecker = null, string datype = null):
			this(at.Desc, valueGetter, valueSetter, valueChecker)
		{
			At = at;

			// For enumeration attributes the choices are the enum values of the type named by
			// datype, read from the IED's data type templates, so MainViewModel.IED must already
			// be set.
			if (at.Type == "EnumType")
			{
				PossibleValues = MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetEnumtype(datype).EnumVal.Select(en => en.Value);
			}
		}

		/// <summary>
		/// The getter prefers the instance value in dai and falls back to da's value; the setter
		/// writes the new value to dai as an invariant-culture string.
		/// </summary>
		public IECAttributeVM(string desc, tDAI dai, tAbstractDataAttribute da, int conversionFactor = 1, CheckValue valueChecker = null):
			this(desc, () => dai.GetValue() ?? da.GetValue(), val => dai.SetValue(Convert.ToString(val, CultureInfo.InvariantCulture)), valueChecker)
		{
			if (da != null)
			{
				DA = da;

				// A missing valKind counts as "Set", so only an explicit "RO" or a missing dai
				// makes the attribute read-only.
				IsReadOnly = dai == null || (dai.valKind ?? "Set") == "RO";

				BType = da.bType;

				if (BType == "Enum")
				{
					PossibleValues = MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetEnumtype(DA.type).EnumVal.Select(en => en.Value);
				}

				convFactor = conversionFactor;
			}
		}

		public IEnumerable PossibleValues { get; set; }

		public bool MultipleValues { get; set; }

		public IList<object> SelectedItems
		{
			get { return selectedItems; }
			set { selectedItems = value; }
		}

		public bool IsMAC { get; set; }

		public bool IsReadOnly
		{
			get { return isReadOnly; }
			set
			{
				isReadOnly = value;
				OnPropertyChanged("IsReadOnly");
				OnPropertyChanged("IsEnabled");
			}
		}

		public bool IsEnabled => !IsReadOnly;

		public virtual bool IsReference => this is IDropTarget;

		/// <summary>
		/// Read-only attributes never report changes; otherwise the raw getter result is compared
		/// with the value recorded at construction or by SetInitialValue.
		/// </summary>
		public override bool IsModified => !IsReadOnly && !Equals(originalValue, valGetter());

		public int MaxLentgh { get; private set; }

		public int MinLentgh { get; private set; }

		public object DefaultValue { get; set; }

		public object Value
		{
			get
			{
				return ConvertValue(valGetter(), false);
			}
			set
			{
				// Example: with BType "X_2", a typed 3.14159 becomes 3.14 before any check.
				if (DecimalPlaces > 0)
				{
					value = Math.Round(Convert.ToDouble(value), DecimalPlaces);
				}
				// Unchanged values are ignored, and both the type check on BType and the optional
				// checker must pass before anything is written.
				if (!Equals(value, valGetter()) && BType.TypeChecks(value, valChecker == null))
				{
					if (valChecker == null || valChecker(value))
					{
						// The current Value is pushed before writing, so undo restores it through
						// this same setter.
						MainViewModel.UndoRedo.Push(v => Value = v, Value, "ModifyValue");

						valSetter(ConvertValue(value, true));

						if (ValueChanged != null)
						{
							ValueChanged(this);
						}

						// Clearing the cached validity makes the next IsValueValid read call
						// valValid again.
						isValueValid = null;

						UpdateValue();

						if (Parent != null)
						{
							Parent.UpdateChildrenValuesValid();
						}
					}
				}
			}
		}

		private object ConvertValue(object val, bool toCID = false)
		{
			// Example: with factor 1000, reading a stored 1500 gives 1.5 and writing 1.5 stores
			// 1500; the result is a double either way.
			if (convFactor != 1)
			{
				return toCID ? Convert.ToDouble(val)*convFactor : Convert.ToDouble(val)/convFactor;
			}
			return val;
		}

		public bool IsValueValid
		{
			get
			{
				if (isValueValid == null)
				{
					isValueValid = valValid == null || valValid();
				}
				return isValueValid.Value;
			}
		}

		public string BType { get; set; }

		public long? MinValue
		{
			get { return minValue; }
			private set { minValue = value; }
		}

		public long? MaxValue
		{
			get { return maxValue; }
			private set { maxValue = value; }
		}

		public string FloatFormat
		{
			get
			{
				int decimalPlaces = DecimalPlaces;

				if (decimalPlaces > 0)
				{
					return "F" + decimalPlaces;
				}

				return "G";
			}
		}
		public int DecimalPlaces
		{
			get
			{
				if (!string.IsNullOrEmpty(BType))
				{
					// Only a BType with exactly one underscore yields decimals, taken from the
					// part after it; int.Parse throws if that part is not a whole number.
					string[] bType = BType.Split(new char[] { '_' });

					if (bType.Count() == 2)
					{
						return int.Parse(bType[1]);
					}
				}
				return 0;
			}
		}

		public void UpdateValue()
		{
			OnPropertyChanged("Value");
			OnPropertyChanged("IsModified");
			OnPropertyChanged("IsValueValid");
		}

		protected virtual void ClearValue()
		{
			Value = null;
		}

		protected virtual bool CanClearValue()
		{
			return IsReference;
		}

		public void SetInitialValue(object value)
		{
			originalValue = value;
			valSetter(value);
		}

		public tAbstractDataAttribute DA { get; set; }

		public AT At
		{
			get { return at; }
			internal set
			{
				at = value;

				// An empty Btype keeps the current BType, and a non-configurable attribute is
				// forced read-only but is never made writable here.
				if (!string.IsNullOrEmpty(at.Btype))
				{
					BType = at.Btype;
				}

				if (!at.Configurable)
				{
					IsReadOnly = true;
				}
			}
		}
		

		public ICommand ClearAtribCommand => new DelegateCommand(ClearValue, CanClearValue);

		public ICommand SetValueToDefaultCommand => new DelegateCommand(() => Value = DefaultValue, () => DefaultValue != null);		
	}
}
