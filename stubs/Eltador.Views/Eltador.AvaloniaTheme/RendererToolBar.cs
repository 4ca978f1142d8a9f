// Stand-in for the maker's UI theme: the renderer window's command bar. Its children form the left
// section, laid out in a row; hiding the left section hides the bar. The overflow templates are
// kept for the caller and not shown.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace Eltador.AvaloniaTheme;

public class RendererToolBar : StackPanel
{
    public static readonly StyledProperty<bool> IsLeftSectionVisibleProperty =
        AvaloniaProperty.Register<RendererToolBar, bool>(nameof(IsLeftSectionVisible), true);

    public static readonly StyledProperty<bool> IsRightSectionVisibleProperty =
        AvaloniaProperty.Register<RendererToolBar, bool>(nameof(IsRightSectionVisible), true);

    public static readonly StyledProperty<IDataTemplate?> LeftSectionTemplateProperty =
        AvaloniaProperty.Register<RendererToolBar, IDataTemplate?>(nameof(LeftSectionTemplate));

    public static readonly StyledProperty<IDataTemplate?> RightSectionTemplateProperty =
        AvaloniaProperty.Register<RendererToolBar, IDataTemplate?>(nameof(RightSectionTemplate));

    static RendererToolBar()
    {
        IsLeftSectionVisibleProperty.Changed.AddClassHandler<RendererToolBar>((bar, e) => bar.IsVisible = (bool)e.NewValue!);
    }

    public Controls LeftSection => Children;

    public bool IsLeftSectionVisible
    {
        get => GetValue(IsLeftSectionVisibleProperty);
        set => SetValue(IsLeftSectionVisibleProperty, value);
    }

    public bool IsRightSectionVisible
    {
        get => GetValue(IsRightSectionVisibleProperty);
        set => SetValue(IsRightSectionVisibleProperty, value);
    }

    public IDataTemplate? LeftSectionTemplate
    {
        get => GetValue(LeftSectionTemplateProperty);
        set => SetValue(LeftSectionTemplateProperty, value);
    }

    public IDataTemplate? RightSectionTemplate
    {
        get => GetValue(RightSectionTemplateProperty);
        set => SetValue(RightSectionTemplateProperty, value);
    }
}
