// Stand-in for the maker's UI library: keys pressed while the embedded renderer has focus, for the
// keys that were subscribed.
using Avalonia.Input;

namespace Eltador.Views.RendererInput;

public class KeyInputHandler
{
    private readonly HashSet<PhysicalKey> _subscribedKeys = [];
    private KeyModifiers _modifiers;

    public event EventHandler<KeyInputEventArgs>? KeyDown;

    /// <summary>Whether NumLock is on, as the renderer last reported it.</summary>
    public bool IsNumLockOn { get; set; } = true;

    public void SubscribeToKey(PhysicalKey key) => _subscribedKeys.Add(key);

    public bool IsNumLockOff() => !IsNumLockOn;

    public KeyModifiers GetModifiers() => _modifiers;

    /// <summary>The renderer reports a key press; subscribed keys raise KeyDown.</summary>
    public void OnRendererKeyDown(PhysicalKey key, KeyModifiers modifiers)
    {
        _modifiers = modifiers;
        if (_subscribedKeys.Contains(key))
        {
            KeyDown?.Invoke(this, new KeyInputEventArgs(key));
        }
    }
}
