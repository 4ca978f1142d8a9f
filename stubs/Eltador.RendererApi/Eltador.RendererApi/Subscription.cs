// Stand-in for the renderer API: a registration handle that runs its release action once when disposed.
namespace Eltador.RendererApi;

internal sealed class Subscription : IDisposable
{
    private Action? _release;

    public Subscription(Action? release)
    {
        _release = release;
    }

    public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
}
