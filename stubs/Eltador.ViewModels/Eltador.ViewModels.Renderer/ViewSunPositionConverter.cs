// Stand-in for the maker's view-model library: a view's stored sun to a renderer time record.
using Eltador.EltadorSettings;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public static class ViewSunPositionConverter
{
    public static TimeData ToTimeData(ViewSunPosition sunPosition) => new()
    {
        Year = sunPosition.LocalDateTime.Year,
        Month = sunPosition.LocalDateTime.Month,
        Day = sunPosition.LocalDateTime.Day,
        Hour = sunPosition.LocalDateTime.Hour,
        Minute = sunPosition.LocalDateTime.Minute,
        Second = sunPosition.LocalDateTime.Second,
        Latitude = sunPosition.Latitude,
        Longitude = sunPosition.Longitude,
    };
}
