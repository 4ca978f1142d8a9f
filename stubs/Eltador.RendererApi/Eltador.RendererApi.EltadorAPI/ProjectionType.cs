// Stand-in for the renderer API: the camera's projection type.
namespace Eltador.RendererApi.EltadorAPI;

public enum ProjectionType
{
    Perspective = 0,
    Standard = Perspective,
    Orthographic = 1,
}
