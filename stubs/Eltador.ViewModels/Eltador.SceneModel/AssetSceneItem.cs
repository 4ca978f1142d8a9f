// Stand-in for the maker's scene model: a placed asset and the variant it shows.
namespace Eltador.SceneModel;

public class AssetSceneItem : InteractiveSceneItem
{
    public Guid VariantId { get; init; }

    /// <summary>The library the variant comes from.</summary>
    public string? Source { get; init; }

    /// <summary>True for assets the user cannot move or delete.</summary>
    public bool IsReadOnly { get; init; }
}
