// Stand-in for the maker's settings library: writes a settings projection as JSON, each setting's
// value under its type name.
using Newtonsoft.Json;

namespace Eltador.EltadorSettings;

public class SettingsSerializer
{
    public string Serialize(SettingsProjection projection) =>
        JsonConvert.SerializeObject(projection.SettingsData.Settings.ToDictionary(s => s.Key.Name, s => s.Value.ObjectValue));
}
