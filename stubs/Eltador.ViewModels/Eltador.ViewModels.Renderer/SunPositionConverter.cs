// Stand-in for the maker's view-model library: host sun positions to renderer sun settings and back.
using Eltador.Cad.Views;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public static class SunPositionConverter
{
    /// <summary>Only the parts the host set are carried over.</summary>
    public static SunAndLocationSettings ToSunAndLocationSettings(SunPosition? sunPosition) => new()
    {
        Location = sunPosition is { Latitude: { } latitude, Longitude: { } longitude }
            ? new ProjectLocation { Latitude = latitude, Longitude = longitude }
            : null,
        ExplicitSun = sunPosition is { Azimuth: { } azimuth, Altitude: { } altitude }
            ? new RendererApi.ExplicitSunPosition { Azimuth = azimuth, Altitude = altitude }
            : null,
        DateTime = sunPosition?.DateTime,
    };

    public static SunPosition FromTimeData(TimeData timeData) => timeData.IsExplicitSun
        ? new Cad.Views.ExplicitSunPosition
        {
            Latitude = timeData.Latitude,
            Longitude = timeData.Longitude,
            Azimuth = timeData.SunAzimuth,
            Altitude = timeData.SunAltitude,
        }
        : new PlaceAndTimeSunPosition
        {
            Latitude = timeData.Latitude,
            Longitude = timeData.Longitude,
            DateTime = new DateTime(timeData.Year, timeData.Month, timeData.Day, timeData.Hour, timeData.Minute, timeData.Second),
        };
}
