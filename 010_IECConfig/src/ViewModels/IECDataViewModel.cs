/*
 * Base node of the view-model tree. Each node has a translated description, child nodes, selection
 * and visibility state, and validation helpers that report failures to the central error manager.
 * AddAttribute builds IECAttributeVM children from a DOI or SDI together with the DOType's
 * attribute definitions. UpdateValues and UpdateChildrenValuesValid push change notifications
 * through the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.CollectionClasses;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IECConfig.ViewModels
{
	public abstract class IECDataViewModel : ViewModelBase
	{
		private readonly ObservableCollection<IECDataViewModel> children;
		private DefaultableDictionary<string, IECDataViewModel> childrenDictionary;
		private bool isSelected;
		internal string _desc;
		private bool isVisible = true;

		protected IECDataViewModel()
		{
			Attributes = new List<IECAttributeVM>();
			children = new ObservableCollection<IECDataViewModel>();
		}

		public IECDataViewModel Parent { get; set; }

		public IList<IECAttributeVM> Attributes { get; private set; }

		public ObservableCollection<IECDataViewModel> Children
		{
			get { return children; }
		}

		public DefaultableDictionary<string, IECDataViewModel> ChildrenDictionary
		{
			get
			{
				// Built once from the Children present at first read and keyed by translated Desc.
				// ToDictionary throws on duplicate descriptions, and later changes to Children are
				// not reflected unless the property is reassigned.
				return childrenDictionary ?? (childrenDictionary = new DefaultableDictionary<string, IECDataViewModel>(Children.ToDictionary(at => at.Desc), null));
			}
			set
			{
				childrenDictionary = value;
			}
		}

		public string Desc
		{
			// The stored key is translated on every read, and a null key shows a placeholder.
			get { return _desc != null ? UITextLookupConverter.Traduccion(_desc) : "?????????????"; }
			set
			{
				_desc = value;
				OnPropertyChanged("Desc");
			}
		}

		public virtual bool IsModified => false;

		public tDOType DOType { get; protected set; }

		public virtual string ToolTip { get; protected set; }

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				if (value != isSelected)
				{
					isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public bool ShowInWindow { get; set; }

		public bool HasChildren => Children.Count > 0;

		public bool HasAttributes => Attributes.Count > 0;

		public ushort ShowOrder { get; set; }

		public bool IsShowData { get; set; }

		public bool IsVisible
		{
			get
			{
				return isVisible;
			}
			set
			{
				isVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

		public virtual bool CanBeRemoved => false;

		public virtual bool CanAddChildren => false;

		/// <summary>
		/// Only direct attribute children count, and a node with none is valid.
		/// </summary>
		public bool ChildrenValuesValid => Children.OfType<IECAttributeVM>().All(at => at.IsValueValid);

		#region Validation

		public void UpdateChildrenValuesValid()
		{
			// Validity is recomputed on each read, so raising the notification is enough to
			// refresh bindings.
			OnPropertyChanged("ChildrenValuesValid");
		}

		public bool CheckString(object value, string pattern, int minLenght = 1)
		{
			string s = value.ToString();
			bool result = s.CheckString(pattern, minLenght);
			if (!result)
			{
				ThrowError("Incorrect string", s);
			}
			return result;
		}

		public bool CheckUniqueness<T>(T value, IEnumerable<T> valueList, string errorMsg = null)
		{
			errorMsg = errorMsg ?? "The element is not unique (validate)";
			bool result = !valueList.Contains(value);
			if (!result)
			{
				ThrowError(errorMsg, value.ToString());
			}
			return result;
		}

		public bool CheckLimits(object value, double? max = null, double? min = null, double? step = null, string errorMsg = null)
		{
			errorMsg = errorMsg ?? "Value is out of limits";
			double val;
			try
			{
				val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				// Values that cannot be converted are reported as InvalidValue rather than with
				// errorMsg.
				ThrowError("InvalidValue", value.ToString());
				return false;
			}
			bool result = true;
			// Bounds are inclusive: with max 10 and min 0, both 0 and 10 pass, and 10.5 fails.
			if (max != null && val > max)
			{
				result = false;
			}
			if (min != null && val < min)
			{
				result = false;
			}
			// Step test uses decimal remainder, so a value such as 0.3 with step 0.1 passes.
			if (step != null && !IsMultipleOfStep(val, step.Value))
			{
				result = false;
			}
			if (!result)
			{
				ThrowError(errorMsg, value.ToString());
			}
			return result;
		}

		private static bool IsMultipleOfStep(double val, double step)
		{
			try
			{
				// A zero step always fails. Casting a double too large for decimal throws
				// OverflowException, which is an ArithmeticException, so the double fallback below
				// is used.
				return step != 0 && (decimal)val % (decimal)step == 0;
			}
			catch (ArithmeticException)
			{
				return (val / step) % 1 == 0;
			}
		}
		#endregion

		#region Attributes

		public void AddAttribute(tDOI model, string desc, string daName, ushort order = 0, int convFactor = 1, CheckValue valueChecker = null, string bType = null)
		{
			if (model == null)
			{
				return;
			}
			var dai = model.GetDAI(daName);
			// The definition is looked up in this node's DOType rather than derived from model, so
			// DOType must be set before calling.
			var da = DOType.GetDA(MainViewModel.IED.RelatedSCL.DataTypeTemplates, daName);
			if (dai == null && da == null)
			{
				return;
			}
			var attr = new IECAttributeVM(desc, dai, da, convFactor, valueChecker) {ShowOrder = order};
			if (bType != null)
			{
				// Overrides the type taken from da after construction, so decimal places follow
				// the override, while possible values built in the constructor stay as they were.
				attr.BType = bType;
			}
			Children.Add(attr);
		}

		public void AddAttribute(tSDI model, string desc, string daName, ushort order = 0, int convFactor = 1, CheckValue valueChecker = null, string bType = null)
		{
			if (model == null)
			{
				return;
			}
			var dai = model.GetDAI(daName);
			// Works like the DOI overload but reads the DAI from a structured instance.
			var da = DOType.GetDA(MainViewModel.IED.RelatedSCL.DataTypeTemplates, daName);
			if (dai == null && da == null)
			{
				return;
			}
			var attr = new IECAttributeVM(desc, dai, da, convFactor, valueChecker) { ShowOrder = order };
			if (bType != null)
			{
				attr.BType = bType;
			}
			Children.Add(attr);
		}
		#endregion

		public void UpdateValues()
		{
			var attr = this as IECAttributeVM;
			if (attr != null)
			{
				attr.UpdateValue();
			}
			else
			{
				// Recurses down to attribute leaves, which re-raise their Value, IsModified and
				// IsValueValid notifications.
				Children.ForEach(ch => ch.UpdateValues());	
			}
		}

		public virtual void ConfigFinished()
		{
		}

		protected void ThrowError(string messageKey, string sourceElement)
		{
			// The translated key is joined to the element text with tabs and a dash.
			CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(messageKey) + "\t\t -" + sourceElement);
		}
	}
}
