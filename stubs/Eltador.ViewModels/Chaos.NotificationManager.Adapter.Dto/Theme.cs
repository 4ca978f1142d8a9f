// Stand-in for the notification-center client: the theme the service's windows take.
namespace Chaos.NotificationManager.Adapter.Dto;

public enum Theme
{
    Light,
    Dark,
}
