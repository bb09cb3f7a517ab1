using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// File > Texts: the program's texts (language resources and relay texts) to and from Excel, in the EldeRo module's
    /// window, which its ConfigReportEvent opens when it comes without an element.
    /// </summary>
    public class GestionTextosCommandController : CommandController
    {
        private const string ModuleName = "EldeRo";

        public static readonly RoutedUICommand GestionTextos = new RoutedUICommand("Texts", "GestionTextos", typeof(GestionTextosCommandController));

        private readonly IModuleManager moduleManager;
        private readonly IEventAggregator eventAggregator;

        public GestionTextosCommandController(IShell shell, IModuleManager moduleManager, IEventAggregator eventAggregator) : base(shell)
        {
            this.moduleManager = moduleManager;
            this.eventAggregator = eventAggregator;
        }

        protected override RoutedCommand Command
        {
            get { return GestionTextos; }
        }

        protected override MenuItem MenuItem
        {
            get { return Shell.StandardMenuBar.MenuGestionTextos; }
        }

        /// <summary>As the menu's other reports, nothing happens when the module is not installed.</summary>
        protected override void Execute(object parameter)
        {
            if (File.Exists(Constants.RutaModulos + "\\" + ModuleName + ".dll"))
            {
                moduleManager.LoadModule(ModuleName);
                eventAggregator.GetEvent<ConfigReportEvent>().Publish(null);
            }
        }
    }
}
