using System.Windows.Controls.Primitives;

namespace Cymemex.Common.Infrastructure.Interfaces
{
    /// <summary>
    /// The main window of the application, as the libraries below it see it.
    /// </summary>
    public interface IShell
    {
        StatusBar AppStatusBar { get; }
    }
}
