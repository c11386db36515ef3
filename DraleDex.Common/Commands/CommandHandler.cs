using System.Windows.Input;

namespace DraleDex.Common.Commands;

/// <summary>
/// Wraps a parameterless action as an ICommand. Its can-execute answer is fixed when the command is
/// built.
/// </summary>
public class CommandHandler : ICommand
{
    private System.Action _action;
    private bool _canExecute;
    public CommandHandler(System.Action action, bool canExecute)
    {
        _action = action;
        _canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        return _canExecute;
    }

    public event System.EventHandler CanExecuteChanged;

    /// <summary>
    /// The parameter is ignored, and the stored action runs as is.
    /// </summary>
    public void Execute(object parameter)
    {
        _action();
    }
}
