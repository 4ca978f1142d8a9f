// Stand-in for the maker's UI library: asks the user to confirm the switch to the live-link
// program.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.Envision;

public class OpenEnvisionDialog : DialogWindow
{
    public OpenEnvisionDialog()
    {
        Title = "Envision Live Link";
        var switchButton = new Button { Content = "Switch to Envision" };
        var cancel = new Button { Content = "Cancel" };
        switchButton.Click += (_, _) =>
        {
            SwitchToEnvision = true;
            Close();
        };
        cancel.Click += (_, _) => Close();
        Content = new StackPanel
        {
            Margin = new(16),
            Spacing = 12,
            Children =
            {
                new TextBlock { Text = "The renderer window closes and Envision continues with the live link." },
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { switchButton, cancel } },
            },
        };
    }

    /// <summary>True once the user confirmed the switch.</summary>
    public bool SwitchToEnvision { get; private set; }
}
