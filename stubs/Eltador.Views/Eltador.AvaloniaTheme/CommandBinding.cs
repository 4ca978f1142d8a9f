// Stand-in for the maker's UI theme: a routed command bound to its handler.
namespace Eltador.AvaloniaTheme;

public class CommandBinding(RoutedCommand command, Action<object?> executed, Func<object?, bool>? canExecute = null)
{
    public RoutedCommand Command { get; } = command;
    public Action<object?> Executed { get; } = executed;
    public Func<object?, bool>? CanExecute { get; } = canExecute;
}
