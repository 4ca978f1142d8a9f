// Stand-in for the renderer API: the unit in which the host gave the camera's field of view.
namespace Eltador.RendererApi.EltadorAPI;

public enum FovType
{
    Radians,
    Degrees,
}
