// Stand-in for the maker's settings library: named visual presets. Activating a preset copies its
// stored values into the current settings; a preset not stored yet is made from them.
namespace Eltador.EltadorSettings;

public class VisualSettingsManager(ISettingsDataProvider settingsDataProvider)
{
    private readonly Dictionary<string, SettingsData> _presets = new();

    public string? ActivePresetName { get; private set; }

    /// <summary>The stored settings of the preset of that name; false when no such preset is kept.</summary>
    public bool TryGetPresetSettings(string presetName, out SettingsData? settings) => _presets.TryGetValue(presetName, out settings);

    public Task SetActivePresetByNameAsync(string presetName)
    {
        var settings = settingsDataProvider.CurrentSettingsData;
        if (_presets.TryGetValue(presetName, out var preset))
        {
            foreach (var (type, stored) in preset.Settings)
            {
                if (stored.HasExplicitValue)
                {
                    settings.GetSettingByType(type).ObjectValue = stored.ObjectValue;
                }
            }
        }
        else
        {
            _presets[presetName] = settings.GetSettingsProjection(SettingsGroups.Visual).SettingsData;
        }

        ActivePresetName = presetName;
        return Task.CompletedTask;
    }

    /// <summary>Stores the current visual settings as the active preset (nothing when none is active).</summary>
    public Task SaveVisualSettingsIntoActivePresetAsync()
    {
        if (ActivePresetName is not null)
        {
            _presets[ActivePresetName] = settingsDataProvider.CurrentSettingsData.GetSettingsProjection(SettingsGroups.Visual).SettingsData;
        }

        return Task.CompletedTask;
    }
}
