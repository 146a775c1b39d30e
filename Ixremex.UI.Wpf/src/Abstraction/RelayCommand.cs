/*
 * Adapts a pair of delegates to WPF's ICommand, so a view model can bind a control to a method and
 * an optional condition; WPF asks CanExecute again whenever CommandManager raises
 * RequerySuggested.
 */
using System;
using System.Windows.Input;
using Ixremex.UI.Wpf.ViewModels;

namespace Ixremex.UI.Wpf.Abstraction;

class RelayCommand : ICommand
{
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <summary>
    /// With no predicate, the command is always enabled.
    /// </summary>
    public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

    public void Execute(object parameter) => _execute(parameter);

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
