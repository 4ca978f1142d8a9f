// Stand-in for the maker's UI library: the base of the plain windows that stand for the maker's
// windows here: a title and lines of text, with content below.
using Avalonia.Controls;
using Eltador.AvaloniaTheme;

namespace Eltador.Views;

public class TextWindow : EltadorWindow
{
    protected TextWindow(string title)
    {
        Title = title;
        Width = 480;
        SizeToContent = SizeToContent.Height;
        Lines = new StackPanel { Margin = new(16), Spacing = 8 };
        Content = new ScrollViewer { Content = Lines, MaxHeight = 640 };
    }

    protected StackPanel Lines { get; }

    protected TextBlock AddLine(string text)
    {
        var line = new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        Lines.Children.Add(line);
        return line;
    }
}
