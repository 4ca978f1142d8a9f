// Stand-in for the maker's view-model library: which exclusive capture holds the renderer. Alias
// names share one value.
namespace Eltador.ViewModels.Renderer;

public enum CaptureStates
{
    NotCapturing,
    Inactive = NotCapturing,
    CaptureVideo,
    PreviewVideo,
    CapturePanorama,
    CaptureScreenshot,
    BatchRendering,
    ExportStandalone,
    ExportVraySceneFile,
    VraySceneExport = ExportVraySceneFile,
    CapturingAnimation = CaptureVideo,
    CapturingScreenshot = CaptureScreenshot,
    RenderingFirstFrame,
    Running,
    Finalizing,
}
