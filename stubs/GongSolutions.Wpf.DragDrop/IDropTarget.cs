// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): IDropTarget, the handler that accepts drops.
namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Set as DragDrop.DropHandler on a drop target (usually its view model).</summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Called while data is dragged over the target: set dropInfo.Effects to accept it (None refuses) and
        /// dropInfo.DropTargetAdorner to show where it would go.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>Called when the data is dropped on the target.</summary>
        void Drop(IDropInfo dropInfo);
    }
}
