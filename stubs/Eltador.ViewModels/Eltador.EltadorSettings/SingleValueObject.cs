// Stand-in for the maker's settings library: a setting object holding one typed value; a value set
// through the property counts as explicitly chosen.
namespace Eltador.EltadorSettings;

public abstract class SingleValueObject<TValue>(TValue value) : ObservableObject, ISingleValueObject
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
}
