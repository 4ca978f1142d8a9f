// Stand-in for the native renderer: the image layers a capture can write.
namespace Eltador.RendererApi;

internal enum SceneLayer
{
    Color,
    AlphaMask,
    Depth,
    ObjectId,
    MaterialId,
    ScreenOverlay,
    EdgeDetection,
}
