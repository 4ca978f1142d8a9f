// Stand-in for the notification-center service: one notification as its notifications file holds it.
using Chaos.NotificationManager.Adapter.Dto;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Chaos.NotificationManager.Shared;

public class Notification
{
    public string Id { get; set; } = "";
    public string? Title { get; set; }
    public string? Message { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public NotificationSeverity Severity { get; set; }

    public bool Read { get; set; }

    /// <summary>Whether the service still has to show it as a toast; cleared once shown.</summary>
    public bool Toast { get; set; }
}
