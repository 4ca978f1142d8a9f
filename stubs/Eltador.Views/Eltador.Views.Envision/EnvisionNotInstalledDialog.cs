// Stand-in for the maker's UI library: tells the user that the live-link program is not installed.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.Envision;

public class EnvisionNotInstalledDialog : DialogWindow
{
    public EnvisionNotInstalledDialog()
    {
        Title = "Envision Live Link";
        var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right };
        ok.Click += (_, _) => Close();
        Content = new StackPanel
        {
            Margin = new(16),
            Spacing = 12,
            Children = { new TextBlock { Text = "Envision is not installed on this computer." }, ok },
        };
    }
}
