// Stand-in for the maker's video library: a video capture; exporting while it runs.
using Eltador.ViewModels.Renderer;

namespace Eltador.VideoRecording;

public class VideoCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
    : BaseCaptureState(apiCaptureState, shutdownManager, CaptureStates.CaptureVideo)
{
    public bool IsExporting => IsRunning;
}
