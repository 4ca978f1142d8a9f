using Eltador.RendererApi.EltadorAPI;
using System.ComponentModel;


namespace Eltador.RendererHost.RendererState;

/// <summary>
/// Interface representing a navigation state to know the active navigation mode across the renderer and the UI
/// </summary>
public interface INavigationState : INotifyPropertyChanged
{
    /// <summary>
    /// Gets or sets the active navigation mode of the renderer.
    /// </summary>
    MovementMode ActiveMode { get; set; }

    /// <summary>
    /// Gets a value indicating whether the navigation mode is locked.
    /// </summary>
    bool IsModeLocked { get; }
}
