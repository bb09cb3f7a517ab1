// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): IDragInfo, what is known about a drag from where it starts.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        /// <summary>
        /// What the drag carries. Set by the drag handler. For a drag that another (plain WPF) source started, it is
        /// the data that source put in its data object.
        /// </summary>
        object Data { get; set; }

        /// <summary>The effects the drag allows (Copy and Move unless the drag handler narrows them).</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>The item under the mouse where the drag started (the element's DataContext outside an items control).</summary>
        object SourceItem { get; }
    }
}
