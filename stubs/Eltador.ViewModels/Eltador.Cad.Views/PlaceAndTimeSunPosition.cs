// Stand-in for the CAD link library: a sun given by place and local time.
namespace Eltador.Cad.Views;

public class PlaceAndTimeSunPosition : SunPosition
{
    public DateTimeOffset LocalTime => DateTime.GetValueOrDefault();
}
