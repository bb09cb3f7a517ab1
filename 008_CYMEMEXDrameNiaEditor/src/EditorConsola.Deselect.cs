using System.Windows.Controls;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Members of the editor that its files call in a form none of them declares.
    /// </summary>
    public partial class EditorConsola : UserControl
    {
        /// <summary>
        /// Deselects everything on the page, deleting nothing.
        /// </summary>
        public void RemoveAllSelections(DrawingPage drPage)
        {
            RemoveAllSelections(drPage, false);
        }
    }
}
