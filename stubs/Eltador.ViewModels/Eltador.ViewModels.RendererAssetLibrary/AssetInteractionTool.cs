// Stand-in for the maker's asset library view models: the tool active for placed assets.
namespace Eltador.ViewModels.RendererAssetLibrary;

public enum AssetInteractionTool
{
    None,
    Select,
    Place,
}
