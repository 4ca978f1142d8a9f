// Stand-in for the maker's macOS interop library: an NSRunningApplication. Off macOS there is no
// workspace of running applications: only this process is known, and nothing is activated,
// hidden or terminated.
using System.Diagnostics;

namespace Eltador.MacInterop.AppKit;

public class RunningApplication
{
    private RunningApplication(string? bundleIdentifier)
    {
        BundleIdentifier = bundleIdentifier;
    }

    [Flags]
    public enum ActivationOptions
    {
        ActivateAllWindows = 1,
        ActivateIgnoringOtherApps = 2,
    }

    /// <summary>This process.</summary>
    public static RunningApplication Current { get; } = new(Process.GetCurrentProcess().ProcessName);

    public string? BundleIdentifier { get; }

    public bool IsHidden { get; private set; }

    /// <summary>The application of the process, or null: off macOS no process is a running application.</summary>
    public static RunningApplication? RunningApplicationWithProcessIdentifier(int processId) =>
        processId == Environment.ProcessId && OperatingSystem.IsMacOS() ? Current : null;

    /// <summary>The application an NSRunningApplication pointer names; null for a null pointer.</summary>
    public static RunningApplication? FromPointer(IntPtr pointer) => pointer == IntPtr.Zero ? null : Current;

    public bool ActivateWithOptions(ActivationOptions options)
    {
        IsHidden = false;
        return OperatingSystem.IsMacOS();
    }

    public bool Hide()
    {
        IsHidden = true;
        return OperatingSystem.IsMacOS();
    }

    public bool Terminate() => OperatingSystem.IsMacOS();
}
