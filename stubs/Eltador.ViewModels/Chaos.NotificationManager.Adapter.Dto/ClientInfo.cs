// Stand-in for the notification-center client: what the product reports about itself at start.
namespace Chaos.NotificationManager.Adapter.Dto;

public record ClientInfo
{
    public OperatingSystem OperatingSystem { get; init; }
    public string? OperatingSystemVersion { get; init; }
    public ProductName ProductName { get; init; }
    public string? ProductVersion { get; init; }
    public HostName HostName { get; init; }
    public string? HostVersion { get; init; }
    public string? ProductLanguage { get; init; }
    public LicensingMode LicensingMode { get; init; }
    public string? DeviceId { get; init; }
    public string? Hardware { get; init; }
}
