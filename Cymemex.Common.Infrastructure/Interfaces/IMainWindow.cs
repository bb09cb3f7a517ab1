namespace Cymemex.Common.Infrastructure.Interfaces
{
    /// <summary>
    /// Marks the application's main window, registered in the container under this interface.
    /// </summary>
    public interface IMainWindow
    {
    }
}
