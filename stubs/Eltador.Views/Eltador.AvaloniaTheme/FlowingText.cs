// Stand-in for the maker's UI theme: a wrapping text followed by inline items (links, controls).
using Avalonia.Controls;
using Avalonia.Controls.Documents;

namespace Eltador.AvaloniaTheme;

public class FlowingText : TextBlock
{
    private string _baseText = string.Empty;

    public string BaseText
    {
        get => _baseText;
        set
        {
            _baseText = value;
            Inlines!.Insert(0, new Run(value + " "));
        }
    }

    public InlineCollection Items => Inlines!;

    public FlowingText()
    {
        Inlines = [];
    }
}
