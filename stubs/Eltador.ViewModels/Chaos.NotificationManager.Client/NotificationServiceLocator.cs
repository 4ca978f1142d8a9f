// Stand-in for the notification-center client: finds the service. The service runs in-process
// and keeps its files in the Notifications folder of the services folder (Eltador.ServicesFolder).
using Eltador;

namespace Chaos.NotificationManager.Client;

public static class NotificationServiceLocator
{
    public const string NotificationsFileName = "notifications.json";
    public const string EventsFileName = "events.log";

    /// <summary>The file the client's events go to and the file its notifications come from.</summary>
    public static Task<(string OutputPipe, string InputPipe)> LocateAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var folder = ServicesFolder.GetFolder("Notifications");
        return Task.FromResult((Path.Combine(folder, EventsFileName), Path.Combine(folder, NotificationsFileName)));
    }
}
