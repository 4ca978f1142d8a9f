// Stand-in for the Chaos diagnostics library: the levels a Chaos library logs at.
namespace Chaos.Diagnostics;

public enum LogLevel
{
    Verbose,
    Information,
    Warning,
    Error,
    Critical,
    Off,
}
