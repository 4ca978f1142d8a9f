// Stand-in for the maker's UI theme: the look of one message box button, as a style class.
namespace Eltador.AvaloniaTheme;

public class MessageBoxButtonBuilder
{
    public string? StyleClass { get; private set; }

    public MessageBoxButtonBuilder Primary()
    {
        StyleClass = "primary";
        return this;
    }

    public MessageBoxButtonBuilder Subtle()
    {
        StyleClass = "subtle";
        return this;
    }
}
