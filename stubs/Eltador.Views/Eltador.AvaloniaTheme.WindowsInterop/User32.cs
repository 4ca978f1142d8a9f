// Stand-in for the maker's Windows interop: the user32 functions, structures and constants the
// program calls; only called on Windows.
using System.Runtime.InteropServices;

namespace Eltador.AvaloniaTheme.WindowsInterop;

public static class User32
{
    public static readonly IntPtr SetWindowPos_HWND_TOP = IntPtr.Zero;

    public delegate IntPtr HookProcedure(int code, IntPtr wParam, IntPtr lParam);

    public delegate void WinEventProc(IntPtr hWinEventHook, uint windowEvent, IntPtr hWnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

    public enum GWL
    {
        GWL_STYLE = -16,
        GWL_HWNDPARENT = -8,
        GWLP_HWNDPARENT = GWL_HWNDPARENT,
    }

    [Flags]
    public enum WindowStyles : long
    {
        WS_CHILD = 0x40000000,
        WS_POPUP = 0x80000000,
    }

    public enum CmdShow
    {
        SW_SHOWNA = 8,
    }

    public enum WindowsHookType
    {
        WH_CBT = 5,
    }

    public enum CbtHookAction
    {
        HCBT_ACTIVATE = 5,
        HCBT_CLICKSKIP = 6,
    }

    public static class WindowEvents
    {
        public const uint EVENT_OBJECT_DESTROY = 0x8001;
    }

    [Flags]
    public enum SetWindow_Pos : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOACTIVATE = 0x0010,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEHOOKSTRUCT
    {
        public POINT pt;
        public IntPtr hwnd;
        public uint wHitTestCode;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public uint size;
        public uint time;
    }

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    public static extern IntPtr SetWindowLongPtr(IntPtr hWnd, GWL nIndex, IntPtr dwNewLong);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    public static extern IntPtr GetWindowLongPtr(IntPtr hWnd, GWL nIndex);

    [DllImport("user32.dll")]
    public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    [DllImport("user32.dll")]
    public static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventProc lpfnWinEventProc,
        uint idProcess, uint idThread, uint dwFlags);

    [DllImport("user32.dll")]
    public static extern bool UnhookWinEvent(IntPtr hWinEventHook);

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, CmdShow nCmdShow);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern IntPtr SetActiveWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "SetWindowsHookExW")]
    public static extern IntPtr SetWindowsHookEx(WindowsHookType idHook, HookProcedure lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    public static extern bool UnhookWindowsHookEx(IntPtr hhk);

    /// <summary>Passes a hook event on down the hook chain.</summary>
    public static IntPtr CallNextHookEx(int nCode, IntPtr wParam, IntPtr lParam) => CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindow_Pos uFlags);

    [DllImport("user32.dll")]
    public static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
}
