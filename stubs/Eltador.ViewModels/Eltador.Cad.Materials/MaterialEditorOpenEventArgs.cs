// Stand-in for the CAD link library: CAD asks for the material editor on one of its materials.
namespace Eltador.Cad.Materials;

public class MaterialEditorOpenEventArgs(ICadMaterial? selectedMaterial) : AsyncEventArgs
{
    public ICadMaterial? SelectedMaterial { get; } = selectedMaterial;
}
