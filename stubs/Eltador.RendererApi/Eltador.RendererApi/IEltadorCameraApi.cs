// Stand-in for the renderer API: the camera API of a running renderer.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public interface IEltadorCameraApi
{
    /// <summary>
    /// Fills in the whole current camera, with every field active.
    /// </summary>
    EltadorResult GetCamera(ref CameraParams cameraParams);

    /// <summary>
    /// Applies the fields active in <paramref name="cameraParams"/>; the others stay as they are.
    /// </summary>
    EltadorResult SetCamera(ref CameraParams cameraParams, CameraTransitionFlags transitionFlags);

    /// <summary>
    /// Calls <paramref name="callback"/> with the fields of each camera change until the
    /// subscription written to <paramref name="subscription"/> is disposed; a subscription already
    /// there is disposed first.
    /// </summary>
    EltadorResult SubscribeToCameraParamsChanged(CameraParamsChangedCallback callback, ref IDisposable? subscription);

    EltadorResult SubscribeToMovementModeChanged(Action<MovementMode> callback, out IDisposable subscription);
}
