// Stand-in for the maker's sound library: whether sound is rendered for the room.
using System.ComponentModel;

namespace Eltador.ViewModels.Auralization;

public interface IAuralizationLogic : INotifyPropertyChanged
{
    bool IsAuralizationSupported { get; }
    bool IsAuralizationEnabled { get; set; }
}
