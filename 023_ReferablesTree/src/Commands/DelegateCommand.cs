using System;
using System.Windows.Input;

namespace ReferablesTree.Commands
{
  /// <summary>
  /// A command that runs an action, enabled while the optional canExecute function returns true.
  /// With automatic requery disabled, WPF's CommandManager does not ask again on every input: the
  /// tree's "where referenced" commands fix their state when they are made.
  /// </summary>
  public class DelegateCommand : ICommand
  {
    private readonly Action executeMethod;
    private readonly Func<bool> canExecuteMethod;
    private readonly bool isAutomaticRequeryDisabled;
    private EventHandler canExecuteChanged;

    public DelegateCommand(Action executeMethod)
      : this(executeMethod, null, false)
    {
    }

    public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, bool isAutomaticRequeryDisabled)
    {
      if (executeMethod == null)
      {
        throw new ArgumentNullException("executeMethod");
      }
      this.executeMethod = executeMethod;
      this.canExecuteMethod = canExecuteMethod;
      this.isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
    }

    public event EventHandler CanExecuteChanged
    {
      add
      {
        if (isAutomaticRequeryDisabled)
        {
          canExecuteChanged += value;
        }
        else
        {
          CommandManager.RequerySuggested += value;
        }
      }
      remove
      {
        if (isAutomaticRequeryDisabled)
        {
          canExecuteChanged -= value;
        }
        else
        {
          CommandManager.RequerySuggested -= value;
        }
      }
    }

    public bool CanExecute(object parameter)
    {
      return canExecuteMethod == null || canExecuteMethod();
    }

    public void Execute(object parameter)
    {
      executeMethod();
    }
  }
}
