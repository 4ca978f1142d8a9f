// Stand-in for the maker's UI library: keeps at most one window of a kind open; showing it again
// activates the open one. The task of a show ends when that window closes.
using Autofac;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;

namespace Eltador.Views;

public class SingleInstanceWindowManager<T>(ILifetimeScope lifetimeScope) : IWindowManager<T> where T : EltadorWindow
{
    private T? _window;
    private TaskCompletionSource? _closed;

    public bool IsOpen => _window is not null;

    public T? Window => _window;

    /// <param name="componentContext">Where the window is resolved; the manager's own scope when null.</param>
    public Task ShowAsync(IComponentContext? componentContext = null, Action<T>? onActivated = null, Action<T>? onClosed = null)
    {
        Dispatcher.UIThread.VerifyAccess();
        if (_window is { } open)
        {
            onActivated?.Invoke(open);
            open.ShowAndActivate();
            return _closed!.Task;
        }

        var window = (componentContext ?? lifetimeScope).Resolve<T>();
        var closed = new TaskCompletionSource();
        (_window, _closed) = (window, closed);
        window.Closed += (_, _) =>
        {
            (_window, _closed) = (null, null);
            try
            {
                onClosed?.Invoke(window);
                closed.TrySetResult();
            }
            catch (Exception exception)
            {
                closed.TrySetException(exception);
            }
        };
        onActivated?.Invoke(window);
        window.Show();
        return closed.Task;
    }
}
