// Stand-in for the renderer API: whether a ray-traced lighting feature can run.
namespace Eltador.RendererApi;

public enum RayTracedLightingStatusChange
{
    Available,
    Unavailable,
}
