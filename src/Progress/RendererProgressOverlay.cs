/*
 * Shows the progress of one long task at a time in a ProgressWindow floating over the renderer
 * window, and closes it when the task completes.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Eltador.Progress;

namespace Eltador.RendererHost.Progress;

public class RendererProgressOverlay : IRendererProgressOverlay
{
    private readonly Func<ProgressWindow> _progressWindowFactory;
    /// <summary>
    /// Created on the first ShowProgress and then reused, because completion only hides it.
    /// </summary>
    private ProgressWindow? _window;

    public RendererProgressOverlay(Func<ProgressWindow> progressWindowFactory)
    {
        _progressWindowFactory = progressWindowFactory;
    }

    public event EventHandler? Closed;

    /// <summary>
    /// False when Current is null or the task has completed.
    /// </summary>
    public bool IsVisible => Current is { IsCompleted: false };

    public IProgressInfo? Current { get; private set; }

    public void ShowProgress(IProgressInfo progressInfo)
    {
        // Throws when called off the UI thread, because creating and showing the window must
        // happen there.
        Dispatcher.UIThread.VerifyAccess();
        Current = progressInfo;
        progressInfo.Completed += OnCompleted;
        _window ??= _progressWindowFactory();
        _window.DataContext = progressInfo;
        var owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        // A second task that arrives while the window is open only replaces the DataContext; the
        // window is not shown again.
        if (!_window.IsVisible)
        {
            // The window is owned by the main window only while that window is visible; otherwise
            // it is shown without an owner.
            if (owner is { IsVisible: true })
            {
                _window.Show(owner);
            }
            else
            {
                _window.Show();
            }
        }
    }

    private void OnCompleted(object? sender, EventArgs e)
    {
        ((IProgressInfo)sender!).Completed -= OnCompleted;
        Dispatcher.UIThread.Post(() =>
        {
            // This check drops the completion of a task that a later ShowProgress replaced, so
            // that completion cannot hide the newer task's window.
            if (!ReferenceEquals(sender, Current))
            {
                return;
            }

            Current = null;
            _window?.Hide();
            Closed?.Invoke(this, EventArgs.Empty);
        });
    }
}
