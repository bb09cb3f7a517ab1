namespace Cymemex.Common.Infrastructure.Interfaces
{
    /// <summary>
    /// A module with a main view. The module registers itself under its name in the container, which
    /// also tells that the module is loaded.
    /// </summary>
    public interface IModulePresentation
    {
        object View { get; }
    }
}
