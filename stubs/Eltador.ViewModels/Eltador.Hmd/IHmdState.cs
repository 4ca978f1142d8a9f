// Stand-in for the maker's headset library: whether the headset is in use.
using System.ComponentModel;

namespace Eltador.Hmd;

public interface IHmdState : INotifyPropertyChanged
{
    bool IsEnabled { get; set; }
}
