// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): IDragSource, the handler that decides what a drag carries.
using System;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Set as DragDrop.DragHandler on a drag source (usually its view model).</summary>
    public interface IDragSource
    {
        /// <summary>Whether a drag may start from dragInfo.SourceItem.</summary>
        bool CanStartDrag(IDragInfo dragInfo);

        /// <summary>Fills dragInfo.Data (and may narrow dragInfo.Effects); a drag with no Data or no Effects doesn't start.</summary>
        void StartDrag(IDragInfo dragInfo);

        /// <summary>Called after a drop target took the data.</summary>
        void Dropped(IDropInfo dropInfo);

        /// <summary>Called when the drag ended without a drop.</summary>
        void DragCancelled();

        /// <summary>Called with an exception thrown while dragging; false lets it go on up.</summary>
        bool TryCatchOccurredException(Exception exception);
    }
}
