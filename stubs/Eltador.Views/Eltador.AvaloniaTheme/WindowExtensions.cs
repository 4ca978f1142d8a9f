// Stand-in for the maker's UI theme: the pointer's screen position and message boxes over a window.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Eltador.ViewModels;

namespace Eltador.AvaloniaTheme;

public static class WindowExtensions
{
    private static PixelPoint _lastPointerScreenPosition;

    static WindowExtensions()
    {
        InputElement.PointerMovedEvent.AddClassHandler<TopLevel>(
            (topLevel, e) => _lastPointerScreenPosition = topLevel.PointToScreen(e.GetPosition(topLevel)),
            RoutingStrategies.Tunnel, handledEventsToo: true);
    }

    /// <summary>The pointer's last screen position seen over any of the program's windows.</summary>
    public static PixelPoint GetMouseScreenPosition(this Window window) => _lastPointerScreenPosition;

    public static Task<DialogResult?> ShowMessageBoxAsync(this Window owner, string title, object? content,
        Action<MessageBoxFooterBuilder> footer, Control? icon = null, CancellationToken cancellationToken = default)
        => MessageBox.ShowAsync(owner, title, content, footer, icon, cancellationToken);
}
