// Stand-in for the maker's diagnostics library: lets work hold off the program's shutdown.
namespace Eltador;

public interface IShutdownManager
{
    bool CanBeginKeepAliveScope { get; }
    bool IsShutdownRequested { get; }
    CancellationToken ShutdownCancellationToken { get; }

    event EventHandler<EventArgs>? ShutdownRequested;

    IDisposable BeginKeepAliveScope(object? scopeInfo);
    Task RequestShutdownAsync();
}
