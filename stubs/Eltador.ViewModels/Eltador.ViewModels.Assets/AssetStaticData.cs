// Stand-in for the maker's asset view models: the static data of asset variants.
namespace Eltador.ViewModels.Assets;

public class AssetStaticData(IReadOnlyDictionary<Guid, string> names)
{
    public string GetName(Guid variantId) => names.GetValueOrDefault(variantId, "");
}
