// Stand-in for the renderer API: how streamed frames reach the caller.
namespace Eltador.RendererApi;

public enum EltadorStreamingTransport
{
    /// <summary>
    /// Through the frame callback, with the pixels in unmanaged memory.
    /// </summary>
    CInterop,
}
