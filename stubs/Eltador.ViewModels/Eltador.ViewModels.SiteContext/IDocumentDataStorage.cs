// Stand-in for the maker's site-context library: data stored per host document.
using Eltador.Cad.Documents;

namespace Eltador.ViewModels.SiteContext;

public interface IDocumentDataStorage<T>
{
    /// <summary>Reads without waiting for a pending store.</summary>
    bool UnsafeTryGetStoredData(ICadDocument document, out T data);
}
