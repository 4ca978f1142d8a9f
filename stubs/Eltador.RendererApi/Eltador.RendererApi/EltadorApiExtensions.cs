// Stand-in for the renderer API: out-parameter forms of the API's ref getters.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public static class EltadorApiExtensions
{
    public static EltadorResult GetCamera(this IEltadorCameraApi cameraApi, out CameraParams cameraParams)
    {
        cameraParams = default;
        return cameraApi.GetCamera(ref cameraParams);
    }

    public static EltadorResult GetDate(this IEltadorSunAndLocationApi sunAndLocationApi, out TimeData timeData)
    {
        timeData = default;
        return sunAndLocationApi.GetDate(ref timeData);
    }
}
