// Stand-in for the maker's asset library: the display names of assets, where the asset service knows them.
using Eltador.Cad.Assets;

namespace Eltador.ViewModels.Assets;

public interface IAssetNameProvider
{
    Task<Dictionary<AssetReference, string>> TryGetNamesAsync(IEnumerable<AssetReference> assets, CancellationToken cancellationToken);
}
