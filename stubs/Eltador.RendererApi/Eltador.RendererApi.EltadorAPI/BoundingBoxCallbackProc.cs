// Stand-in for the renderer API: the callback for a scene bounding-box event (flag, centre, size, user data).
namespace Eltador.RendererApi.EltadorAPI;

public delegate void BoundingBoxCallbackProc(
    BoundingBoxFlags eventFlags,
    float centerX,
    float centerY,
    float centerZ,
    float sizeX,
    float sizeY,
    float sizeZ,
    nint userData);
