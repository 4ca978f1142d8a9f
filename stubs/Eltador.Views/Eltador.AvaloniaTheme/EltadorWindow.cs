// Stand-in for the maker's UI theme: the base of the program's windows.
using Avalonia;
using Avalonia.Controls;

namespace Eltador.AvaloniaTheme;

public class EltadorWindow : Window
{
    /// <summary>The EltadorWindow that holds the visual, or null when it is in none.</summary>
    public static EltadorWindow? GetWindow(Visual? visual) => visual switch
    {
        null => null,
        EltadorWindow window => window,
        _ => TopLevel.GetTopLevel(visual) as EltadorWindow,
    };

    public void HideAndDeactivate() => Hide();

    public void ShowAndActivate()
    {
        Show();
        Activate();
    }
}
