// Stand-in for the CAD link library: whether the renderer may capture now and whether it is capturing.
namespace Eltador.Cad.RenderingSync;

public class CaptureState
{
    public bool CapturingAllowed { get; init; }
    public bool IsCapturing { get; init; }
}
