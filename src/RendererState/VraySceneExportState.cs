/*
 * Capture state that only passes the VraySceneExport capture kind to the shared base behavior.
 */
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public class VraySceneExportState : BaseCaptureState
{
	public VraySceneExportState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
		: base(apiCaptureState, shutdownManager, CaptureStates.VraySceneExport)
	{
	}
}
