// Stand-in for the notification-center client: the service opened or closed a toast.
namespace Chaos.NotificationManager;

public class ToastDisplayEventArgs(string notificationId) : EventArgs
{
    public string NotificationId { get; } = notificationId;
}
