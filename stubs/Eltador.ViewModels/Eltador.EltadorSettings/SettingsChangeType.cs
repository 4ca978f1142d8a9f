// Stand-in for the maker's settings library: who changed the settings.
namespace Eltador.EltadorSettings;

public enum SettingsChangeType
{
    SettingsChangedByUser,
}
