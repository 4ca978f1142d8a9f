// Stand-in for the renderer API: the scene bounding-box warning API of a running renderer.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public interface IEltadorBoundingBoxApi
{
    /// <summary>
    /// Keeps <paramref name="callback"/> for the events in <paramref name="flags"/>; null removes it.
    /// </summary>
    EltadorResult RegisterBoundingBoxCallback(BoundingBoxFlags flags, BoundingBoxCallbackProc? callback, nint userData);
}
