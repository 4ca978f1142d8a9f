/*
 * Relays the renderer's date parameter callbacks from the sun and location API as the
 * DateParamsChanged event. It subscribes at construction when the instance is already running and
 * again on each start, and disposes the subscription handle on each stop.
 */
using System;
using Eltador.RendererApi;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState
{
    public class RendererSunAndLocationObserver : IRendererSunAndLocationObserver
    {
        private readonly IEltadorInstance _instance;
        private IDisposable? _dateCallBackSubcriptionContext;
        
        public event EventHandler<DateParamsChangedEventArgs>? DateParamsChanged;

        public RendererSunAndLocationObserver(IEltadorInstance instance)
        {
            _instance = instance;

            // Subscribes now when the instance is already running, since that start happened
            // before the start handler below is attached.
            if (_instance.IsRunning)
            {
                SubscribeToSunAndLocationApiDateParamsChanged();
            }
            
            _instance.AddStartedWeakEventHandler(EltadorInstance_OnEltadorStarted, this);
            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnEltadorStopped, this);
        }
        
        private void EltadorInstance_OnEltadorStarted(object? sender, EventArgs e)
        {
            SubscribeToSunAndLocationApiDateParamsChanged();
        }

        private void SubscribeToSunAndLocationApiDateParamsChanged()
        {
            using IEltadorApiScope scope = _instance.BeginApiScope();
            if (scope.TryGetSunAndLocationApi(out IEltadorSunAndLocationApi api)) 
            {
                // The API fills the handle through ref; that handle is what the stop handler
                // disposes.
                api.SubscribeToDateParamsChanged(SunAndLocationApi_OnDateParamsChanged, ref _dateCallBackSubcriptionContext);
            }
        }

        private void EltadorInstance_OnEltadorStopped(object? sender, EventArgs e)
        {
            // Disposing the handle ends the callback; the field itself is not cleared.
            _dateCallBackSubcriptionContext?.Dispose();
        }
        
        private void SunAndLocationApi_OnDateParamsChanged(EltadorAPI.TimeData dateParams)
        {
            DateParamsChanged?.Invoke(this, new DateParamsChangedEventArgs(dateParams));
        }
    }
}
