// Stand-in for the maker's view-model library: a lifetime that subscriptions can be tied to.
namespace Eltador.ViewModels;

public interface IWeakSubscriptionLifetime
{
    bool IsDisposed { get; }

    event EventHandler? Disposed;
}
