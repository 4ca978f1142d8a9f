// Stand-in for the maker's UI theme: a modal message window (title, content, button footer). It
// writes its title and text to the standard output when it opens, so a run under Xvfb shows it.
using Avalonia.Controls;
using Avalonia.LogicalTree;

namespace Eltador.AvaloniaTheme;

public class DialogWindow : EltadorWindow
{
    public DialogWindow()
    {
        SizeToContent = SizeToContent.WidthAndHeight;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        var text = this.GetLogicalDescendants().OfType<TextBlock>().Where(t => t.FindLogicalAncestorOfType<Button>() is null).Select(t => t is FlowingText flowing ? flowing.BaseText : t.Text).LastOrDefault(t => !string.IsNullOrEmpty(t));
        Console.WriteLine($"dialog: {Title}: {text}");
    }
}
