// Stand-in for the maker's localization: a hotkey with its title and help text, as the toolbar's
// overflow menu shows it.
namespace Eltador.Localization;

public class HotkeyProvider(string title, string hotkey, string toolTip)
{
    public string Title { get; } = title;
    public string Hotkey { get; } = hotkey;
    public string ToolTip { get; } = toolTip;
}
