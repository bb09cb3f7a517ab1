namespace Cymemex.Common.Infrastructure.Interfaces
{
    /// <summary>
    /// Shows a module by its name (loading it first when needed).
    /// </summary>
    public interface IModuleController
    {
        void DisplayModule(string moduleName);
    }
}
