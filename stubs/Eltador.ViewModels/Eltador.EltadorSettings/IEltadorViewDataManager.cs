// Stand-in for the maker's settings library: what the program stores with each host view.
using Eltador.Cad.Views;

namespace Eltador.EltadorSettings;

public interface IEltadorViewDataManager
{
    bool TryGetSunPosition(ICadView view, out ViewSunPosition sunPosition);
    bool TryGetLinkedSettingsName(ICadView view, out string presetName);
    bool TryGetLinkedLightPreset(ICadView view, out LightPresetReference presetReference);

    /// <summary>The settings preset linked to the view; a host that links none keeps this.</summary>
    bool TryGetLinkedSettings(ICadView view, out SettingsData? settingsData)
    {
        settingsData = null;
        return false;
    }

    /// <summary>Whether the user marked the view as a favourite; a host without favourites keeps this.</summary>
    bool IsFavoriteView(ICadView view) => false;
}
