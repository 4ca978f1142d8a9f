// Stand-in for the maker's macOS interop library: an NSWindow, here only the native pointer it
// wraps; its content view wraps the same pointer (no Objective-C runtime is called).
namespace Eltador.MacInterop.AppKit;

public class Window(IntPtr handle) : ObjectiveC.Object(handle)
{
    public static Window FromPointer(IntPtr pointer) => new(pointer);

    public long WindowNumber => (long)Handle;

    public ObjectiveC.Object ContentView => new(Handle);

    /// <summary>Kept here; no native window takes it.</summary>
    public WindowCollectionBehavior CollectionBehavior { get; set; }

    /// <summary>Brings the window to the front; no native window is ordered.</summary>
    public void OrderFrontRegardless()
    {
    }
}
