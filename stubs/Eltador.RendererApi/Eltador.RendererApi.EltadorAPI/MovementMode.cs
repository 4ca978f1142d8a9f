// Stand-in for the renderer API: the renderer's navigation (movement) mode.
namespace Eltador.RendererApi.EltadorAPI;

public enum MovementMode
{
    None,
    Orbit,
    Fly,
    Walk,
    Card,
}
