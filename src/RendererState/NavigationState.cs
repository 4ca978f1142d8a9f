/*
 * Tracks the renderer's movement mode and whether mode changes are locked. When the instance
 * starts it resets the mode to Orbit and subscribes to the camera API's movement mode changes,
 * which update the field directly without writing back. Setting ActiveMode from the application
 * writes the "sp_fly" setting, and IsModeLocked follows projection changes reported by the camera
 * observer.
 */
using System.ComponentModel;
using Eltador.RendererApi;
using Eltador.ViewModels.Renderer;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererHost.RendererState;

public class NavigationState : ObservableObject, INavigationState, INotifyPropertyChanged
{
    private readonly IEltadorInstance _eltadorInstance;
    private MovementMode _activeMode;
    private bool _isModeLocked;

    public MovementMode ActiveMode
    {
        get => _activeMode;
        set
        {
            // Writes only on a real change; the setting gets 1 for Orbit and 0 for every other
            // mode, so Card writes "0".
            if (SetProperty(ref _activeMode, value))
            {
                using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();
                if (scope.TryGetSettingsApi(out IEltadorSettingsApi api))
                {
                    api.SetSettingsValue("sp_fly", (value == MovementMode.Orbit ? 1 : 0).ToString());
                }
            }
        }
    }

    public bool IsModeLocked
    {
        get => _isModeLocked;
        private set => SetProperty(ref _isModeLocked, value);
    }
    
    public NavigationState(
        IEltadorInstance eltadorInstance,
        IRendererCameraObserver rendererCameraObserver)
    {
        _eltadorInstance = eltadorInstance;
        _eltadorInstance.AddStartedWeakEventHandler((_, _) =>
        {
            OnMovementModeChanged(MovementMode.Orbit);
            SubscribeToMovementModeChanges();
        }, this);

        rendererCameraObserver.CameraParamsChanged += OnCameraParamsChanged;
    }

    private void SubscribeToMovementModeChanges()
    {
        using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();
        if (scope.TryGetCameraApi(out IEltadorCameraApi api))
        {
            api.SubscribeToMovementModeChanged(OnMovementModeChanged, out _);
        }
    }

    /// <summary>
    /// Sets the backing field and raises the notification itself, bypassing the setter so a change
    /// coming from the renderer is not written back as a setting.
    /// </summary>
    private void OnMovementModeChanged(MovementMode movementMode)
    {
        _activeMode = movementMode;
        RaisePropertyChanged(nameof(ActiveMode));
    }

    private void OnCameraParamsChanged(object? sender, CameraParamsChangedEventArgs e)
    {
        // Acts only when the update carries the projection type; orthographic locks the mode, any
        // other projection unlocks it.
        if (e.CameraParams.ActiveFields.HasFlag(CameraParams.Fields.ProjectionType))
        {
            IsModeLocked = e.CameraParams.ProjectionType == ProjectionType.Orthographic;
        }
    }
}
