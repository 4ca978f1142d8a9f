// Stand-in for the maker's view-model library: the sun parts a host sun position sets.
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public class SunAndLocationSettings
{
    public TimeData? FullTimeData { get; set; }
    public ProjectLocation? Location { get; init; }
    public ExplicitSunPosition? ExplicitSun { get; set; }
    public DateTime? DateTime { get; set; }
}
