// Stand-in for the notification-center client: the service's answer to a main-window request.
namespace Chaos.NotificationManager.Adapter.Dto;

public record MainWindowResponse(bool WindowOpened);
