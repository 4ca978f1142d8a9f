// Stand-in for the CAD link library: one rendering session of the host.
using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync;

public interface ICadRenderingSession
{
    Task ExportViewAsync(ICadView view);
    Task SetReportedViewAsync(ICadView view);
}
