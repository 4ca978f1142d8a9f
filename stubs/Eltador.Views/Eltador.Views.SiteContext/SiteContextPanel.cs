// Stand-in for the maker's UI library: the site context panel, with the routed commands it handles.
// It handles HideSiteContextElements, which the renderer window's menu entry runs on it; the
// stand-in renderer draws no site elements to pick, so it counts the requests.
using Avalonia.Controls;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.SiteContext;

public class SiteContextPanel : UserControl
{
    public SiteContextPanel()
    {
        var hide = new CommandBinding { Command = HideSiteContextElements };
        hide.Executed += (_, _) => HideRequests++;
        SetValue(RoutedCommand.CommandBindingsProperty, new List<CommandBinding> { hide });
    }

    /// <summary>How often the selected elements were hidden.</summary>
    public int HideRequests { get; private set; }

    /// <summary>Hides the site-context elements selected in the renderer.</summary>
    public RoutedCommand HideSiteContextElements { get; } = new("HideSiteContextElements");
}
