// Stand-in for the maker's view-model library: camera changes reported by the renderer.
namespace Eltador.ViewModels.Renderer;

public interface IRendererCameraObserver
{
    event EventHandler<CameraParamsChangedEventArgs>? CameraParamsChanged;
}
