// Stand-in for the Chaos diagnostics library: where a Chaos library sends its log messages.
namespace Chaos.Diagnostics;

public interface ILogSource
{
    string Name { get; }

    bool IsEnabled(LogLevel logLevel);

    void Log(in LogMessage message);
}
