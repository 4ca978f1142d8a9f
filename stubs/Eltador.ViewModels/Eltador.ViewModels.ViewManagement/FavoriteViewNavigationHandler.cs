// Stand-in for the maker's view management: steps through the favourite views in turn.
namespace Eltador.ViewModels.ViewManagement;

public class FavoriteViewNavigationHandler
{
    private IReadOnlyList<Func<Task>> _favoriteViews = [];
    private int _index = -1;

    /// <summary>Each entry navigates the renderer to one favourite view.</summary>
    public void SetFavoriteViews(IReadOnlyList<Func<Task>> favoriteViews)
    {
        _favoriteViews = favoriteViews;
        _index = -1;
    }

    public Task NavigateToNextFavoriteViewAsync() => NavigateByAsync(1);

    public Task NavigateToPreviousFavoriteViewAsync() => NavigateByAsync(-1);

    private Task NavigateByAsync(int step)
    {
        if (_favoriteViews.Count == 0)
        {
            return Task.CompletedTask;
        }

        _index = ((_index + step) % _favoriteViews.Count + _favoriteViews.Count) % _favoriteViews.Count;
        return _favoriteViews[_index]();
    }
}
