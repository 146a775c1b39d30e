using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.Abstraction;

/// <summary>
/// Asynchronous twin of RelayCommand. Execute starts the delegate on the calling thread and does
/// not wait for it; nothing stops a second start while the first still runs.
/// </summary>
public class AsyncCommand : ICommand
{
    private readonly Func<object, Task> _execute;
    private readonly Predicate<object> _canExecute;

    public AsyncCommand(Func<object, Task> execute, Predicate<object> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

    public async void Execute(object parameter) => await _execute(parameter);

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
