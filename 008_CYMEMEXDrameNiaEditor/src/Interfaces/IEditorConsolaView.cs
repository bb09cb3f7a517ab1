using Cymemex.Common.Infrastructure.Interfaces;

namespace CYMEMEX.DrameNia.Editor.Interfaces
{
    /// <summary>
    /// A view of the HMI editor placed in a shell region (the page area, the drawing tools, the
    /// catalogue). Its ViewModel is the editor the module keeps (EditorConsolaModule.Editor), which
    /// the views take as their DataContext.
    /// </summary>
    public interface IEditorConsolaView : IView
    {
        EditorConsola ViewModel { get; }
    }
}

namespace CYMEMEX.DrameNia.Editor
{
    public partial class ToolBoxView
    {
        public EditorConsola ViewModel => EditorConsolaModule.Editor;
    }

    public partial class CatalogueView
    {
        public EditorConsola ViewModel => EditorConsolaModule.Editor;
    }
}
