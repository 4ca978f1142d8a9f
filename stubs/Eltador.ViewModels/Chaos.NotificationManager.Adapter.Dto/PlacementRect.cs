// Stand-in for the notification-center client: the screen rectangle the main window is placed by.
namespace Chaos.NotificationManager.Adapter.Dto;

public record struct PlacementRect
{
    public int Left { get; init; }
    public int Top { get; init; }
    public int Right { get; init; }
    public int Bottom { get; init; }
}
