// Stand-in for the CAD link library: a material of the host document.
namespace Eltador.Cad.Materials;

public interface ICadMaterial
{
    string Name { get; }
}
