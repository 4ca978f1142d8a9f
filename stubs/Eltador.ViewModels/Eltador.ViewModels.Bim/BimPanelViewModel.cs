// Stand-in for the maker's BIM view models: the BIM panel's selected element.
namespace Eltador.ViewModels.Bim;

public class BimPanelViewModel : ObservableObject
{
    private CadGeometryItem? _selectedItem;

    public CadGeometryItem? SelectedItem
    {
        get => _selectedItem;
        private set => SetProperty(ref _selectedItem, value);
    }

    public Task SelectAsync(CadGeometryItem item)
    {
        SelectedItem = item;
        return Task.CompletedTask;
    }
}
