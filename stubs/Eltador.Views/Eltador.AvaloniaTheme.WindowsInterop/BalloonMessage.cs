// Stand-in for the maker's Windows interop: what the user did with a tray balloon.
namespace Eltador.AvaloniaTheme.WindowsInterop;

public enum BalloonMessage
{
    Shown,
    Select,
    KeySelect,
    UserClicked,
    Timeout,
}
