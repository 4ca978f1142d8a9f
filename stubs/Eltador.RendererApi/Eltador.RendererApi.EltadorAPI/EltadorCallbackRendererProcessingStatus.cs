// Stand-in for the renderer API: called when the renderer's processing state changes.
namespace Eltador.RendererApi.EltadorAPI;

public delegate void EltadorCallbackRendererProcessingStatus(
    RendererProcessingStateFlags current,
    RendererProcessingStateFlags previous,
    nint userData);
