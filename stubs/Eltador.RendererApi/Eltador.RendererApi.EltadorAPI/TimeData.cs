// Stand-in for the renderer API: the renderer's full date, place and sun record.
namespace Eltador.RendererApi.EltadorAPI;

public struct TimeData
{
    public int Year { get; set; }

    public int Month { get; set; }

    public int Day { get; set; }

    public int Hour { get; set; }

    public int Minute { get; set; }

    public int Second { get; set; }

    /// <summary>
    /// Hours from UTC of the local time above.
    /// </summary>
    public double TimeZoneOffset { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double NorthAngle { get; set; }

    /// <summary>
    /// True when the sun stands where <see cref="SunAzimuth"/> and <see cref="SunAltitude"/> say
    /// (sun study mode) instead of where date, time and place put it.
    /// </summary>
    public bool IsExplicitSun { get; set; }

    /// <summary>
    /// Degrees clockwise from north.
    /// </summary>
    public double SunAzimuth { get; set; }

    /// <summary>
    /// Degrees above the horizon.
    /// </summary>
    public double SunAltitude { get; set; }
}
