// Stand-in for the maker's view-model library: a standalone export (web or program).
namespace Eltador.ViewModels.Renderer;

public class StandaloneExportState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
    : BaseCaptureState(apiCaptureState, shutdownManager, CaptureStates.ExportStandalone)
{
    public bool IsWebExport { get; set; }
}
