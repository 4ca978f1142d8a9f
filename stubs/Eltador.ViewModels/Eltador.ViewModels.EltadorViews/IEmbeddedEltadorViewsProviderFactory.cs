// Stand-in for the maker's view library: opens the view data stored inside a document.
using Eltador.Cad.Documents;

namespace Eltador.ViewModels.EltadorViews;

public interface IEmbeddedEltadorViewsProviderFactory
{
    IEmbeddedEltadorViewsProvider CreateForDocument(ICadDocument document);
}
