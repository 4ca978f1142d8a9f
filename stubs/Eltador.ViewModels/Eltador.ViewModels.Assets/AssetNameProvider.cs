// Stand-in for the maker's asset library: the display names of assets. The asset library service is
// not reached here, so an asset is named by its source and id.
using Eltador.Cad.Assets;

namespace Eltador.ViewModels.Assets;

public class AssetNameProvider : IAssetNameProvider
{
    public Task<Dictionary<AssetReference, string>> TryGetNamesAsync(IEnumerable<AssetReference> assets, CancellationToken cancellationToken) =>
        Task.FromResult(assets.Distinct().ToDictionary(a => a, a => $"{a.AssetSource} {a.Id}"));
}
