// Stand-in for the maker's settings library: the ISetting handle ObservableSettingsData hands out;
// it passes on the setting's own change notifications.
using System.ComponentModel;

namespace Eltador.EltadorSettings.Setting.Observable;

public sealed class ObservableSetting<TSetting>(TSetting setting) : ISetting<TSetting> where TSetting : ISingleValueObject
{
    public TSetting Value { get; } = setting;

    public event PropertyChangedEventHandler? PropertyChanged
    {
        add => Value.PropertyChanged += value;
        remove => Value.PropertyChanged -= value;
    }
}
