// Stand-in for the renderer API: the scene bounding-box events a callback can register for.
namespace Eltador.RendererApi.EltadorAPI;

[Flags]
public enum BoundingBoxFlags
{
    None = 0,
    BB_FLAG_ON_MAX_NUM_POVS_REACHED = 1,
    BB_FLAG_ON_TOO_BIG = 2,
    All = BB_FLAG_ON_MAX_NUM_POVS_REACHED | BB_FLAG_ON_TOO_BIG,
}
