// Stand-in for the maker's scene model: a placed asset and the variant it shows.
namespace Eltador.SceneModel;

public class AssetSceneItem : InteractiveSceneItem
{
    public Guid VariantId { get; init; }
}
