// Stand-in for the maker's view-model library: why live updates are off.
namespace Eltador.ViewModels.WorldTransfer;

public enum LiveUpdateBlockingReason
{
    Export,
    Capture,
    CadBusy,
    ModeActive,
    PanoramaCapture,
    BimMode,
}
