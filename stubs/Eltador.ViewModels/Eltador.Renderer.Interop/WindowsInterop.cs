// Stand-in for the renderer's interop library: the Windows calls the program makes; called on
// Windows only.
using System.Runtime.InteropServices;

namespace Eltador.Renderer.Interop;

public static class WindowsInterop
{
    public static class User32
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
