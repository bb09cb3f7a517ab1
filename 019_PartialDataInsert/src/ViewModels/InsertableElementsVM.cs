/*
 * Tree node for a checkbox view over ICF data. The DataUnit constructor recurses through the
 * visible children of divisible units. The tri-state IsChecked spreads down to enabled children
 * and up to the parents, and a parent becomes null when its children disagree.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ViewModel;
using System.Windows;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace PartialDataInsert.ViewModels
{
	public class InsertableElementsVM : ViewModelBase
	{

		private bool? _isChecked = false;
		public bool? IsChecked { get { return _isChecked; } set { SetIsChecked(value, true, true); } }

		public bool IsExpanded { get; set; }
		public bool IsEnabled { get; set; }

		public InsertableElementsVM()
		{
			Children = new List<InsertableElementsVM>();
			IsEnabled = true;
		}

		public InsertableElementsVM(InsertableElementsVM parent, string desc = null) : this()
		{
			Desc = desc;
			Parent = parent;
		}

		public InsertableElementsVM(DataUnit dataUnit, InsertableElementsVM parent) : this(parent)
		{
			Model = dataUnit;
			Desc = Model.Desc;
			// Units that are not marked divisible get no child nodes, so they can only be checked
			// or unchecked as a whole.
			if (dataUnit.Indivisible == "false")
			{
				Children = dataUnit.getAllChildren.Where(child => child.Show && ICFStructure_utility_fns.ShowInTree(child)).Select(child => new InsertableElementsVM(child, this)).ToList();
			}
		}

		public string Desc { get; protected set; }

		public DataUnit Model { get; set; }

		public InsertableElementsVM Parent { get; protected set; }

		public IList<InsertableElementsVM> Children { get; set; }

		/// <summary>
		/// Only a non-null value is pushed down, so a null coming from VerifyCheckState leaves the
		/// children as they are. Children are told not to update their parent, so the parent is
		/// recomputed only once, here.
		/// </summary>
		private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
		{
			if (value == _isChecked)
				return;
			_isChecked = value;
			if (updateChildren && _isChecked.HasValue)
				Children.Where(ch => ch.IsEnabled).ForEach(c => c.SetIsChecked(_isChecked, true, false));
			// Disabled children keep their old state, so setting true here can still end as null.
			// For example, one enabled child and one unchecked disabled child give true and false,
			// which makes null.
			VerifyCheckState(false);
			if (updateParent && Parent != null)
				Parent.VerifyCheckState();
			OnPropertyChanged("IsChecked");
		}

		void VerifyCheckState(bool updateParent = true)
		{
			bool? state = _isChecked;
			if (Children.Any())
			{
				state = Children[0].IsChecked;
				for (int i = 1; i < Children.Count; i++)
				{
					bool? current = Children[i].IsChecked;
					if (state != current)
					{
						state = null;
						break;
					}
				}
			}
			if (updateParent)
				SetIsChecked(state, false, true);
			else
				_isChecked = state;
		}		
	}
}
