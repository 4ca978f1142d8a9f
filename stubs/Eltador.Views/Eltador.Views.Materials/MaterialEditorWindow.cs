// Stand-in for the maker's UI library: the material editor.
using Eltador.Cad.Materials;

namespace Eltador.Views.Materials;

public class MaterialEditorWindow() : TextWindow("Material editor")
{
    public ICadMaterial? SelectedMaterial { get; private set; }

    public void SetInitiallySelectedMaterial(ICadMaterial? material) => SelectedMaterial = material;
}
