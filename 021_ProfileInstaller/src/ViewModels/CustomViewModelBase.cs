/*
 * Keeps a tri-state selection tree. Setting IsSelected pushes a definite value down to all
 * children, then makes the parent recompute its state from its children, which climbs to the root.
 * Null means mixed and is never pushed down. Expanding while Ctrl is held copies the expansion to
 * the items GetChildren returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.Infrastructure.ViewModel;

namespace ProfileInstaller.ViewModels
{
	public abstract class CustomViewModelBase : ViewModelBase, ISelectable
	{
		private Boolean? _isSelected = false;
		private Boolean _isExpanded;

		[XmlIgnore()]
		public ISelectable Parent
		{
			get; set;
		}

		[XmlIgnore()]
		public IList<ISelectable> Children
		{
			get; set;
		}

		[XmlIgnore()]
		public virtual Boolean? IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				SetIsChecked(value, true, true);
			}
		}

		[XmlIgnore()]
		public virtual Boolean IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (value != _isExpanded)
				{
					_isExpanded = value;
					// Cast throws if any returned item is not a CustomViewModelBase.
					if (KeyboardStatus.CtrlDown == true)
					{
						Children.GetChildren(f => { return f.Children; }, false).Cast<CustomViewModelBase>().ForEach(child =>
						{
							child.IsExpanded = value;
						});
					}
					OnPropertyChanged("IsExpanded");
				}
			}
		}

		public void SetIsChecked(Boolean? value, Boolean updateChildren, Boolean updateParent)
		{
			// Returning on an unchanged value ends the mutual calls between parent and child.
			if (value == _isSelected)
				return;

			_isSelected = value;

			if (updateChildren && _isSelected.HasValue && Children != null)
				Children.ForEach(c => c.SetIsChecked(_isSelected, true, false));

			if (updateParent && Parent != null)
				Parent.VerifyCheckState();

			OnPropertyChanged("IsSelected");
			OnPropertyChanged("Modified");
		}

		public void VerifyCheckState()
		{
			// Children [true, true] give true and [true, false] give null; an empty list also
			// leaves null, which marks this node mixed.
			Boolean? state = null;
			if (Children == null)
				return;

			for (Int32 i = 0; i < Children.Count; ++i)
			{
				Boolean? current = Children[i].IsSelected;
				if (i == 0)
				{
					state = current;
				}
				else if (state != current)
				{
					state = null;
					break;
				}
			}
			SetIsChecked(state, false, true);
		}
	}
}
