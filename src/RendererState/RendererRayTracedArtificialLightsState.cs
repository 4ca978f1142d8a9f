/*
 * Exposes whether ray-traced artificial lights are available, updated from the renderer instance's
 * status events. Availability starts true, is true only after an Available status change and false
 * after any other, and returns to true when the instance stops. The status handler is attached
 * weakly, with a callback that removes it from the instance event.
 */
using System;
using System.ComponentModel;
using Eltador.RendererApi;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public sealed class RendererRayTracedArtificialLightsState : ObservableObject, IRendererRayTracedArtificialLightsState, INotifyPropertyChanged
{
    public bool IsAvailable
    {
        get => _isAvailable;
        private set => SetProperty(ref _isAvailable, value);
    }

    private readonly IEltadorInstance _instance;
    private bool _isAvailable = true;

    public RendererRayTracedArtificialLightsState(IEltadorInstance instance)
    {
        _instance = instance;
        _instance.OnRayTracedArtificialLightsStatusChanged += WeakEventHandler.Build<RayTracedLightingStatusChangeEventArgs>(
            OnRayTracedArtificialLightsStatusChanged,
            this,
            h => _instance.OnRayTracedArtificialLightsStatusChanged -= h);
        _instance.AddStoppedWeakEventHandler(EltadorInstance_OnEltadorStopped, this);
    }

    private void OnRayTracedArtificialLightsStatusChanged(object? sender, RayTracedLightingStatusChangeEventArgs e)
    {
        // Any status other than Available clears the flag.
        IsAvailable = e.StatusChange == RayTracedLightingStatusChange.Available;
    }

    private void EltadorInstance_OnEltadorStopped(object? sender, EventArgs e)
    {
        // Reset so a stopped renderer does not leave the feature reported as unavailable.
        IsAvailable = true;
    }
}
