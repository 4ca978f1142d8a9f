// Stand-in for the maker's site-context library: the site context a document keeps in its
// embedded data.
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.ViewModels.SiteContext;

public class SiteContextStorage(ICadEmbeddedData embeddedData) : ISiteContextStorage
{
    public IDocumentDataStorage<SiteContextData> SiteContextData { get; } = new Storage<SiteContextData>(embeddedData, "Eltador.SiteContext");

    public IDocumentDataStorage<SiteContextConfiguration> SiteContextConfiguration { get; } =
        new Storage<SiteContextConfiguration>(embeddedData, "Eltador.SiteContextConfiguration");

    private sealed class Storage<T>(ICadEmbeddedData embeddedData, string key) : IDocumentDataStorage<T>
    {
        public bool UnsafeTryGetStoredData(ICadDocument document, out T data) => EmbeddedJson.TryRead(embeddedData, document, key, out data);
    }
}
