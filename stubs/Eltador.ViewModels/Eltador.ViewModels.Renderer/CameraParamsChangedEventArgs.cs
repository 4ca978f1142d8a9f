// Stand-in for the maker's view-model library: the camera fields the renderer changed.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.ViewModels.Renderer;

public class CameraParamsChangedEventArgs(CameraParams cameraParams) : EventArgs
{
    public CameraParams CameraParams { get; } = cameraParams;
}
