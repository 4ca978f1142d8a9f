// Stand-in for the renderer API: how the renderer moves to a newly set camera.
namespace Eltador.RendererApi;

[Flags]
public enum CameraTransitionFlags
{
    None = 0,
    NoTransition = None,
    InterruptTransitions = 1 << 0,
    IgnoreWalkMode = 1 << 1,
    TransitionToNewLocation = 1 << 2,
    IncludeFriction = 1 << 3,
    ForceUpdate = 1 << 4,
    FixedCameraUp = 1 << 5,
}
