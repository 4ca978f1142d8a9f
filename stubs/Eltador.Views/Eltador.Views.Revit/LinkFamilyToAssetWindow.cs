// Stand-in for the maker's UI library: links an asset to one of the host's families.
namespace Eltador.Views.Revit;

public class LinkFamilyToAssetWindow() : TextWindow("Link asset to family")
{
    public string? Asset { get; private set; }
    public IReadOnlyList<string> Families { get; private set; } = [];
    public string? SelectedFamily { get; set; }

    public void Load(string asset, IReadOnlyList<string> families) => (Asset, Families) = (asset, families);
}
