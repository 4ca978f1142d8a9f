// Stand-in for the maker's scene model: the site context around the model.
namespace Eltador.ViewModels;

public class SiteContextLayer : ObservableObject
{
    private bool _isEditingEnabled;

    public bool IsEditingEnabled
    {
        get => _isEditingEnabled;
        set => SetProperty(ref _isEditingEnabled, value);
    }
}
