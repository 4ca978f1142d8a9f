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

    /// <summary>Whether the window stays visible and on top while other applications are in front.</summary>
    public virtual bool KeepTopmost { get; set; }

    /// <summary>Whether the window is kept from taking focus when shown.</summary>
    public bool PreventActivation { get; set; }

    /// <summary>The owner the window belongs to while it is shown without one.</summary>
    public Window? OriginalOwner { get; set; }

    /// <summary>Whether the window belongs to another window.</summary>
    public bool IsChildWindow => Owner is not null || OriginalOwner is not null;

    public void HideAndDeactivate() => Hide();

    public void ShowAndActivate()
    {
        Show();
        Activate();
    }

    /// <summary>Raised when the user closed the window and nothing cancelled the close.</summary>
    public event EventHandler? UserCloseConfirmed;

    public bool IsClosed { get; private set; }

    /// <summary>Shows the window again from minimized and brings it to the front.</summary>
    public void ActivateAndRestore()
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        ShowAndActivate();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        if (!e.Cancel && !e.IsProgrammatic)
        {
            UserCloseConfirmed?.Invoke(this, EventArgs.Empty);
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        IsClosed = true;
        base.OnClosed(e);
    }
}
