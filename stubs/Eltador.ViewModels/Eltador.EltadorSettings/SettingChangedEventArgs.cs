// Stand-in for the maker's settings library: one setting changed.
namespace Eltador.EltadorSettings;

public class SettingChangedEventArgs(Type settingType, ISingleValueObject setting) : EventArgs
{
    public Type SettingType { get; } = settingType;

    public ISingleValueObject Setting { get; } = setting;
}
