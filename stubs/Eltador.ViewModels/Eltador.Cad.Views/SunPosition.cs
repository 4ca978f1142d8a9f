// Stand-in for the CAD link library: the host's sun: a place and a local date and time, or an
// explicit direction.
namespace Eltador.Cad.Views;

public class SunPosition
{
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public DateTime? DateTime { get; init; }

    /// <summary>Degrees from north, clockwise; set with Altitude for a sun study.</summary>
    public double? Azimuth { get; init; }
    public double? Altitude { get; init; }
}
