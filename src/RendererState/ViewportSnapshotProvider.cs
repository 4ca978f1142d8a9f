/*
 * Takes a snapshot of what the viewport currently shows by pairing the viewport context's document
 * with the camera and sun position read live from the renderer. CaptureCurrentViewport gets the
 * document first, then calls GetCamera and then GetSunPosition. Each of these converts the
 * renderer's raw parameters into CAD view types. Any missing API or non-success result ends the
 * capture with an EltadorRendererException.
 */
using System;
using Eltador.Cad.RenderingSync;
using Eltador.Integration;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;

namespace Eltador.RendererHost.RendererState;

public class ViewportSnapshotProvider(
	IEltadorInstance eltador,
	IViewportContextProvider viewportContextProvider)
	: IViewportSnapshotProvider
{

	public ViewportSnapshot CaptureCurrentViewport()
	{
		// A missing context throws before the renderer is queried at all.
		var viewportContext = viewportContextProvider.Context ?? throw new InvalidOperationException("No viewport context");
		return new ViewportSnapshot
		{
			Document = viewportContext.Document,
			Camera = GetCamera(),
			SunPosition = GetSunPosition()
		};
	}

	private Cad.Views.Camera GetCamera()
	{
		// Each getter opens and disposes its own API scope, so camera and sun are read in separate
		// scopes.
		using var apiScope = eltador.BeginApiScope();

		if (!apiScope.TryGetCameraApi(out var cameraApi))
		{
			throw new EltadorRendererException(EltadorResult.ErrorApiMissing, "Could not get camera API.");
		}

		var getCameraResult = cameraApi.GetCamera(out CameraParams cameraParams);
		if (getCameraResult != EltadorResult.Success)
		{
			throw new EltadorRendererException(getCameraResult, "Could not get camera params.");
		}

		return CameraConverter.FromCameraParams(cameraParams);
	}

	private Cad.Views.SunPosition GetSunPosition()
	{
		using var apiScope = eltador.BeginApiScope();

		if (!apiScope.TryGetSunAndLocationApi(out var sunAndLocationApi))
		{
			throw new EltadorRendererException(EltadorResult.ErrorApiMissing, "Could not get time of day API.");
		}

		// The sun position is rebuilt from the renderer's date and time data, and a failing result
		// code goes into the exception.
		var getDateResult = sunAndLocationApi.GetDate(out TimeData timeData);
		if (getDateResult != EltadorResult.Success)
		{
			throw new EltadorRendererException(getDateResult, "Could not get current time.");
		}

		return SunPositionConverter.FromTimeData(timeData);
	}
}
