// Stand-in for the maker's UI library: the base of the plain windows that stand for the maker's
// windows here: a title and lines of text, with content below. Each window also writes its title
// and lines to the standard output when it opens (and each line added later), so a run under Xvfb
// shows what it would show.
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
        if (IsVisible)
        {
            Console.WriteLine($"window: {Title}: {text}");
        }

        return line;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        Console.WriteLine($"window: {Title}");
        foreach (var line in Lines.Children.OfType<TextBlock>())
        {
            Console.WriteLine($"window: {Title}: {line.Text}");
        }
    }
}
