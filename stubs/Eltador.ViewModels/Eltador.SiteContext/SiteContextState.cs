// Stand-in for the maker's site-context library: whether the site context is being edited or imported.
namespace Eltador.SiteContext;

public class SiteContextState : ObservableObject
{
    private bool _isEditModeEnabled;
    private bool _isImporting;

    public bool IsEditModeEnabled
    {
        get => _isEditModeEnabled;
        set => SetProperty(ref _isEditModeEnabled, value);
    }

    public bool IsImporting
    {
        get => _isImporting;
        set => SetProperty(ref _isImporting, value);
    }
}
