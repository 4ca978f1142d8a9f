// Stand-in for the maker's settings library: holds the settings in memory and reports each change.
namespace Eltador.EltadorSettings;

public class SettingsDataProvider : ISettingsDataProvider
{
    public SettingsDataProvider()
    {
        CurrentSettingsData.SettingChanged += (_, e) =>
            SettingsDataChanged?.Invoke(this, new SettingsChangedEventArgs([e.SettingType]));
    }

    public ObservableSettingsData CurrentSettingsData { get; } = new();

    public event EventHandler<SettingsChangedEventArgs>? SettingsDataChanged;

    public void LoadSettings(SettingsChangeType changeType, SettingsData settingsData, ISet<Type> settingGroup)
    {
        foreach (var type in settingGroup)
        {
            if (settingsData.Settings.TryGetValue(type, out var setting))
            {
                CurrentSettingsData.GetSettingByType(type).ObjectValue = setting.ObjectValue;
            }
        }
    }
}
