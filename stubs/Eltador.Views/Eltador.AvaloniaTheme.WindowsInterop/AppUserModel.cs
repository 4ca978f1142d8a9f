// Stand-in for the maker's Windows interop (Windows only): the AppUserModelIDs that group windows on
// the taskbar. Off Windows no shell is asked; the ids are only kept.
namespace Eltador.AvaloniaTheme.WindowsInterop;

public static class AppUserModel
{
    private static readonly Dictionary<nint, string> WindowIds = [];

    public static string? CurrentProcessExplicitAppUserModelID { get; set; }

    public static string? GetId(nint windowHandle) => WindowIds.GetValueOrDefault(windowHandle);

    public static void SetId(nint windowHandle, string id) => WindowIds[windowHandle] = id;

    /// <summary>Keeps the window off the taskbar's pinning.</summary>
    public static void DisablePinning(nint windowHandle) => WindowIds.Remove(windowHandle);
}
