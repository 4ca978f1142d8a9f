// Stand-in for the renderer API: the window the renderer's launch diagnostics report on.
namespace Eltador.RendererApi;

public sealed record LaunchDiagnosticsWindowHandleInfo(IntPtr WindowHandle, bool IsMainWindow)
{
    public static LaunchDiagnosticsWindowHandleInfo ForMainWindow(IntPtr? windowHandle) => new(windowHandle ?? IntPtr.Zero, true);
}
