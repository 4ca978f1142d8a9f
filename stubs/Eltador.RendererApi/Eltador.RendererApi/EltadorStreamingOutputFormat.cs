// Stand-in for the renderer API: the pixel format of streamed frames.
namespace Eltador.RendererApi;

public enum EltadorStreamingOutputFormat
{
    /// <summary>
    /// 8-bit red, green, blue, alpha; rows bottom-up.
    /// </summary>
    Rgba,
}
