using System.Windows.Controls;
using System.Windows.Input;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;
using Cymemex.ConfigTool.Controllers;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// A command of the shell. Run binds it on the shell window, so that its menu item and its keys reach it from
    /// anywhere in the window, and hands it to its menu item when the menu has one for it.
    /// </summary>
    public abstract class CommandController : IGeneralController
    {
        protected CommandController(IShell shell)
        {
            Shell = (Views.Shell)shell;
        }

        protected Views.Shell Shell { get; private set; }

        protected abstract RoutedCommand Command { get; }

        /// <summary>The menu item that carries the command, or null.</summary>
        protected virtual MenuItem MenuItem
        {
            get { return null; }
        }

        public void Run()
        {
            Shell.CommandBindings.Add(new CommandBinding(Command, (sender, e) => Execute(e.Parameter), (sender, e) => e.CanExecute = CanExecute(e.Parameter)));
            if (MenuItem != null)
            {
                MenuItem.Command = Command;
            }
        }

        protected virtual bool CanExecute(object parameter)
        {
            return true;
        }

        protected abstract void Execute(object parameter);

        /// <summary>
        /// Before another configuration replaces the open one, the user may save it: false when the user cancels, or
        /// chose to save and the save failed.
        /// </summary>
        protected static bool ConfigurationMayBeReplaced()
        {
            switch (GlobalCommands.SaveIfConfigModified())
            {
                case Constants.UserOptions.CANCEL:
                    return false;
                case Constants.UserOptions.YES:
                    return !DataSource.ICF.savingToFileIsPending;
                default:
                    return true;
            }
        }
    }
}
