/*
 * Relays the renderer's camera parameter callbacks as the .NET CameraParamsChanged event. It
 * subscribes through the camera API each time the instance starts and disposes the subscription
 * handle each time the instance stops.
 */
using System;
using Eltador.RendererApi;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public class RendererCameraObserver : IRendererCameraObserver
{
    public event EventHandler<CameraParamsChangedEventArgs>? CameraParamsChanged;

    private readonly IEltadorInstance _instance;
    /// <summary>
    /// Handle filled by the camera API through ref; disposing it ends the callback subscription.
    /// </summary>
    private IDisposable? _cameraCallBackSubcriptionContext;

    public RendererCameraObserver(IEltadorInstance instance)
    {
        _instance = instance;
        _instance.AddStartedWeakEventHandler(EltadorInstance_OnEltadorStarted, this);
        _instance.AddStoppedWeakEventHandler(EltadorInstance_OnEltadorStopped, this);
    }

    private void EltadorInstance_OnEltadorStarted(object? sender, EventArgs e)
    {
        using IEltadorApiScope scope = _instance.BeginApiScope();
        if (scope.TryGetCameraApi(out IEltadorCameraApi api))
        {
            api.SubscribeToCameraParamsChanged(CameraApi_OnCameraParamsChanged, ref _cameraCallBackSubcriptionContext);
        }
    }

    private void EltadorInstance_OnEltadorStopped(object? sender, EventArgs e)
    {
        _cameraCallBackSubcriptionContext?.Dispose();
    }

    private void CameraApi_OnCameraParamsChanged(in EltadorAPI.CameraParams cameraParams)
    {
        // Each callback is wrapped in new event args; with no subscribers nothing is raised.
        CameraParamsChanged?.Invoke(
            this,
            new CameraParamsChangedEventArgs(cameraParams));
    }
}
