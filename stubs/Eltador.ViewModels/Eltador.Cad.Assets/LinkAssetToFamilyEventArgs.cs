// Stand-in for the CAD link library: CAD asks which of its families an asset stands for.
namespace Eltador.Cad.Assets;

public class LinkAssetToFamilyEventArgs(string assetToLink, IReadOnlyList<string> availableFamilies) : AsyncEventArgs
{
    public string AssetToLink { get; } = assetToLink;
    public IReadOnlyList<string> AvailableFamilies { get; } = availableFamilies;

    /// <summary>Set by the handler; CAD reads it when the awaited tasks have completed. Null: none chosen.</summary>
    public string? SelectedFamily { get; set; }
}
