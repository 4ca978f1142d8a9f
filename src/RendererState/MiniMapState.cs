/*
 * Observable flag telling bound views whether the minimap is active.
 */
namespace Eltador.RendererHost.RendererState;

public class MiniMapState : ObservableObject
{
    private bool _isMiniMapActive;

    public bool IsMiniMapActive
    {
        get => _isMiniMapActive;
        set => SetProperty(ref _isMiniMapActive, value);
    }
}
