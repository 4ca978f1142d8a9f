// Stand-in for the notification-center client: how the product is licensed.
namespace Chaos.NotificationManager.Adapter.Dto;

public enum LicensingMode
{
    Local,
    Cloud,
}
