// Stand-in for the notification-center client: how serious a notification is, least first.
namespace Chaos.NotificationManager.Adapter.Dto;

public enum NotificationSeverity
{
    info,
    warning,
    error,
}
