// Stand-in for the renderer API: receives a streamed frame; the memory is freed when it returns.
namespace Eltador.RendererApi;

public delegate void EltadorStreamingFrameCallback(
    EltadorStreamingHandle handle,
    in EltadorStreamingFrameMetadata metadata,
    in EltadorStreamingFrame frame,
    nint userData);
