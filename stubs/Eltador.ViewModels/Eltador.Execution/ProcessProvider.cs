// Stand-in for the maker's execution library: starts programs. What the system's handler would
// open (links, documents) is written to the log instead, as this machine has no browser to show it.
using System.Diagnostics;

namespace Eltador.Execution;

public class ProcessProvider(ILogger? logger = null) : IProcessProvider
{
    public Process? Start(ProcessStartInfo startInfo)
    {
        if (startInfo.UseShellExecute)
        {
            logger?.LogInformation($"Open with the system's handler: {startInfo.FileName}");
            return null;
        }

        return Process.Start(startInfo);
    }
}
