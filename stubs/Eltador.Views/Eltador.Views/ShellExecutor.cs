// Stand-in for the maker's UI library: opens a link or file with the system's default handler.
using System.Diagnostics;

namespace Eltador.Views;

public class ShellExecutor
{
    public void Execute(string target)
    {
        using var process = Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
    }
}
