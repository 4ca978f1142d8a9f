// Stand-in for the maker's UI theme: a borderless window over a target window that shows one toast.
using Avalonia.Controls;

namespace Eltador.AvaloniaTheme;

public class ToastOverlayWindow : Window
{
    private readonly EltadorWindow _targetWindow;

    public ToastOverlayWindow(EltadorWindow targetWindow)
    {
        _targetWindow = targetWindow;
        SystemDecorations = SystemDecorations.None;
        SizeToContent = SizeToContent.WidthAndHeight;
        ShowInTaskbar = false;
        ShowActivated = false;
    }

    public Control? Toast => Content as Control;

    /// <summary>Shows the toast over the target window.</summary>
    public void SetToast(Control toast)
    {
        Content = toast;
        Position = _targetWindow.Position;
        Show(_targetWindow);
    }
}
