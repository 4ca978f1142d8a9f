// Stand-in for the maker's settings library: a setting object holding one typed value; a value set
// through the property counts as explicitly chosen.
namespace Eltador.EltadorSettings;

public abstract class SingleValueObject<TValue>(TValue value) : ObservableObject, ISingleValueObject, IRendererSetting
{
    private TValue _value = value;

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

    public Type SettingType => GetType();

    /// <summary>A new setting of this type holding this value (the type needs a parameterless constructor).</summary>
    public IRendererSetting ToImmutableSetting()
    {
        var copy = (SingleValueObject<TValue>)Activator.CreateInstance(GetType())!;
        copy.Value = Value;
        return copy;
    }
}
