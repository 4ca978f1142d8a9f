// Stand-in for the maker's world export library: a view's world and its materials.
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public record WorldInfo(WorldTree World, IReadOnlyList<ExportedMaterial> Materials);
