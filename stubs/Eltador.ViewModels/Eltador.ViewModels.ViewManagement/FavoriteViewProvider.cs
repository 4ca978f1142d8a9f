// Stand-in for the maker's view-management library: keeps the views CAD marks as favourites (in
// the document's view data) and hands them to the favourite-view navigation, which switches the
// renderer to them.
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;

namespace Eltador.ViewModels.ViewManagement;

public class FavoriteViewProvider : IFavoriteViewProvider
{
    private readonly ICadViews _views;
    private readonly IEltadorViewDataManager _viewDataManager;
    private readonly FavoriteViewNavigationHandler _navigation;
    private readonly IViewExportManager _viewExportManager;

    public FavoriteViewProvider(ICadViews views, ICadDocuments documents, IEltadorViewDataManager viewDataManager,
        FavoriteViewNavigationHandler navigation, IViewExportManager viewExportManager)
    {
        (_views, _viewDataManager, _navigation, _viewExportManager) = (views, viewDataManager, navigation, viewExportManager);
        documents.DocumentOpened += (_, _) => _ = RefreshAsync();
        documents.DocumentClosed += (_, _) => _ = RefreshAsync();
        _ = RefreshAsync();
    }

    public IReadOnlyList<ICadView> FavoriteViews { get; private set; } = [];

    public async Task RefreshAsync()
    {
        FavoriteViews = (await _views.GetViewsAsync()).Where(_viewDataManager.IsFavoriteView).ToList();
        _navigation.SetFavoriteViews(FavoriteViews.Select(v => (Func<Task>)(() => _viewExportManager.ExportViewAsync(v))).ToList());
    }
}
