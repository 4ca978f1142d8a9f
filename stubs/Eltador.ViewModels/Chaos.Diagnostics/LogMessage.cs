// Stand-in for the Chaos diagnostics library: one message a Chaos library logs.
namespace Chaos.Diagnostics;

public readonly record struct LogMessage(LogLevel LogLevel, string? Message, Exception? Exception = null);
