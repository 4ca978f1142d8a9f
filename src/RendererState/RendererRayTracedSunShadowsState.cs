/*
 * Exposes whether ray-traced sun shadows are available, following the renderer instance's status
 * events. The flag starts true, becomes true only on an Available status and false on any other,
 * and is reset to true when the instance stops. The status handler is attached weakly and carries
 * a callback that detaches it from the instance event.
 */
using System;
using System.ComponentModel;
using Eltador.RendererApi;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public sealed class RendererRayTracedSunShadowsState : ObservableObject, IRendererRayTracedSunShadowsState, INotifyPropertyChanged
{
    public bool IsAvailable
    {
        get => _isAvailable;
        private set => SetProperty(ref _isAvailable, value);
    }

    private readonly IEltadorInstance _instance;
    private bool _isAvailable = true;

    public RendererRayTracedSunShadowsState(IEltadorInstance instance)
    {
        _instance = instance;
        _instance.OnRayTracedSunShadowsStatusChanged += WeakEventHandler.Build<RayTracedLightingStatusChangeEventArgs>(
            OnRayTracedSunShadowsStatusChanged,
            this,
            h => _instance.OnRayTracedSunShadowsStatusChanged -= h);
        _instance.AddStoppedWeakEventHandler(EltadorInstance_OnEltadorStopped, this);
    }

    private void OnRayTracedSunShadowsStatusChanged(object? sender, RayTracedLightingStatusChangeEventArgs e)
    {
        // Every status other than Available turns the flag off.
        IsAvailable = e.StatusChange == RayTracedLightingStatusChange.Available;
    }

    private void EltadorInstance_OnEltadorStopped(object? sender, EventArgs e)
    {
        // Back to the initial true once the renderer stops.
        IsAvailable = true;
    }
}
