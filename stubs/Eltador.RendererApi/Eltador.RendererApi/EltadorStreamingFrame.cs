// Stand-in for the renderer API: a delivered frame's pixels (RGBA, Width x Height, rows bottom-up) in unmanaged memory.
namespace Eltador.RendererApi;

public struct EltadorStreamingFrame
{
    public nint FrameData { get; set; }
}
