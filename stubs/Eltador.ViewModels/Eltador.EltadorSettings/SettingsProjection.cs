// Stand-in for the maker's settings library: a copy of some settings taken at one moment.
namespace Eltador.EltadorSettings;

public class SettingsProjection(SettingsData settingsData)
{
    public SettingsData SettingsData { get; } = settingsData;
}
