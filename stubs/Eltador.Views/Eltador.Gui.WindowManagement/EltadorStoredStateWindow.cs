// Stand-in for the maker's window management: a window that reopens where it was last closed and
// whose content shows only while it is licensed.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Eltador.AvaloniaTheme;

namespace Eltador.Gui.WindowManagement;

public class EltadorStoredStateWindow : EltadorWindow
{
    public static readonly StyledProperty<bool> IsWindowContentLicensedProperty =
        AvaloniaProperty.Register<EltadorStoredStateWindow, bool>(nameof(IsWindowContentLicensed), true);

    private readonly WindowStateStore _windowStateStore;

    public EltadorStoredStateWindow(WindowStateStore windowStateStore)
    {
        _windowStateStore = windowStateStore;
        if (_windowStateStore.TryGet(GetType().FullName!, out var position, out var size))
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Position = position;
            Width = size.Width;
            Height = size.Height;
        }
    }

    /// <summary>Whether Escape closes the window.</summary>
    public bool CloseOnEscape { get; set; } = true;

    public bool IsWindowContentLicensed
    {
        get => GetValue(IsWindowContentLicensedProperty);
        set => SetValue(IsWindowContentLicensedProperty, value);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (CloseOnEscape && e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
            return;
        }

        base.OnKeyDown(e);
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        if (!e.Cancel)
        {
            _windowStateStore.Store(GetType().FullName!, Position, ClientSize);
        }
    }
}
