// Stand-in for the renderer API: thrown when a job needs the renderer while it is not running.
using Eltador.RendererApi;

namespace Eltador.Renderer;

public class EltadorNotStartedException : EltadorRendererException
{
    public EltadorNotStartedException()
        : base(EltadorResult.NotRunning, "The renderer is not running.")
    {
    }
}
