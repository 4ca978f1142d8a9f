// Stand-in for the CAD link library: what an exported instance shows (a mesh, an asset...).
namespace Eltador.Cad.ExportedWorld;

public record ExportedDefinition(object Content);
