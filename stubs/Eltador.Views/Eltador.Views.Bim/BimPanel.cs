// Stand-in for the maker's UI library: the BIM mode's panel.
using Avalonia.Controls;
using Eltador.ViewModels.Bim;

namespace Eltador.Views.Bim;

public class BimPanel : UserControl
{
    public BimPanelViewModel? ViewModel
    {
        get => DataContext as BimPanelViewModel;
        set => DataContext = value;
    }
}
