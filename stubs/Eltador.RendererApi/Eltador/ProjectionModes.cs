// Stand-in for the renderer API: the projection modes the settings and the toolbar choose between.
namespace Eltador;

public enum ProjectionModes
{
    Perspective,
    TwoPoint,
    Orthographic,
    Panorama,
    TwoPointPerspective = TwoPoint,
}
