// Stand-in for the maker's UI library: the visual settings window, listing the current settings.
using Avalonia.Controls;
using Eltador.AvaloniaTheme;
using Eltador.EltadorSettings;

namespace Eltador.Views.Settings.Visual;

public class VisualSettingsWindow : EltadorWindow
{
    public VisualSettingsWindow(ISettingsDataProvider settingsDataProvider)
    {
        Title = "Visual settings";
        Width = 420;
        Height = 520;
        var list = new StackPanel { Margin = new(12) };
        foreach (var (type, setting) in settingsDataProvider.CurrentSettingsData.GetSettingsProjection().SettingsData.Settings)
        {
            list.Children.Add(new TextBlock { Text = $"{type.Name}: {setting.ObjectValue}" });
        }

        Content = new ScrollViewer { Content = list };
    }
}
