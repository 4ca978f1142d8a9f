// Stand-in for the CAD link library: one material of the exported world.
namespace Eltador.Cad.ExportedWorld;

public record ExportedMaterial(string Name);
