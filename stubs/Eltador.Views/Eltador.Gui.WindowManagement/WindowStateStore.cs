// Stand-in for the maker's window management: remembers each window kind's last position and size.
using Avalonia;

namespace Eltador.Gui.WindowManagement;

public class WindowStateStore
{
    private readonly Dictionary<string, (PixelPoint Position, Size Size)> _states = new();

    public bool TryGet(string key, out PixelPoint position, out Size size)
    {
        var found = _states.TryGetValue(key, out var state);
        (position, size) = state;
        return found;
    }

    public void Store(string key, PixelPoint position, Size size) => _states[key] = (position, size);
}
