// Stand-in for the notification-center client: a notification the service would show as a toast
// once the product asks it to.
using Chaos.NotificationManager.Adapter.Dto;

namespace Chaos.NotificationManager;

public class ToastReceivedEventArgs(NotificationManager manager, string notificationId, string? title) : EventArgs
{
    public string NotificationId { get; } = notificationId;
    public string? Title { get; } = title;

    /// <summary>Asks the service to show the toast over the window; false when it no longer can.</summary>
    public Task<bool> RequestToastDisplay(IntPtr targetWindow, AnchorPoint anchorPoint, Point offset, Theme theme,
        CancellationToken cancellationToken) =>
        manager.DisplayToastAsync(NotificationId, $"{anchorPoint} {offset} {theme}", cancellationToken);
}
