// Stand-in for the notification-center client: the products that report to the service.
namespace Chaos.NotificationManager.Adapter.Dto;

public enum ProductName
{
    Eltador4,
}
