// Stand-in for the renderer API: the size of a delivered frame.
namespace Eltador.RendererApi;

public struct EltadorStreamingFrameMetadata
{
    public uint Width { get; set; }

    public uint Height { get; set; }
}
