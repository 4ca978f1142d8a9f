// Stand-in for the maker's UI library: the general settings window, listing the current value of
// each general setting.
using Eltador.EltadorSettings;

namespace Eltador.Views.GeneralSettings;

public class GeneralSettingsWindow : TextWindow
{
    public GeneralSettingsWindow(ISettingsDataProvider settingsDataProvider) : base("General settings")
    {
        var settings = settingsDataProvider.CurrentSettingsData.GetAllSettings(SettingsGroups.General);
        foreach (var (type, setting) in settings.OrderBy(s => s.Key.Name))
        {
            AddLine($"{type.Name}: {setting.ObjectValue}");
        }
    }
}
