// Stand-in for the renderer API: the program's handle on the renderer (API instance, running state, start/stop events, API scopes).
namespace Eltador.RendererApi;

public interface IEltadorInstance
{
    bool IsRunning { get; }

    event EventHandler? EltadorStarted;

    event EventHandler? EltadorStopped;

    /// <summary>
    /// Raised when the renderer is about to stop (closing, or the process shutting down).
    /// </summary>
    event EventHandler? EltadorStopRequested;

    event EventHandler<RayTracedLightingStatusChangeEventArgs>? OnRayTracedSunShadowsStatusChanged;

    event EventHandler<RayTracedLightingStatusChangeEventArgs>? OnRayTracedArtificialLightsStatusChanged;

    /// <summary>
    /// Calls <paramref name="handler"/> on each start for as long as <paramref name="owner"/> lives;
    /// the instance does not keep the owner alive.
    /// </summary>
    void AddStartedWeakEventHandler(EventHandler handler, object owner);

    /// <summary>
    /// As <see cref="AddStartedWeakEventHandler"/>, for each stop.
    /// </summary>
    void AddStoppedWeakEventHandler(EventHandler handler, object owner);

    IEltadorApiScope BeginApiScope();

    string GetVersion();
}
