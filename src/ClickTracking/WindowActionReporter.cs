/*
 * Turns window lifecycle events into WindowUserAction records raised through
 * WindowActionGenerated, with durations measured in seconds. OnWindowOpened must be called once
 * per window. It records the open, records activation if the window is already active, and hooks
 * Activated, Deactivated and Closed, unhooking them on close. Start times live in two per-window
 * dictionaries, and Close and Deactivate consume them to compute durations. Failures are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace Eltador.RendererHost.ClickTracking;

public class WindowActionReporter
{
    private readonly ILogger _logger;

    public event EventHandler<WindowUserAction> WindowActionGenerated;

    /// <summary>
    /// A window with an entry counts as active; the entry is removed on deactivate or close.
    /// </summary>
    private readonly Dictionary<Window, DateTime> _windowActivatedLookup = [];
    private readonly Dictionary<Window, DateTime> _windowOpenLookup = [];

    public WindowActionReporter(ILogger logger)
    {
        _logger = logger;
    }

    public void OnWindowOpened(Window window)
    {
        // These local functions capture the window so that OnClosed can detach the same delegates.
        void OnActivated(object sender, EventArgs e) => OnWindowEvent(window, WindowAction.Activate);
        void OnDeactivated(object sender, EventArgs e) => OnWindowEvent(window, WindowAction.Deactivate);
        void OnClosed(object sender, EventArgs e)
        {
            window.Activated -= OnActivated;
            window.Deactivated -= OnDeactivated;
            window.Closed -= OnClosed;

            OnWindowEvent(window, WindowAction.Close);
        }

        OnWindowEvent(window, WindowAction.Open);
        // Activated may already have fired before the handlers are attached, so current activation
        // is recorded directly.
        if (window.IsActive)
        {
            OnWindowEvent(window, WindowAction.Activate);
        }

        window.Activated += OnActivated;
        window.Deactivated += OnDeactivated;
        window.Closed += OnClosed;
    }

    private void OnWindowEvent(Window window, WindowAction action)
    {
        // Elapsed seconds since the stored time. For example, a window opened at 10:00:00 and
        // closed at 10:00:05.5 gives 5.5. The entry is removed afterwards.
        double? TakeDuration(IDictionary<Window, DateTime> dictionary)
        {
            var duration = (DateTime.Now - dictionary[window]).TotalSeconds;
            dictionary.Remove(window);

            return duration;
        }

        try
        {
            double? duration = null;

            switch (action)
            {
                case WindowAction.Open:
                    // Opening again overwrites the start time.
                    _windowOpenLookup[window] = DateTime.Now;
                    break;
                case WindowAction.Close:
                    // A close with no recorded open produces no event.
                    if (!_windowOpenLookup.ContainsKey(window))
                    {
                        return;
                    }

                    duration = TakeDuration(_windowOpenLookup);
                    // Drops any activation entry, so closing while active emits no Deactivate
                    // duration for that span.
                    _windowActivatedLookup.Remove(window);
                    break;
                case WindowAction.Activate:
                    // A repeated Activate is ignored, keeping the first start time.
                    if (_windowActivatedLookup.ContainsKey(window))
                    {
                        return;
                    }

                    _windowActivatedLookup[window] = DateTime.Now;
                    break;
                case WindowAction.Deactivate:
                    if (!_windowActivatedLookup.ContainsKey(window))
                    {
                        return;
                    }

                    duration = TakeDuration(_windowActivatedLookup);

                    break;
                default:
                    throw new NotImplementedException();
            }

            // Raised with a null sender.
            WindowActionGenerated?.Invoke(null, new WindowUserAction(GenerateWindowPath(window), action, duration));
        }
        catch (KeyNotFoundException)
        {
            // Reached only if a dictionary lookup misses despite the checks above.
            _logger.LogError($"No {Enum.GetName(typeof(WindowAction), action)} entry for {window.GetType().Name}");
        }
        catch (Exception ex)
        {
            _logger.LogException(ex);
        }
    }

    [SuppressMessage("SonarLint", "S5034: Collection-specific Enumerable methods should be used")]
    private static string GenerateWindowPath(WindowBase window)
    {
        var hierarchy = new Stack<string>();
        while (window is not null)
        {
            hierarchy.Push(window.GetType().Name);
            window = window.Owner;
        }

        return string.Join('.', hierarchy);
    }
}
