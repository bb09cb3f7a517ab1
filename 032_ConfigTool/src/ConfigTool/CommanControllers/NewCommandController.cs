using System.Windows.Controls;
using System.Windows.Input;
using ConfigToolCommons;
using Cymemex.Common.Infrastructure.Interfaces;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// File > New (Ctrl+N): a new configuration with the IED of the model the user picks.
    /// </summary>
    public class NewCommandController : CommandController
    {
        public NewCommandController(IShell shell) : base(shell)
        {
        }

        protected override RoutedCommand Command
        {
            get { return ApplicationCommands.New; }
        }

        protected override MenuItem MenuItem
        {
            get { return Shell.StandardMenuBar.MenuItemNew; }
        }

        protected override void Execute(object parameter)
        {
            if (ConfigurationMayBeReplaced())
            {
                GlobalCommands.NewProjectFile(false);
            }
        }
    }
}
