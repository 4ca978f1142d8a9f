// Stand-in for the maker's UI library: links an asset to one of the host's families. Choosing a
// family sets SelectedFamily and closes the window.
using Avalonia.Controls;

namespace Eltador.Views.Revit;

public class LinkFamilyToAssetWindow() : TextWindow("Link asset to family")
{
    public string? Asset { get; private set; }
    public IReadOnlyList<string> Families { get; private set; } = [];
    public string? SelectedFamily { get; set; }

    public void Load(string asset, IReadOnlyList<string> families)
    {
        (Asset, Families, SelectedFamily) = (asset, families, null);
        Lines.Children.Clear();
        AddLine($"Choose the family to link {asset} to: {string.Join(", ", families)}");
        foreach (var family in families)
        {
            var button = new Button { Content = family };
            button.Click += (_, _) =>
            {
                SelectedFamily = family;
                Close();
            };
            Lines.Children.Add(button);
        }
    }
}
