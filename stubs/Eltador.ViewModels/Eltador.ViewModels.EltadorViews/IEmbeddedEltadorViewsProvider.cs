// Stand-in for the maker's view library: the view data stored inside one document, by view name.
namespace Eltador.ViewModels.EltadorViews;

public interface IEmbeddedEltadorViewsProvider
{
    bool TryGetViewData(string viewName, out EltadorViewData viewData);
}
