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
}
