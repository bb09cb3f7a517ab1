using ContinuousLinq;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.UIHelpers;


namespace IEDFeatures.ViewModels
{
	public sealed class HierarchyGridGroupVM : RsGroupVM, IDummyManager
	{
		ReadOnlyContinuousCollection<HierarchyGridGroupVM> _gridGroups;
		int _level = -1;
		const int GroupIndent = 12;
		const int ItemIndent = 8;
		readonly HierarchyGridFeatures gridGroup;
		public static SuperGroup SuperGroup;
		DummyItemVM _dummyItem;
		/// <summary>
		/// Root grid group: finds the top-most grid ancestor and uses the first item type it allows
		/// for the template; with none, DummyItem stays null.
		/// </summary>
		public HierarchyGridGroupVM(HierarchyGridFeatures hierarchyGrid, SuperGroup superG)
			: this(hierarchyGrid, parent: superG)
		{
			// Static, so the last root built is the one every grid group reports expansion to.
			SuperGroup = superG;
			DataUnit highestParent = hierarchyGrid;
			while (highestParent.Parent is HierarchyGridFeatures)
			{
				highestParent = highestParent.Parent;
			}

			HierarchyGridFeaturesType resGroupType = (HierarchyGridFeaturesType)highestParent.ModelType();
			if (resGroupType != null)
			{
				// HG groups ar not structured, dummy for adding new item
				ItemType dummyItemType = resGroupType.AllowedTypes.OfType<ItemType>().FirstOrDefault();
				if (dummyItemType != null)
				{
					DummyItem = new DummyItemVM(dummyItemType, this);
				}
			}

		}

		public HierarchyGridGroupVM(HierarchyGridFeatures hierarchyGrid, CustomViewModelBase parent = null)
		{
			this.gridGroup = hierarchyGrid;
			_model = gridGroup;
			this._parent = parent;
		}

		void Populate()
		{
			// Child groups and items are built only when the group is first expanded.
			_gridGroups = from gr in gridGroup.GridGroups where gr.Show select new HierarchyGridGroupVM(gr, this);

			Items = from item in gridGroup.Items select new ItemVM(item, this);

			Children = Items.Concat<CustomViewModelBase>(_gridGroups);


			// Esto es por el de los CheckBoxes: aparte de para poner la indentación.
			// Si usas un estilo dinamico, no hace falta.... pero debe ser tan mierda el binding de WPF que no se entera ni de que ha
			// invalidado los estilos porque cambie yo el nivel en esta clase, asin que ya no pongo estilos dinamicos y te pegas el curro de actualizar luego la indentacion de los items manualmente 
			var itemsMargin = new Thickness(Level * GroupIndent + ItemIndent, 0, 0, 0);  // items are indented further than subgroups (they are in same level)
			Items.ForEach(it => it.Margin = itemsMargin);
		}

		public ReadOnlyContinuousCollection<HierarchyGridGroupVM> GridGroups
		{
			get
			{
				return _gridGroups;
			}
		}

		public IEnumerable<CustomViewModelBase> GetVisibleDescendants
		{
			get
			{
				if (IsExpanded)
				{
					// Collapsed subgroups still appear, but their contents do not.
					return Items.Concat(GridGroups.SelectMany(x => (new[] { x }).Concat(x.GetVisibleDescendants)));
				}

				return new CustomViewModelBase[] { };
			}
		}

		public IEnumerable<CustomViewModelBase> GetDescendantsRoot
		{
			get
			{
				// Lists the contents even while this group is collapsed; deeper levels follow
				// their own expansion.
				return Items.Concat(GridGroups.SelectMany(x => (new[] { x }).Concat(x.GetVisibleDescendants)));
			}
		}

		public override bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				if (_isExpanded == value)
					return;

				_isExpanded = value;

				if (value && Items == null)  // populate now
					Populate();

				// Holding Ctrl applies the same expand or collapse to all children.
				if (KeyboardStatus.CtrlDown)
					VMOperations.ExpandCollapseChildren(this, value);

				SuperGroup.RefreshHierarchyGridFeatures(this, value);
				OnPropertyChanged("IsExpanded");

			}
		}
		public bool IsExpandable { get { return true; } }

		int Level
		{
			get
			{
				// Computed once and cached; a SuperGroup parent means level 0, otherwise one
				// deeper than the parent grid group.
				if (_level == -1)
					_level = Parent is SuperGroup ? 0 : ((HierarchyGridGroupVM)Parent).Level + 1;

				return _level;
			}
		}

		public Thickness Margin
		{
			get { return new Thickness(Level * GroupIndent, 0, 0, 0); }
		}

		public DummyItemVM DummyItem
		{
			get
			{
				return _dummyItem;
			}
			set
			{
				_dummyItem = value;

				OnPropertyChanged("DummyItem");
			}
		}
	}
}
