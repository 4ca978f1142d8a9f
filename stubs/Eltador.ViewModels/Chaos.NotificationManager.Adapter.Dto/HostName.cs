// Stand-in for the notification-center client: the host programs the service knows.
namespace Chaos.NotificationManager.Adapter.Dto;

public enum HostName
{
    Rhino,
    Revit,
    SketchUp,
    Archicad,
    Standalone,
}
