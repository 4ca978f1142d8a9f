// Stand-in for the maker's UI library: a borderless window floating over the renderer.
using Eltador.AvaloniaTheme;

namespace Eltador.Views;

public class FloatingOverlayWindow : EltadorWindow
{
    private bool _forceClose;

    public FloatingOverlayWindow()
    {
        SystemDecorations = Avalonia.Controls.SystemDecorations.None;
        ShowInTaskbar = false;
    }

    /// <summary>Closes the overlay even when it would hide itself instead.</summary>
    public void ForceClose()
    {
        _forceClose = true;
        Close();
    }

    protected override void OnClosing(Avalonia.Controls.WindowClosingEventArgs e)
    {
        if (!_forceClose && e.CloseReason == Avalonia.Controls.WindowCloseReason.WindowClosing)
        {
            e.Cancel = true;
            Hide();
        }

        base.OnClosing(e);
    }
}
