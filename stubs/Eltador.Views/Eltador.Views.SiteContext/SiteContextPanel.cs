// Stand-in for the maker's UI library: the site context panel, with the routed commands it handles.
using Avalonia.Controls;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.SiteContext;

public class SiteContextPanel : UserControl
{
    public SiteContextPanel()
    {
        SetValue(RoutedCommand.CommandBindingsProperty, new List<CommandBinding>());
    }

    /// <summary>Hides the site-context elements selected in the renderer.</summary>
    public RoutedCommand HideSiteContextElements { get; } = new("HideSiteContextElements");
}
