// Stand-in for the notification-center client: the client's operating system.
namespace Chaos.NotificationManager.Adapter.Dto;

public enum OperatingSystem
{
    Windows,
    Mac,
    Linux,
}
