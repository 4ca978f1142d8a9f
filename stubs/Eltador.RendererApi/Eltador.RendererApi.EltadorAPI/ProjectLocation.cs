// Stand-in for the renderer API: the project's place on earth, which the sun position follows.
namespace Eltador.RendererApi.EltadorAPI;

public class ProjectLocation
{
    /// <summary>
    /// Degrees north, -90 to 90.
    /// </summary>
    public double Latitude { get; set; }

    /// <summary>
    /// Degrees east, -180 to 180.
    /// </summary>
    public double Longitude { get; set; }

    /// <summary>
    /// Hours from UTC of the project's local time.
    /// </summary>
    public double TimeZoneOffset { get; set; }

    /// <summary>
    /// Degrees between the model's north and true north.
    /// </summary>
    public double NorthAngle { get; set; }
}
