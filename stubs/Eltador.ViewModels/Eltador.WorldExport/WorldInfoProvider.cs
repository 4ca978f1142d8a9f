// Stand-in for the maker's world export: the world CAD exports for a view. The CAD stand-in holds
// no geometry, so a view's world is its document's root with no children and no materials.
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;

namespace Eltador.WorldExport;

public class WorldInfoProvider : IWorldInfoProvider
{
    public Task<WorldInfo> GetWorldInfoAsync(ICadView view) =>
        Task.FromResult(new WorldInfo(new WorldTree(new ExportedInstance(view.Document.Name, new ExportedDefinition(view.Name), [])), []));
}
