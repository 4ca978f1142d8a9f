// Stand-in for the maker's UI theme: the look of one message box button, as a style class.
namespace Eltador.AvaloniaTheme;

public class MessageBoxButtonBuilder
{
    public string? StyleClass { get; private set; }

    /// <summary>False when the button is left out.</summary>
    public bool IsShown { get; private set; } = true;

    /// <summary>Shows the button only when <paramref name="condition"/> holds.</summary>
    public MessageBoxButtonBuilder OnCondition(bool condition)
    {
        IsShown = condition;
        return this;
    }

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
