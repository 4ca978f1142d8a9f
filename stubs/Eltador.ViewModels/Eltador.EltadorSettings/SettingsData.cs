// Stand-in for the maker's settings library: a snapshot of setting objects by type.
namespace Eltador.EltadorSettings;

public class SettingsData(IReadOnlyDictionary<Type, ISingleValueObject> settings)
{
    public IReadOnlyDictionary<Type, ISingleValueObject> Settings { get; } = settings;

    public IReadOnlyDictionary<Type, ISingleValueObject> AllData => Settings;

    public bool TryGetValue<TSetting>(out TSetting setting) where TSetting : ISingleValueObject
    {
        if (Settings.TryGetValue(typeof(TSetting), out var found))
        {
            setting = (TSetting)found;
            return true;
        }

        // A setting not held comes out at its default value.
        setting = Activator.CreateInstance<TSetting>();
        return false;
    }

    /// <summary>Copies the settings of the group (every setting held when null); missing ones at their defaults.</summary>
    public virtual SettingsProjection GetSettingsProjection(ISet<Type>? settingGroup = null)
    {
        var copies = new Dictionary<Type, ISingleValueObject>();
        foreach (var type in settingGroup ?? Settings.Keys.ToHashSet())
        {
            var copy = (ISingleValueObject)Activator.CreateInstance(type)!;
            if (Settings.TryGetValue(type, out var setting) && setting.HasExplicitValue)
            {
                copy.ObjectValue = setting.ObjectValue;
            }

            copies[type] = copy;
        }

        return new SettingsProjection(new SettingsData(copies));
    }
}
