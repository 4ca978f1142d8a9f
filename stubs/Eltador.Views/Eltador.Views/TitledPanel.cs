// Stand-in for the maker's UI library: a plain panel that shows its title; the mode panels below
// are such panels.
using Avalonia.Controls;

namespace Eltador.Views;

public abstract class TitledPanel : UserControl
{
    protected TitledPanel(string title)
    {
        Content = new TextBlock { Text = title, Margin = new(8) };
    }
}
