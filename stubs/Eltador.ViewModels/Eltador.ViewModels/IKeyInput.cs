// Stand-in for the maker's view-model library: a panel that handles keys.
using Avalonia.Input;

namespace Eltador.ViewModels;

public interface IKeyInput
{
    bool TryHandleInput(PhysicalKey key);
}
