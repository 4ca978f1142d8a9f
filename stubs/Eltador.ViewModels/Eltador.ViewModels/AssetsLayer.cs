// Stand-in for the maker's scene model: the placed assets, with the tool editing them.
namespace Eltador.ViewModels;

public class AssetsLayer : ObservableObject
{
    private bool _isProcessingPendingChanges;
    private object? _activeTool;

    public bool IsProcessingPendingChanges
    {
        get => _isProcessingPendingChanges;
        set => SetProperty(ref _isProcessingPendingChanges, value);
    }

    public object? ActiveTool
    {
        get => _activeTool;
        set => SetProperty(ref _activeTool, value);
    }
}
