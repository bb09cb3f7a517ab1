/*
 * Tree node contract: parent and child links, tri-state selection, an enabled flag, and methods to
 * set or recheck selection with optional propagation.
 */
using System.Collections;
using System.Collections.Generic;

namespace CIDImporter.ViewModels
{
    public interface ISelectable
    {
        ISelectable Parent { get; set; }
        bool? IsSelected { get; set; }
        IList<ISelectable> Children { get; set; }
        bool IsEnabled { get; set; }
        void SetIsChecked(bool? value, bool updateChildren, bool updateParent);
        void VerifyCheckState(bool checkParent = true);

    }
}
