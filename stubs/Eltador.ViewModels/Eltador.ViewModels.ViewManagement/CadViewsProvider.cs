// Stand-in for the maker's view-model library: the host's views, and word when the set of views
// may have changed (a document opened, closed or made active).
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.ViewModels.ViewManagement;

public class CadViewsProvider
{
    private readonly ICadViews _cadViews;

    public CadViewsProvider(ICadViews cadViews, ICadDocuments cadDocuments)
    {
        _cadViews = cadViews;
        cadDocuments.DocumentOpened += (_, _) => OnViewsChanged();
        cadDocuments.DocumentClosed += (_, _) => OnViewsChanged();
        cadDocuments.ActiveDocumentChanged += (_, _) => OnViewsChanged();
    }

    public event EventHandler<EventArgs>? ViewsChanged;

    public Task<IReadOnlyList<ICadView>> GetViewsAsync(CancellationToken cancellationToken) =>
        _cadViews.GetViewsAsync().WaitAsync(cancellationToken);

    private void OnViewsChanged() => ViewsChanged?.Invoke(this, EventArgs.Empty);
}
