// Stand-in for the renderer API: thrown when the embedded renderer reports a failed initialization.
using Eltador.Renderer;

namespace Eltador.RendererApi;

public class EltadorInitializationException : EltadorRendererException
{
    public EltadorInitializationException(EltadorResult result, string message, Exception? inner = null)
        : base(result, message, inner)
    {
    }
}
