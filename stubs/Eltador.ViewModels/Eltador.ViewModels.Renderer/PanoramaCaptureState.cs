// Stand-in for the maker's view-model library: a panorama capture.
namespace Eltador.ViewModels.Renderer;

public class PanoramaCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
    : BaseCaptureState(apiCaptureState, shutdownManager, CaptureStates.CapturePanorama)
{
    public bool IsStereo { get; set; }
}
