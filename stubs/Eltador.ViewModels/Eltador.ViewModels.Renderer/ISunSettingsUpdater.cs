// Stand-in for the maker's view-model library: sends sun, location and time to the renderer.
using Eltador.Cad.Views;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public interface ISunSettingsUpdater
{
    void SendCadSunPosition(SunPosition sunPosition, bool ignoreLiveUpdateState = false);
    SunPosition GetSentCadSunPosition();
    void SendSunAndLocation(SunAndLocationSettings sunPosition, bool ignoreLiveUpdateState = false);
    void SendTimeData(TimeData timeData, bool ignoreLiveUpdateState = false);
}
