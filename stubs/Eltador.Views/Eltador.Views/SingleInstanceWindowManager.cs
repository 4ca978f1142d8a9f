// Stand-in for the maker's UI library: keeps at most one window of a type open; showing it again
// brings the open one forward.
using Autofac;
using Avalonia.Controls;
using Eltador.AvaloniaTheme;

namespace Eltador.Views;

public class SingleInstanceWindowManager<T>(ILifetimeScope lifetimeScope) where T : EltadorWindow
{
    private T? _window;

    /// <summary>
    /// Shows the open window, or resolves a new one from <paramref name="componentContextOverride"/>
    /// (or the manager's scope); <paramref name="onActivated"/> runs each time, <paramref name="onClosed"/>
    /// when the window closes.
    /// </summary>
    public Task ShowAsync(IComponentContext? componentContextOverride = null, Action<T>? onActivated = null, Action<T>? onClosed = null)
    {
        if (_window is { } window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;

            window.Activate();
        }
        else
        {
            window = _window = (componentContextOverride ?? lifetimeScope).Resolve<T>();
            window.Closed += (_, _) =>
            {
                _window = null;
                onClosed?.Invoke(window);
            };
            window.Show();
        }

        onActivated?.Invoke(window);
        return Task.CompletedTask;
    }
}
