/*
 * Binds the shared capture-state base to the BatchRendering state, passing the API state and
 * shutdown manager on unchanged.
 */
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public class BatchRenderingCaptureState: BaseCaptureState
{
    public BatchRenderingCaptureState(
        IApiCaptureState apiCaptureState,
        IShutdownManager shutdownManager) : 
        base(apiCaptureState, shutdownManager, CaptureStates.BatchRendering) 
    { }
}
