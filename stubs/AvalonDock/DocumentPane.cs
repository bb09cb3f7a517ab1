// Stand-in for AvalonDock 1.x (AvalonDock): DocumentPane, the main working area of the layout.
using System.Windows;

namespace AvalonDock
{
    /// <summary>The pane for documents: it shows its content (the active document view) and stays in the layout when empty.</summary>
    public class DocumentPane : Pane
    {
        static DocumentPane()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentPane), new FrameworkPropertyMetadata(typeof(DocumentPane)));
        }
    }
}
