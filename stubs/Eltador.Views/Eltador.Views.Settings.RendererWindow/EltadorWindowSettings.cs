// Stand-in for the maker's UI library: the renderer window settings window, with the setting that
// keeps the renderer window on top.
using Avalonia.Controls;
using Eltador.AvaloniaTheme;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;

namespace Eltador.Views.Settings.RendererWindow;

public class EltadorWindowSettings : EltadorWindow
{
    public EltadorWindowSettings(ISettingsDataProvider settingsDataProvider)
    {
        Title = "Window settings";
        SizeToContent = SizeToContent.WidthAndHeight;
        var settings = settingsDataProvider.CurrentSettingsData;
        var keepTopmost = new CheckBox { Content = "Keep the renderer window on top", IsChecked = settings.GetValue<KeepEltadorWindowTopmost, bool>() };
        keepTopmost.IsCheckedChanged += (_, _) => settings.SetValue<KeepEltadorWindowTopmost, bool>(keepTopmost.IsChecked == true);
        Content = new StackPanel { Margin = new(12), Children = { keepTopmost } };
    }

    /// <summary>Restores a minimized window and brings it forward.</summary>
    public Task ActivateAndRestoreAsync()
    {
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;

        Activate();
        return Task.CompletedTask;
    }
}
