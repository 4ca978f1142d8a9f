// Stand-in for the maker's view-model library: whether the renderer window's help panel is open.
namespace Eltador.ViewModels.Renderer.Help;

public class HelpPanelState : ObservableObject
{
    private bool _isExpanded;

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }
}
