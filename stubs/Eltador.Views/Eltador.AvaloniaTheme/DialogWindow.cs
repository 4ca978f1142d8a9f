// Stand-in for the maker's UI theme: a modal message window (title, content, button footer).
using Avalonia.Controls;

namespace Eltador.AvaloniaTheme;

public class DialogWindow : EltadorWindow
{
    public DialogWindow()
    {
        SizeToContent = SizeToContent.WidthAndHeight;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }
}
