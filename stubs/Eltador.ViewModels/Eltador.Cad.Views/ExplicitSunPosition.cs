// Stand-in for the CAD link library: a sun given by its direction.
namespace Eltador.Cad.Views;

public class ExplicitSunPosition : SunPosition
{
    public new double Altitude { get => base.Altitude.GetValueOrDefault(); init => base.Altitude = value; }
    public new double Azimuth { get => base.Azimuth.GetValueOrDefault(); init => base.Azimuth = value; }
}
