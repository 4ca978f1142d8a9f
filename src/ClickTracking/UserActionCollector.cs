using System;
using Eltador.ClickTracking.Client;
using Eltador.ViewModels.ClickTracking;

namespace Eltador.RendererHost.ClickTracking;

/// <summary>
/// Once started, hands the window actions and the finished exports to the click-tracking client.
/// Until then it hands on nothing; starting again changes nothing.
/// </summary>
public class UserActionCollector
{
    private readonly WindowActionReporter _windowActionReporter;
    private readonly IClickTrackingClient _clickTrackingClient;
    private readonly ILogger _logger;
    private bool _isStarted;

    public UserActionCollector(WindowActionReporter windowActionReporter, IClickTrackingClient clickTrackingClient, ILogger logger)
    {
        _windowActionReporter = windowActionReporter;
        _clickTrackingClient = clickTrackingClient;
        _logger = logger;
    }

    public void Start()
    {
        if (_isStarted)
        {
            return;
        }

        _isStarted = true;
        _windowActionReporter.WindowActionGenerated += (_, action) => Collect(action);
        ExportObserver.ExportCompleted += (_, action) => Collect(action);
        _logger.LogInformation("User action collection started.");
    }

    /// <summary>
    /// A failing client is logged, so that tracking never breaks the action it reports.
    /// </summary>
    private void Collect(IUserAction action)
    {
        try
        {
            _clickTrackingClient.Track(action);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Failed to track a user action.");
        }
    }
}
