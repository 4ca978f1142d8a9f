// Stand-in for the maker's UI theme: a command binding's command runs.
namespace Eltador.AvaloniaTheme;

public class ExecutedRoutedEventArgs(RoutedCommand command, object? parameter) : EventArgs
{
    public RoutedCommand Command { get; } = command;
    public object? Parameter { get; } = parameter;
}
