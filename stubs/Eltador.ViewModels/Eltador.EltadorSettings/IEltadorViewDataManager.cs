// Stand-in for the maker's settings library: what the program stores with each host view.
using Eltador.Cad.Views;

namespace Eltador.EltadorSettings;

public interface IEltadorViewDataManager
{
    bool TryGetSunPosition(ICadView view, out ViewSunPosition sunPosition);
    bool TryGetLinkedSettingsName(ICadView view, out string presetName);
    bool TryGetLinkedLightPreset(ICadView view, out LightPresetReference presetReference);
    bool TryGetLinkedSettings(ICadView view, out SettingsData? settingsData);
    bool IsFavoriteView(ICadView view);
}
