namespace Cymemex.ConfigTool.Controllers
{
    /// <summary>
    /// A controller of the shell. The Bootstrapper runs every named registration once, when the shell has been created.
    /// </summary>
    public interface IGeneralController
    {
        void Run();
    }
}
