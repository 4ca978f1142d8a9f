// Stand-in for the maker's UI library: a key pressed in the renderer.
using Avalonia.Input;

namespace Eltador.Views.RendererInput;

public class KeyInputEventArgs(PhysicalKey key) : EventArgs
{
    public PhysicalKey Key { get; } = key;
}
