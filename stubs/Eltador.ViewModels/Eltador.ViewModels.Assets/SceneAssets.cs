// Stand-in for the maker's asset view models: the assets placed in a scene, the selected ones and
// the names of their variants.
using Avalonia.Collections;
using Eltador.SceneModel;
using Eltador.ViewModels.RendererAssetLibrary;

namespace Eltador.ViewModels.Assets;

public class SceneAssets(IEnumerable<SceneItem> items) : ObservableObject
{
    private bool _isProcessingPendingChanges;

    private readonly List<AssetSceneItem> _assets = items.OfType<AssetSceneItem>().ToList();

    public IReadOnlyList<AssetSceneItem> Assets => _assets;

    public AvaloniaList<AssetSceneItem>? SelectedAssets { get; } = [];

    public AssetInteractionTool? ActiveTool { get; set; } = AssetInteractionTool.Select;

    /// <summary>True while changes to the placed assets are still being sent to the renderer.</summary>
    public bool IsProcessingPendingChanges
    {
        get => _isProcessingPendingChanges;
        set => SetProperty(ref _isProcessingPendingChanges, value);
    }

    /// <summary>Variant names by variant id, as the asset library reports them.</summary>
    public Dictionary<Guid, string> VariantNames { get; } = [];

    public Task<AssetStaticData> GetStaticDataAsync(Guid variantId, string? source, bool forceReload, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return VariantNames.ContainsKey(variantId)
            ? Task.FromResult(new AssetStaticData(VariantNames))
            : Task.FromException<AssetStaticData>(new KeyNotFoundException($"Asset variant {variantId} is unknown."));
    }

    /// <summary>Removes the assets from the scene and from the selection.</summary>
    public void InteractiveAssetDelete(IEnumerable<AssetSceneItem>? assets)
    {
        foreach (var asset in assets?.ToArray() ?? [])
        {
            _assets.Remove(asset);
            SelectedAssets?.Remove(asset);
        }
    }
}
