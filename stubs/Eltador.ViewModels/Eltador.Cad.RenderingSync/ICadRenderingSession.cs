// Stand-in for the CAD link library: one rendering session of the host.
using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync;

public interface ICadRenderingSession
{
    Task ExportViewAsync(ICadView view);
    Task SetReportedViewAsync(ICadView view);
    /// <summary>Tells CAD whether the renderer may capture now and whether it is capturing.</summary>
    Task SetCaptureStateAsync(CaptureState captureState);
}
