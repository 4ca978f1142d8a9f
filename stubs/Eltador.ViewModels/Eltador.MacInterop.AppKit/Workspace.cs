// Stand-in for the maker's macOS interop library: NSWorkspace; off macOS no application owns a
// menu bar.
namespace Eltador.MacInterop.AppKit;

public static class Workspace
{
    public static RunningApplication? MenuBarOwningApplication => OperatingSystem.IsMacOS() ? RunningApplication.Current : null;
}
