// Stand-in for the maker's UI library: the scene upload dialog, a plain window with its title and
// a Close button.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.CloudCollaboration;

public class SceneUploadDialog : DialogWindow
{
    public SceneUploadDialog()
    {
        Title = "Upload scene";
        var close = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Right };
        close.Click += (_, _) => Close();
        Content = new StackPanel
        {
            Margin = new(16),
            Spacing = 12,
            Children = { new TextBlock { Text = "Upload the scene to the cloud for collaboration." }, close },
        };
    }
}
