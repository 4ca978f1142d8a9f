// Stand-in for the notification-center client: the corner of the target window a toast sits in.
namespace Chaos.NotificationManager.Adapter.Dto;

public enum AnchorPoint
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}
