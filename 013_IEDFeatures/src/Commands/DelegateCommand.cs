using System;
using System.ComponentModel;
using System.Windows.Input;

namespace IEDFeatures.Commands
{
    /// <summary>
    /// The infrastructure's command (an action, enabled while canExecute returns true), under the
    /// name this module's view models use.
    /// </summary>
    public class DelegateCommand : Cymemex.Common.Infrastructure.Wpf.Commands.DelegateCommand
    {
        public DelegateCommand(Action execute)
            : base(execute)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : base(execute, canExecute)
        {
        }
    }

    /// <summary>
    /// A command whose action and canExecute function take the command parameter as a T. A
    /// parameter given as text in XAML ("True", "1") is converted to T; a missing one is default(T).
    /// WPF asks again for canExecute whenever it re-evaluates commands.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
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
            return canExecute == null || canExecute(ToParameter(parameter));
        }

        public void Execute(object parameter)
        {
            execute(ToParameter(parameter));
        }

        private static T ToParameter(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T)
            {
                return (T)parameter;
            }
            // A parameter of no use as a T (a binding not resolved yet) counts as missing.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            return converter.CanConvertFrom(parameter.GetType()) ? (T)converter.ConvertFrom(parameter) : default(T);
        }
    }
}
