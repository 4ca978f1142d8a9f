// Stand-in for the maker's UI theme: asks a command binding whether its command can run.
namespace Eltador.AvaloniaTheme;

public class CanExecuteRoutedEventArgs(RoutedCommand command, object? parameter) : EventArgs
{
    public RoutedCommand Command { get; } = command;
    public object? Parameter { get; } = parameter;
    public bool CanExecute { get; set; }
}
