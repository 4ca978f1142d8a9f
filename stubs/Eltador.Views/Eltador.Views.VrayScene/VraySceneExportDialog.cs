// Stand-in for the maker's UI library: lets the user pick the views whose scenes are exported.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;
using Eltador.Cad.Views;

namespace Eltador.Views.VrayScene;

public class VraySceneExportDialog : DialogWindow
{
    private readonly ListBox _views;

    public VraySceneExportDialog(IReadOnlyList<ICadView> views)
    {
        Title = "Export V-Ray scenes";
        _views = new ListBox { ItemsSource = views, SelectionMode = SelectionMode.Multiple, DisplayMemberBinding = new Avalonia.Data.Binding(nameof(ICadView.Name)) };
        var export = new Button { Content = "Export" };
        var cancel = new Button { Content = "Cancel" };
        export.Click += (_, _) => Close(true);
        cancel.Click += (_, _) => Close(false);
        Content = new StackPanel
        {
            Margin = new(12),
            Spacing = 8,
            Children = { _views, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { export, cancel } } },
        };
    }

    public IReadOnlyList<ICadView> SelectedViews => _views.SelectedItems?.Cast<ICadView>().ToList() ?? [];
}
