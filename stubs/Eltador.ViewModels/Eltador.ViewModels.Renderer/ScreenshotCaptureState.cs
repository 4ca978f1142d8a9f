// Stand-in for the maker's view-model library: a screenshot capture.
namespace Eltador.ViewModels.Renderer;

public class ScreenshotCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
    : BaseCaptureState(apiCaptureState, shutdownManager, CaptureStates.CaptureScreenshot);
