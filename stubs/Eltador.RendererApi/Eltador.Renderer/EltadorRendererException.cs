// Stand-in for the renderer API: the exception that carries a failed renderer result code.
using Eltador.RendererApi;

namespace Eltador.Renderer;

public class EltadorRendererException : Exception
{
    public EltadorRendererException(EltadorResult result, string message, Exception? inner = null)
        : base(message, inner)
    {
        ErrorCode = result;
    }

    /// <summary>
    /// The renderer result that made the call fail.
    /// </summary>
    public EltadorResult ErrorCode { get; }
}
