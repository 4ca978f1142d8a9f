// Stand-in for the maker's view-management library: the favourite views of the open documents.
using Eltador.Cad.Views;

namespace Eltador.ViewModels.ViewManagement;

public interface IFavoriteViewProvider
{
    IReadOnlyList<ICadView> FavoriteViews { get; }
}
