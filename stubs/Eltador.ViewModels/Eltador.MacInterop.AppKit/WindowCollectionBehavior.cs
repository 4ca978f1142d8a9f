// Stand-in for the maker's macOS interop library: NSWindowCollectionBehavior, how a window takes
// part in Spaces and full screen.
namespace Eltador.MacInterop.AppKit;

[Flags]
public enum WindowCollectionBehavior : ulong
{
    Default = 0,
    Managed = 1 << 2,
    FullScreenNone = 1 << 9,
}
