// Stand-in for the maker's view-model library: which host views have a perspective camera (the
// views a panorama can be rendered from), as found by the last load.
using Eltador.Cad.Views;

namespace Eltador.ViewModels.ViewManagement;

public class PerspectiveViewsProvider(CadViewsProvider cadViews)
{
    private IReadOnlyList<ICadView> _perspectiveViews = [];

    /// <summary>Reads the views and their cameras; gives all views and keeps the perspective ones.</summary>
    public async Task<IReadOnlyList<ICadView>> LoadAsync(CancellationToken cancellationToken = default)
    {
        var views = await cadViews.GetViewsAsync(cancellationToken);
        var perspectiveViews = new List<ICadView>();
        foreach (var view in views)
        {
            if (await view.GetCameraAsync() is not OrthogonalCamera)
                perspectiveViews.Add(view);
        }

        _perspectiveViews = perspectiveViews;
        return views;
    }

    public IEnumerable<ICadView> GetViewsWithPerspectiveState() => _perspectiveViews;
}
