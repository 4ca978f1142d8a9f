// Stand-in for the native renderer: the camera and the movement mode of a running renderer (part of StandInRenderer).
using Eltador.RendererApi.EltadorAPI;
using GlmSharp;

namespace Eltador.RendererApi;

internal sealed partial class StandInRenderer
{
    private readonly CallbackList<CameraParamsChangedCallback> _cameraCallbacks = new();
    private readonly CallbackList<Action<MovementMode>> _movementModeCallbacks = new();
    private CameraParams _camera;
    private MovementMode _movementMode = MovementMode.Orbit;

    public EltadorResult GetCamera(ref CameraParams cameraParams)
    {
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            cameraParams = _camera;
            return EltadorResult.Ok;
        }
    }

    /// <summary>
    /// The stand-in has no animation: every transition ends at once.
    /// </summary>
    public EltadorResult SetCamera(ref CameraParams cameraParams, CameraTransitionFlags transitionFlags)
    {
        CameraParams changed = cameraParams;
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            _camera.Merge(changed);
        }

        Log(RendererLogLevel.Debug, $"Camera set ({changed.ActiveFields}; {transitionFlags})");
        foreach (CameraParamsChangedCallback callback in _cameraCallbacks.Snapshot())
        {
            Post(() => callback(in changed));
        }

        return EltadorResult.Ok;
    }

    public EltadorResult SubscribeToCameraParamsChanged(CameraParamsChangedCallback callback, ref IDisposable? subscription) =>
        Register(_cameraCallbacks, callback, ref subscription);

    public EltadorResult SubscribeToMovementModeChanged(Action<MovementMode> callback, out IDisposable subscription)
    {
        subscription = new Subscription(null);
        if (callback is null)
        {
            return EltadorResult.InvalidArgument;
        }

        if (!_isAlive)
        {
            return EltadorResult.NotRunning;
        }

        subscription = _movementModeCallbacks.Add(callback);
        return EltadorResult.Ok;
    }

    private void SetMovementMode(MovementMode movementMode)
    {
        lock (_lock)
        {
            if (_movementMode == movementMode)
            {
                return;
            }

            _movementMode = movementMode;
        }

        Log(RendererLogLevel.Info, $"Movement mode {movementMode}");
        foreach (Action<MovementMode> callback in _movementModeCallbacks.Snapshot())
        {
            Post(() => callback(movementMode));
        }
    }

    /// <summary>
    /// Eye height 1.7 m, 10 m south of the origin, looking north with a 60 degree field of view.
    /// </summary>
    private static CameraParams CreateDefaultCamera()
    {
        var camera = new CameraParams
        {
            Position = new vec3(0, -10, 1.7f),
            Orientation = new quat(0, 0, 0, 1),
            ProjectionType = ProjectionType.Perspective,
            TwoPoint = false,
            DofAmount = 0,
            DofDistance = 10,
            DofAutoFocus = true,
            OrthoWindow = new vec4(-10, 10, -5.625f, 5.625f),
        };
        camera.SetFov((float)(Math.PI / 3));
        camera.SetFovType(FovType.Radians);
        return camera;
    }
}
