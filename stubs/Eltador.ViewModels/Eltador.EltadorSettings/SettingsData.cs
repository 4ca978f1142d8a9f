// Stand-in for the maker's settings library: a snapshot of setting objects by type.
namespace Eltador.EltadorSettings;

public class SettingsData(IReadOnlyDictionary<Type, ISingleValueObject> settings)
{
    public IReadOnlyDictionary<Type, ISingleValueObject> Settings { get; } = settings;

    public bool TryGetValue<TSetting>(out TSetting setting) where TSetting : ISingleValueObject
    {
        if (Settings.TryGetValue(typeof(TSetting), out var found))
        {
            setting = (TSetting)found;
            return true;
        }

        setting = default!;
        return false;
    }
}
