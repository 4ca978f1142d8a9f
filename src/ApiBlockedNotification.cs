/*
 * Shows a tray toast while the CAD host reports that its API is blocked, and hides it again once
 * the host reports access is available. The constructor builds the toast text from the host brand
 * name and subscribes to both environment events. Each handler goes through SetVisibility, which
 * queues the tray-icon change on the Avalonia UI thread and logs a failure instead of throwing it.
 */
using System;
using Avalonia.Threading;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.Cad;
using Eltador.Localization;

namespace Eltador.RendererHost;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class ApiBlockedNotification : ToastNotification
{
    private readonly ILogger _logger;
    private readonly string _brandName;

    public ApiBlockedNotification(ICadEnvironment environment, ILogger logger)
        : base(
            $"Eltador - {environment.HostBrandName}",
            Revit.Threading_ApiBlocked_Body.Replace("Revit", environment.HostBrandName),
            $"Eltador - {environment.HostBrandName}",
            true)
    {
        _logger = logger;
        _brandName = environment.HostBrandName;

        environment.BlockedApiAccessDetected += (_, _) =>
        {
            SetVisibility(true);
        };

        environment.ApiAccessAvailable += (_, _) =>
        {
            SetVisibility(false);
        };
    }

    private void SetVisibility(bool visible)
    {
        // Posting runs the change on the UI thread whichever thread raised the event, so the
        // handler returns without waiting for the toast to change.
        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                IsTrayIconVisible = visible;
            }
            catch (Exception exception)
            {
                // An exception here would surface on the dispatcher rather than reach the event
                // raiser, so it is only logged, with the action and brand name.
                _logger.LogException(exception, $"Failed to {(visible ? "show" : "hide")} {nameof(ApiBlockedNotification)} with brand name '{_brandName}'.");
            }
        });
    }
}
