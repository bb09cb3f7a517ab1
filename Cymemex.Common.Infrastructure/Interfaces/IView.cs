namespace Cymemex.Common.Infrastructure.Interfaces
{
    /// <summary>
    /// Marks a module's view, registered in the container under a name and placed in a region.
    /// </summary>
    public interface IView
    {
    }
}
