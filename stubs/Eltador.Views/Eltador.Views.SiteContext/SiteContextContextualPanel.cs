// Stand-in for the maker's UI library: the site context's contextual panel. Like the side panel
// it holds a command bindings list, which the site-context mode fills from the side panel.
using Avalonia.Controls;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.SiteContext;

public class SiteContextContextualPanel : UserControl
{
    public SiteContextContextualPanel()
    {
        SetValue(RoutedCommand.CommandBindingsProperty, new List<CommandBinding>());
    }
}
