using System.Collections.Generic;

namespace Wizards.ViewModels
{
    public interface ISelectable
    {
        /// <summary>
        /// The parent of this item or null.
        /// </summary>
        ISelectable Parent { get; set; }
        /// <summary>
        /// True, false or null
        /// </summary>
        bool? IsSelected { get; set; }


        /// <summary>
        /// Null means a leaf; VerifyCheckState and the downward update both skip it.
        /// </summary>
        IList<ISelectable> Children { get; set; }

        /// <summary>
        /// The flags choose which way a change spreads, down to children and/or up to the parent.
        /// </summary>
        void SetIsChecked(bool? value, bool updateChildren, bool updateParent);
        void VerifyCheckState();
    }
}
