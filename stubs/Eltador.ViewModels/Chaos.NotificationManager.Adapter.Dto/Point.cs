// Stand-in for the notification-center client: a toast's offset from its anchor, in pixels.
namespace Chaos.NotificationManager.Adapter.Dto;

public record struct Point
{
    public int X { get; init; }
    public int Y { get; init; }
}
