// Stand-in for the renderer API: the world API of a running renderer.
namespace Eltador.RendererApi;

public interface IEltadorWorldApi
{
    /// <summary>
    /// Waits until <paramref name="numFrames"/> more frames are rendered.
    /// </summary>
    EltadorResult WaitForNumFramesRendered(int numFrames);
}
