// Stand-in for the maker's settings library: the current settings and their changes.
namespace Eltador.EltadorSettings;

public interface ISettingsDataProvider
{
    ObservableSettingsData CurrentSettingsData { get; }

    event EventHandler<SettingsChangedEventArgs>? SettingsDataChanged;
}
