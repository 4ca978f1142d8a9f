// Stand-in for the maker's settings library: a typed setting with a default value; a value set
// through the property counts as explicitly chosen.
namespace Eltador.EltadorSettings;

public abstract class SettingBase<TValue>(TValue defaultValue) : ObservableObject, ISingleValueObject
{
    private TValue _value = defaultValue;

    public virtual TValue DefaultValue => defaultValue;

    public bool HasExplicitValue { get; private set; }

    public TValue Value
    {
        get => _value;
        set
        {
            HasExplicitValue = true;
            SetProperty(ref _value, value);
        }
    }

    object? ISingleValueObject.ObjectValue
    {
        get => Value;
        set => Value = (TValue)value!;
    }
}
