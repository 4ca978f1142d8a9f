// Stand-in for the maker's UI library: the site-context mode's panel.
using Avalonia.Controls;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.SiteContext;

public class SiteContextPanel : UserControl
{
    /// <summary>Hides the site-context elements selected in the renderer.</summary>
    public RoutedCommand HideSiteContextElements { get; } = new("HideSiteContextElements");
}
