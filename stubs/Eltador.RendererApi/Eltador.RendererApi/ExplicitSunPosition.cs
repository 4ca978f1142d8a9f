// Stand-in for the renderer API: a sun placed by angles rather than by date, time and place (sun study mode).
namespace Eltador.RendererApi;

public class ExplicitSunPosition
{
    /// <summary>
    /// Degrees clockwise from north.
    /// </summary>
    public double Azimuth { get; set; }

    /// <summary>
    /// Degrees above the horizon.
    /// </summary>
    public double Altitude { get; set; }
}
