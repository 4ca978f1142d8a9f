// Stand-in for the CAD link library: the host's material buttons.
namespace Eltador.Cad.Materials;

public interface ICadMaterials
{
    event EventHandler<MaterialEditorOpenEventArgs>? OpenMaterialEditorRequested;
    event EventHandler<AsyncEventArgs>? OpenMaterialLibraryRequested;
}
