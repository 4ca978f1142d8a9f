// Stand-in for the maker's UI library: lets the user pick host views and whether they are rendered
// as images, mono panoramas or stereo panoramas (panoramas list only perspective views).
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;
using Eltador.Cad.Views;
using Eltador.ViewModels.Screenshot;
using Eltador.ViewModels.ViewManagement;

namespace Eltador.Views.Screenshot;

public class BatchRenderingDialog : DialogWindow
{
    private static readonly BatchRenderingType[] Types = [BatchRenderingType.Regular, BatchRenderingType.PanoramaMono, BatchRenderingType.PanoramaStereo];

    private readonly ListBox _views;
    private readonly ComboBox _type;

    public BatchRenderingDialog(PerspectiveViewsProvider perspectiveViews)
    {
        Title = "Batch rendering";
        _views = new ListBox { SelectionMode = SelectionMode.Multiple, MinHeight = 120, DisplayMemberBinding = new Avalonia.Data.Binding(nameof(ICadView.Name)) };
        _type = new ComboBox { ItemsSource = new[] { "Images", "Mono panoramas", "Stereo panoramas" }, SelectedIndex = 0 };
        var render = new Button { Content = "Render" };
        var cancel = new Button { Content = "Cancel" };
        render.Click += (_, _) => Close(true);
        cancel.Click += (_, _) => Close(false);
        Content = new StackPanel
        {
            Margin = new(12),
            Spacing = 8,
            Children = { _type, _views, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { render, cancel } } },
        };
        Opened += async (_, _) => _views.ItemsSource = await perspectiveViews.LoadAsync();
    }

    public BatchRenderingType BatchRenderingType => Types[Math.Max(_type.SelectedIndex, 0)];

    /// <summary>The chosen views, or null when none is chosen.</summary>
    public IEnumerable<ICadView>? SelectedViews => _views.SelectedItems is { Count: > 0 } items ? items.Cast<ICadView>().ToList() : null;
}
