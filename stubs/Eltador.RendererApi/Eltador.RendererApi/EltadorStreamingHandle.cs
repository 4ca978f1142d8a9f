// Stand-in for the renderer API: the handle of one running frame stream.
namespace Eltador.RendererApi;

public readonly record struct EltadorStreamingHandle(nint Value);
