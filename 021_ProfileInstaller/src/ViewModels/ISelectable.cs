/*
 * Contract for nodes of a tri-state selection tree, so parents and children can update each
 * other's check state through the interface alone.
 */
using System;
using System.Collections.Generic;

namespace ProfileInstaller.ViewModels
{
	public interface ISelectable
	{
		ISelectable Parent
		{
			set; get;
		}
		Boolean? IsSelected
		{
			set; get;
		}

		IList<ISelectable> Children
		{
			set; get;
		}

		void SetIsChecked(Boolean? value, Boolean updateChildren, Boolean updateParent);

		void VerifyCheckState();
	}
}
