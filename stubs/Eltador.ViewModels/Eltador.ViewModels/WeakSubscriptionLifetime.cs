// Stand-in for the maker's view-model library: a lifetime that terminates when disposed.
namespace Eltador.ViewModels;

public sealed class WeakSubscriptionLifetime : IWeakSubscriptionLifetime, IDisposable
{
    public event EventHandler? Terminated;

    public void Dispose()
    {
        var terminated = Terminated;
        Terminated = null;
        terminated?.Invoke(this, EventArgs.Empty);
    }
}
