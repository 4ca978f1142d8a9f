// Stand-in for the maker's settings library: the live settings. A setting object is made the first
// time its type is asked for and starts at its default value.
namespace Eltador.EltadorSettings;

public class ObservableSettingsData : SettingsData
{
    private readonly Dictionary<Type, ISingleValueObject> _settings;

    public ObservableSettingsData()
        : this(new Dictionary<Type, ISingleValueObject>())
    {
    }

    private ObservableSettingsData(Dictionary<Type, ISingleValueObject> settings)
        : base(settings)
    {
        _settings = settings;
    }

    public event EventHandler<SettingChangedEventArgs>? SettingChanged;

    public ISetting<TSetting> GetSetting<TSetting>() where TSetting : ISingleValueObject, new() =>
        new Setting.Observable.ObservableSetting<TSetting>((TSetting)GetSettingByType(typeof(TSetting)));

    public TValue GetValue<TSetting, TValue>() where TSetting : SettingBase<TValue>, new() =>
        ((TSetting)GetSettingByType(typeof(TSetting))).Value;

    public void SetValue<TSetting, TValue>(TValue value) where TSetting : SettingBase<TValue>, new() =>
        ((TSetting)GetSettingByType(typeof(TSetting))).Value = value;

    public bool HasExplicitValue<TSetting>() where TSetting : ISingleValueObject, new() =>
        GetSettingByType(typeof(TSetting)).HasExplicitValue;

    public ISingleValueObject GetSettingByType(Type settingType)
    {
        lock (_settings)
        {
            if (!_settings.TryGetValue(settingType, out var setting))
            {
                setting = (ISingleValueObject)Activator.CreateInstance(settingType)!;
                setting.PropertyChanged += (_, _) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(settingType, setting));
                _settings[settingType] = setting;
            }

            return setting;
        }
    }

    public IDictionary<Type, ISingleValueObject> GetAllSettings(ISet<Type> settingGroup) =>
        settingGroup.ToDictionary(type => type, GetSettingByType);

    /// <summary>Copies the settings of the group (every setting made so far when null).</summary>
    public override SettingsProjection GetSettingsProjection(ISet<Type>? settingGroup = null)
    {
        IEnumerable<Type> types;
        lock (_settings)
        {
            types = settingGroup ?? _settings.Keys.ToHashSet();
        }

        var copies = new Dictionary<Type, ISingleValueObject>();
        foreach (var type in types)
        {
            var copy = (ISingleValueObject)Activator.CreateInstance(type)!;
            var setting = GetSettingByType(type);
            if (setting.HasExplicitValue)
            {
                copy.ObjectValue = setting.ObjectValue;
            }

            copies[type] = copy;
        }

        return new SettingsProjection(new SettingsData(copies));
    }
}
