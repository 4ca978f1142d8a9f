// Stand-in for the notification-center client: the unread notifications changed.
using Chaos.NotificationManager.Adapter.Dto;

namespace Chaos.NotificationManager;

public class NotificationsChangedEventArgs(int unreadCount, NotificationSeverity? maxSeverity) : EventArgs
{
    public int UnreadCount { get; } = unreadCount;
    public NotificationSeverity? MaxSeverity { get; } = maxSeverity;
}
