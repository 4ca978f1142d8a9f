// Stand-in for the maker's settings library: an observable handle on one setting object.
using System.ComponentModel;

namespace Eltador.EltadorSettings;

public interface ISetting<out TSetting> : INotifyPropertyChanged
{
    TSetting Value { get; }
}
