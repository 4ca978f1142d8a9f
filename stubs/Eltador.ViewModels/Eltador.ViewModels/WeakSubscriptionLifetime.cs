// Stand-in for the maker's view-model library: a lifetime that ends when disposed.
namespace Eltador.ViewModels;

public sealed class WeakSubscriptionLifetime : IWeakSubscriptionLifetime, IDisposable
{
    public bool IsDisposed { get; private set; }

    public event EventHandler? Disposed;

    public void Dispose()
    {
        if (IsDisposed)
        {
            return;
        }

        IsDisposed = true;
        Disposed?.Invoke(this, EventArgs.Empty);
        Disposed = null;
    }
}
