// Stand-in for the renderer API: what the renderer is busy with; Idle when nothing.
namespace Eltador.RendererApi;

[Flags]
public enum RendererProcessingStateFlags
{
    Idle = 0,
    Loading = 1 << 0,
    Capturing = 1 << 1,
}
