// Stand-in for the maker's world export library: the exported world of a view, from its root.
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public record WorldTree(ExportedInstance RootInstance);
