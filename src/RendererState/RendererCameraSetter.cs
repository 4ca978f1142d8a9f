/*
 * Sets the renderer camera through the base class's SetAsync and adds application rules around it.
 * Both the blocking Set and the awaitable SetAsync go through SetInternalAsync, which, after any
 * set that is not NotPossible and carries IgnoreWalkMode, switches the navigation mode from Card
 * to Orbit. It also strips roll from the current camera and forbids orthographic projection while
 * a head-mounted display, the rendering GUI mode or a panorama capture is active.
 */
using System;
using System.Threading.Tasks;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.Settings;
using Eltador.ViewModels;
using Eltador.ViewModels.Renderer;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererHost.RendererState;

public class RendererCameraSetter
    (
        IEltadorInstance eltadorInstance,
        PanoramaCaptureState panoramaCaptureState,
        IHmdState hmdState,
        Lazy<IApplicationState> applicationState,
        INavigationState navigationState)
    : RendererCameraSetterBase, IRendererCameraSetter
{
    private readonly IEltadorInstance _eltadorInstance = eltadorInstance;

    public void Set(CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.NoTransition)
    {
        // Blocks the calling thread until the internal set task finishes.
        SetInternalAsync(camera, transitionFlags).GetAwaiter().GetResult();
    }

    public Task<SetCameraResult> SetAsync(CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.NoTransition)
    {
        return SetInternalAsync(camera, transitionFlags, awaitTransition: true);
    }

    public ICameraAggregationContext OpenCameraAggregationContext()
    {
        return OpenCameraAggregationContext(_eltadorInstance);
    }

    private async Task<SetCameraResult> SetInternalAsync(
        CameraParams camera,
        CameraTransitionFlags transitionFlags = CameraTransitionFlags.NoTransition,
        bool awaitTransition = false)
    {
        SetCameraResult result = await SetAsync(_eltadorInstance, camera, transitionFlags);

        // NotPossible leaves the navigation mode untouched; any other result may switch it.
        if (result != SetCameraResult.NotPossible)
        {
            // Card mode is left for Orbit only when IgnoreWalkMode is set; the ActiveMode setter
            // then writes the matching renderer setting.
            if (transitionFlags.HasFlag(CameraTransitionFlags.IgnoreWalkMode) &&
                navigationState.ActiveMode == MovementMode.Card)
            {
                navigationState.ActiveMode = MovementMode.Orbit;
            }
        }

        return result;
    }

    public void StripRollFromCurrentCamera(CameraTransitionFlags transitionFlags = CameraTransitionFlags.NoTransition)
    {
        using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();

        if (!scope.TryGetCameraApi(out IEltadorCameraApi cameraApi))
        {
            return;
        }

        // Fills a fresh parameter set with the renderer's current camera.
        CameraParams cameraParams = new();
        cameraApi.GetCamera(ref cameraParams);

        // Roll at or below the 1e-08 tolerance counts as none, so the camera is not set again when
        // there is nothing to strip.
        cameraParams.Orientation = (GlmSharp.quat)Calculator.RemoveRoll((GlmSharp.dquat)cameraParams.Orientation, out double rollAngle, 1e-08);
        if (rollAngle <= 1e-08)
        {
            return;
        }

        Set(cameraParams, transitionFlags);
    }

    /// <summary>
    /// Orthographic is refused when the base refuses it or when any of the three application states
    /// is active.
    /// </summary>
    protected override bool CanSetOrthographic =>
        base.CanSetOrthographic &&
        !hmdState.IsEnabled &&
        applicationState.Value.GuiMode != GuiMode.Rendering &&
        !panoramaCaptureState.IsRunning;
}
