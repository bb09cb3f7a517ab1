using System.Collections.Generic;

namespace IEDFeatures.ViewModels
{
    /// <summary>
    /// A group view that keeps a blank template item (the dummy) beside the cells the user has
    /// selected: the values filled in the dummy can be added as a new item or copied into the
    /// selected cells.
    /// </summary>
    public interface IDummyManager
    {
        DummyItemVM DummyItem { get; }

        IList<CustomViewModelBase> SelectedChildren { get; }
    }
}
