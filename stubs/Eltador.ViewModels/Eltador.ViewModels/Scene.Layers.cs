// Stand-in for the maker's scene model: the scene's interactive layers.
namespace Eltador.ViewModels;

public partial class Scene
{
    /// <summary>Whether the user can pick and move items in the renderer.</summary>
    public bool IsInteractionEnabled { get; set; }

    public AssetsLayer Assets { get; } = new();

    public SiteContextLayer SiteContext { get; } = new();
}
