// Stand-in for the maker's view-model library: the current document, camera and sun.
namespace Eltador.ViewModels.Renderer;

public interface IViewportSnapshotProvider
{
    ViewportSnapshot CaptureCurrentViewport();
}
