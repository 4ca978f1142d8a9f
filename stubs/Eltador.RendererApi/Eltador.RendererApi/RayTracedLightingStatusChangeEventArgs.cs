// Stand-in for the renderer API: the event data of a ray-traced lighting status change.
namespace Eltador.RendererApi;

public class RayTracedLightingStatusChangeEventArgs : EventArgs
{
    public RayTracedLightingStatusChangeEventArgs(RayTracedLightingStatusChange statusChange)
    {
        StatusChange = statusChange;
    }

    public RayTracedLightingStatusChange StatusChange { get; }
}
