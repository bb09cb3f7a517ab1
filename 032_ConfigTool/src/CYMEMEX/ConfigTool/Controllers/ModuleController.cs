using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.Interfaces;

namespace Cymemex.ConfigTool.Controllers
{
    /// <summary>
    /// Brings a module up on request (the navigation pane asks for the module of the element chosen).
    /// </summary>
    public class ModuleController : IModuleController
    {
        private readonly IUnityContainer container;
        private readonly IModuleManager moduleManager;

        public ModuleController(IUnityContainer container, IModuleManager moduleManager)
        {
            this.container = container;
            this.moduleManager = moduleManager;
        }

        /// <summary>
        /// A module that is up has registered its IModulePresentation under its name; otherwise it is loaded now (an
        /// on-demand module), and it shows its view when the element's selection reaches it.
        /// </summary>
        public void DisplayModule(string moduleName)
        {
            if (!container.IsRegistered(typeof(IModulePresentation), moduleName))
            {
                moduleManager.LoadModule(moduleName);
            }
        }
    }
}
