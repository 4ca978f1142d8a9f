// Stand-in for the maker's UI library: the help panel beside the renderer.
using Avalonia.Controls;

namespace Eltador.Views.Help;

public class HelpPanel : UserControl
{
    public HelpPanel()
    {
        Content = new TextBlock { Text = "Help", Margin = new(8) };
    }
}
