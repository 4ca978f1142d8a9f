// Stand-in for the maker's Windows interop: opens a file or link with the system's handler, through
// the process provider.
using System.Diagnostics;
using Eltador.Execution;

namespace Eltador.AvaloniaTheme.WindowsInterop;

public class ShellExecutor(IProcessProvider processProvider)
{
    public void Execute(string fileOrLink) => processProvider.Start(new ProcessStartInfo(fileOrLink) { UseShellExecute = true })?.Dispose();
}
