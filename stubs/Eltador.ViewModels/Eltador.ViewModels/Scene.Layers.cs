// Stand-in for the maker's scene model: the scene's interactive layers.
namespace Eltador.ViewModels;

public partial class Scene
{
    public SiteContextLayer SiteContext { get; } = new();

    public CadWorldLayer CadWorld { get; } = new();
}
