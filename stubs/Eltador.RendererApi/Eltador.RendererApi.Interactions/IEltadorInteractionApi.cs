// Stand-in for the renderer API: the scene interaction API of a running renderer (asset placing and editing).
namespace Eltador.RendererApi.Interactions;

public interface IEltadorInteractionApi
{
    /// <summary>
    /// Lets clicks in the viewport act on scene items instead of only selecting them.
    /// </summary>
    EltadorResult EnterSceneInteractionMode();

    EltadorResult LeaveSceneInteractionMode();

    /// <summary>
    /// Allows or blocks one way of navigating the camera.
    /// </summary>
    EltadorResult SetNavigationMethodAvailability(RendererNavigationMethod method, bool isAvailable);
}
