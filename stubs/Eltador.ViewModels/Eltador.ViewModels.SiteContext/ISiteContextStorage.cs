// Stand-in for the maker's site-context library: the site context stored with the documents.
namespace Eltador.ViewModels.SiteContext;

public interface ISiteContextStorage
{
    IDocumentDataStorage<SiteContextData> SiteContextData { get; }
    IDocumentDataStorage<SiteContextConfiguration> SiteContextConfiguration { get; }
}
