// Stand-in for the CAD link library: one node of the exported world tree.
namespace Eltador.Cad.ExportedWorld;

public record ExportedInstance(string Name, ExportedDefinition Definition, IReadOnlyList<ExportedInstance> Children);
