using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.Settings;
using System.Threading.Tasks;

namespace Eltador.RendererHost.RendererState;

/// <summary>
/// Applies a <see cref="CameraParams"/> to the renderer.
/// Extends <see cref="IRendererCameraSetterBase"/> with renderer-facing camera operations.
/// </summary>
public interface IRendererCameraSetter : IRendererCameraSetterBase
{
    /// <summary>
    /// Transitions the current renderer camera to the provided target.
    /// </summary>
    /// <param name="camera">The destination camera parameters.</param>
    /// <param name="transitionFlags">The camera transition flags to apply.</param>
    void Set(CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.None);

    /// <summary>
    /// Asynchronously transitions the current renderer camera to the provided target and returns path and move diagnostics.
    /// </summary>
    /// <param name="camera">The destination camera parameters.</param>
    /// <param name="transitionFlags">The camera transition flags to apply.</param>
    /// <returns>A task whose result describes the observed camera-transition samples.</returns>
    Task<SetCameraResult> SetAsync(CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.None);

    /// <summary>
    /// Clears the current camera roll while preserving path-shaping motion flags provided by the caller.
    /// </summary>
    /// <param name="transitionFlags">The additional transition flags to combine with the roll-stripping motion mode.</param>
    void StripRollFromCurrentCamera(CameraTransitionFlags transitionFlags = CameraTransitionFlags.None);

    /// <summary>
    /// Opens an aggregation context that consumes mutation budget until it is disposed.
    /// </summary>
    /// <returns>A disposable context for disposing and processing aggregated camera movements.</returns>
    ICameraAggregationContext OpenCameraAggregationContext();
}
