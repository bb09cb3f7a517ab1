using System;
using System.Windows.Input;

namespace IEDFeatures.Commands
{
    /// <summary>
    /// A command whose action is given after construction (ExecuteDelegate) and gets the command
    /// parameter as it is. It is always enabled.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        public Action<object> ExecuteDelegate { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (ExecuteDelegate != null)
            {
                ExecuteDelegate(parameter);
            }
        }
    }
}
