/*
 * Declares a selectable tree node with Parent, Children and a nullable selection flag, plus a
 * delegate that turns an IED into a folder name.
 */
using System.Collections.Generic;

namespace EldeRo.ViewModels {
    public delegate string FolderNameDelegate(Cymemex.Common.ICFDataManager.Models.IED ied);

    public interface ISelectable {
        ISelectable Parent { get; set; }
        bool? IsSelected { get; set; }
        IList<ISelectable> Children { get; set; }
        void SetIsChecked(bool? value, bool updateChildren, bool updateParent);
        void VerifyCheckState();
    }
}
