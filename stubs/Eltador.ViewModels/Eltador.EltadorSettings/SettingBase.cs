// Stand-in for the maker's settings library: a typed setting with a default value.
namespace Eltador.EltadorSettings;

public abstract class SettingBase<TValue>(TValue defaultValue) : SingleValueObject<TValue>(defaultValue)
{
    public virtual TValue DefaultValue => defaultValue;
}
