// Stand-in for the maker's world export library: what one world tree has that another lacks.
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public class TreeDifferences(ExportedInstance? oldRoot, ExportedInstance? newRoot)
{
    /// <summary>The instances of the new tree that the old tree does not hold, parents first.</summary>
    public IReadOnlyList<ExportedInstance> AddedModels { get; } = Walk(newRoot).Except(Walk(oldRoot)).ToList();

    private static IEnumerable<ExportedInstance> Walk(ExportedInstance? root) =>
        root is null ? [] : root.Children.SelectMany(Walk).Prepend(root);
}
