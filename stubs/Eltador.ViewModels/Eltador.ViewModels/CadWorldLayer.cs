// Stand-in for the maker's scene model: the geometry exported from CAD, and whether its lights show
// their icons in the renderer.
namespace Eltador.ViewModels;

public class CadWorldLayer : ObservableObject
{
    private bool _showLightIcons;

    public bool ShowLightIcons
    {
        get => _showLightIcons;
        set => SetProperty(ref _showLightIcons, value);
    }
}
