// Stand-in for the maker's settings library: the current settings and their changes.
namespace Eltador.EltadorSettings;

public interface ISettingsDataProvider
{
    ObservableSettingsData CurrentSettingsData { get; }

    /// <summary>Takes the values of the group's settings that <paramref name="settingsData"/> holds.</summary>
    void LoadSettings(SettingsChangeType changeType, SettingsData settingsData, ISet<Type> settingGroup);

    event EventHandler<SettingsChangedEventArgs>? SettingsDataChanged;
}
