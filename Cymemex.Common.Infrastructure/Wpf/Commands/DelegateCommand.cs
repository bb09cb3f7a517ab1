using System;
using System.Windows.Input;

namespace Cymemex.Common.Infrastructure.Wpf.Commands
{
    /// <summary>
    /// A command that runs an action, enabled while the optional canExecute function returns true.
    /// WPF asks again whenever it re-evaluates commands (CommandManager.RequerySuggested), so for
    /// example an Undo button follows the undo history by itself.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
