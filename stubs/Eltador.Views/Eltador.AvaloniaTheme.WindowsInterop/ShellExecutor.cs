// Stand-in for the maker's Windows interop: opens a file or link with the system's handler.
using System.Diagnostics;

namespace Eltador.AvaloniaTheme.WindowsInterop;

public class ShellExecutor
{
    public void Execute(string fileOrLink) => Process.Start(new ProcessStartInfo(fileOrLink) { UseShellExecute = true })?.Dispose();
}
