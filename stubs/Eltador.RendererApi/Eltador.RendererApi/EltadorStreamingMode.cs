// Stand-in for the renderer API: how frames are produced for a stream.
namespace Eltador.RendererApi;

public enum EltadorStreamingMode
{
    /// <summary>
    /// Frames as the renderer draws them for the viewport.
    /// </summary>
    Realtime,
}
