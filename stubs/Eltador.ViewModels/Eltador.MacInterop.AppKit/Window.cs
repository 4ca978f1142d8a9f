// Stand-in for the maker's macOS interop library: an NSWindow; off macOS there is none.
namespace Eltador.MacInterop.AppKit;

public class Window
{
    private Window(long windowNumber) => WindowNumber = windowNumber;

    public long WindowNumber { get; }

    public static Window? FromPointer(IntPtr pointer) => OperatingSystem.IsMacOS() && pointer != IntPtr.Zero ? new Window((long)pointer) : null;
}
