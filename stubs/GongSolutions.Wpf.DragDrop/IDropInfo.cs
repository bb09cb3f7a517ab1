// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): IDropInfo and RelativeInsertPosition, what is known about a drag over a drop target.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        /// <summary>The dragged data.</summary>
        object Data { get; }

        /// <summary>The drag the data comes from.</summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// The item under the mouse in the target items control (null over its empty part); for a target that isn't an
        /// items control, its DataContext.
        /// </summary>
        object TargetItem { get; }

        /// <summary>Where the mouse is against the target item: before or after it, and for a tree item also over its middle.</summary>
        RelativeInsertPosition InsertPosition { get; }

        /// <summary>The adorner to show on the target (a DropTargetAdorners member), or null for none.</summary>
        Type DropTargetAdorner { get; set; }

        /// <summary>The effect the handler accepts the drop with; None refuses it.</summary>
        DragDropEffects Effects { get; set; }
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        /// <summary>No target item (the mouse is over the empty part of the target, or the target isn't an items control).</summary>
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        /// <summary>Over the middle half of a tree item, added to Before or After.</summary>
        TargetItemCenter = 4
    }
}
