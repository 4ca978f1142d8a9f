// Stand-in for the maker's macOS interop library: NSUserDefaults; Stage Manager exists on macOS
// only.
namespace Eltador.MacInterop.Foundation;

public static class UserDefaults
{
    public static bool IsStageManagerEnabled() => false;
}
