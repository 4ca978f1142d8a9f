// Stand-in for the maker's world export library: gets the world the host exports for a view.
using Eltador.Cad.Views;

namespace Eltador.WorldExport;

public interface IWorldInfoProvider
{
    Task<WorldInfo> GetWorldInfoAsync(ICadView view);
}
