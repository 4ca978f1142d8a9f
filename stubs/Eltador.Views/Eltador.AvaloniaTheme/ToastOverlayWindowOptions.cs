// Stand-in for the maker's UI theme: where a toast sits in its overlay window.
using Avalonia;
using Avalonia.Layout;

namespace Eltador.AvaloniaTheme;

public class ToastOverlayWindowOptions
{
    public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Right;
    public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Bottom;
    public Thickness Margin { get; set; }
}
