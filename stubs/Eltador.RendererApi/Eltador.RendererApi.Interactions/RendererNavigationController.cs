// Stand-in for the renderer API: switches the renderer's navigation methods on and off through an API scope.
namespace Eltador.RendererApi.Interactions;

public static class RendererNavigationController
{
    /// <summary>
    /// NotRunning when the scope has no interaction API (the renderer is not running).
    /// </summary>
    public static EltadorResult SetNavigationMethodAvailability(IEltadorApiScope scope, RendererNavigationMethod method, bool isAvailable) =>
        scope.TryGetInteractionApi(out IEltadorInteractionApi? interactionApi)
            ? interactionApi.SetNavigationMethodAvailability(method, isAvailable)
            : EltadorResult.NotRunning;
}
