using System.Windows.Controls;

namespace Cymemex.Common.Infrastructure.Gui
{
    /// <summary>
    /// Root class of the modules' views (XAML roots gui:ViewControl) that are placed in the shell's
    /// regions.
    /// </summary>
    public class ViewControl : UserControl
    {
    }
}
