// Stand-in for the maker's view library: the view data a document keeps in its embedded data (by
// view name, as the program's view data manager stores it).
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.EltadorSettings;

namespace Eltador.ViewModels.EltadorViews;

public class EmbeddedEltadorViewsProviderFactory(ICadEmbeddedData embeddedData) : IEmbeddedEltadorViewsProviderFactory
{
    public IEmbeddedEltadorViewsProvider CreateForDocument(ICadDocument document) => new Provider(embeddedData, document);

    private sealed record StoredView(LightPresetReference? LightPreset);

    private sealed class Provider(ICadEmbeddedData embeddedData, ICadDocument document) : IEmbeddedEltadorViewsProvider
    {
        public bool TryGetViewData(string viewName, out EltadorViewData viewData)
        {
            viewData = null!;
            if (EmbeddedJson.TryRead(embeddedData, document, "Eltador.ViewData", out Dictionary<string, StoredView> views)
                && views.TryGetValue(viewName, out var view))
            {
                viewData = new EltadorViewData(view.LightPreset);
            }

            return viewData is not null;
        }
    }
}
