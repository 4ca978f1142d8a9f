// Stand-in for the maker's UI theme: routed commands shared by the program's windows.
namespace Eltador.AvaloniaTheme;

public static class ApplicationCommands
{
    public static RoutedCommand New { get; } = new("New");

    public static RoutedCommand ExitApplicationMode { get; } = new("ExitApplicationMode");
}
