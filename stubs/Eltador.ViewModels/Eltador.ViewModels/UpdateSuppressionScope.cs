// Stand-in for the maker's scene model: a held-off span of scene updates; ends once when disposed.
namespace Eltador.ViewModels;

internal sealed class UpdateSuppressionScope(SemaphoreSlim suppression) : IDisposable
{
    private int _disposed;

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 0)
        {
            suppression.Release();
        }
    }
}
