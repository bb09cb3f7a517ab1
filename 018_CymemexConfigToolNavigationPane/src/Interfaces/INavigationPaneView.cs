using Cymemex.Common.Infrastructure.Interfaces;

namespace Cymemex.ConfigTool.NavigationPane.Interfaces
{
    /// <summary>
    /// The navigation pane's view: the module registers it in the container as its IView "NavigationPaneView" and
    /// places it in NavigationRegion.
    /// </summary>
    public interface INavigationPaneView : IView
    {
    }
}
