// Stand-in for the maker's UI theme: records the user's clicks in the program's windows for click
// tracking, once started.
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Eltador.AvaloniaTheme;

public static class ClickTracking
{
    public static bool IsStarted { get; private set; }
    public static bool IsQaMode { get; private set; }

    /// <summary>Raised with the name of the clicked control and its window's type.</summary>
    public static event Action<string, string>? Clicked;

    public static void StartClickTracking(bool qaMode)
    {
        IsQaMode = qaMode;
        if (IsStarted)
        {
            return;
        }

        IsStarted = true;
        InputElement.PointerReleasedEvent.AddClassHandler<Window>((window, e) =>
        {
            if (e.Source is Control { Name: { Length: > 0 } name })
            {
                Clicked?.Invoke(name, window.GetType().Name);
            }
        }, RoutingStrategies.Tunnel);
    }
}
