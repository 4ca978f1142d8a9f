using System;
using System.Globalization;

namespace Eltador.RendererHost;

/// <summary>
/// The arguments the CAD plug-in starts the program with: <c>--port &lt;port&gt;</c>, the loopback
/// port to connect back to, and <c>--restartAttempt &lt;count&gt;</c>, how often the plug-in has
/// restarted the program. A missing argument reads as 0; other arguments are left to their users.
/// </summary>
public sealed record ApplicationArgs(int Port, int RestartAttempt)
{
    public const string PortArgument = "--port";
    public const string RestartAttemptArgument = "--restartAttempt";

    public static ApplicationArgs Parse(string[] args) =>
        new(ReadNumber(args, PortArgument), ReadNumber(args, RestartAttemptArgument));

    private static int ReadNumber(string[] args, string name)
    {
        var index = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
        return index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1], CultureInfo.InvariantCulture) : 0;
    }
}
