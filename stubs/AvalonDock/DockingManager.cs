// Stand-in for AvalonDock 1.x (AvalonDock): DockingManager, the root of a docking layout.
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>Holds the layout (a ResizingPanel of panes) as its Content and shows it over its whole area.</summary>
    public class DockingManager : ContentControl
    {
        public DockingManager()
        {
            Focusable = false;
            IsTabStop = false;
        }
    }
}
