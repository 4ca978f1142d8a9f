// Stand-in for the maker's UI theme: a routed command bound to the handlers of the element that
// holds the binding (declared in markup).
namespace Eltador.AvaloniaTheme;

public class CommandBinding
{
    public RoutedCommand? Command { get; set; }

    public event EventHandler<ExecutedRoutedEventArgs>? Executed;

    public event EventHandler<CanExecuteRoutedEventArgs>? CanExecute;

    /// <summary>Without a CanExecute handler the command may run whenever it has an Executed handler.</summary>
    internal bool QueryCanExecute(object? sender, object? parameter)
    {
        if (CanExecute is null)
        {
            return Executed is not null;
        }

        var args = new CanExecuteRoutedEventArgs(Command!, parameter);
        CanExecute(sender, args);
        return args.CanExecute;
    }

    internal void RaiseExecuted(object? sender, object? parameter) =>
        Executed?.Invoke(sender, new ExecutedRoutedEventArgs(Command!, parameter));
}
