// Stand-in for the CAD link library: what CAD exports its scene for.
namespace Eltador.Cad.RenderingSync;

public enum ExportTarget
{
    Renderer,
    Standalone,
    Web,
}
