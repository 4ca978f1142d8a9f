// Stand-in for the maker's settings library: settings to JSON and back, keyed by setting type.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Eltador.EltadorSettings;

public class SettingsSerializer
{
    /// <summary>Each setting's chosen value, or null where it keeps its default.</summary>
    public JsonObject SerializeToJsonObject(IReadOnlyDictionary<Type, ISingleValueObject> settings)
    {
        var json = new JsonObject();
        foreach (var (type, setting) in settings)
        {
            json[type.AssemblyQualifiedName!] = setting.HasExplicitValue ? JsonSerializer.SerializeToNode(setting.ObjectValue) : null;
        }

        return json;
    }

    public SettingsData Deserialize(JsonObject json)
    {
        var settings = new Dictionary<Type, ISingleValueObject>();
        foreach (var (name, value) in json)
        {
            var type = Type.GetType(name, throwOnError: true)!;
            var setting = (ISingleValueObject)Activator.CreateInstance(type)!;
            if (value is not null)
            {
                var valueType = type.BaseType!.GetGenericArguments()[0];
                setting.ObjectValue = value.Deserialize(valueType);
            }

            settings[type] = setting;
        }

        return new SettingsData(settings);
    }

    /// <summary>The projection's settings as one JSON object, each value under its type name.</summary>
    public string Serialize(SettingsProjection projection) =>
        JsonSerializer.Serialize(projection.SettingsData.Settings.ToDictionary(s => s.Key.Name, s => s.Value.ObjectValue));
}
