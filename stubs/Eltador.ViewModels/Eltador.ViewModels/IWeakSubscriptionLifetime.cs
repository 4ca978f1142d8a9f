// Stand-in for the maker's view-model library: a lifetime that weak subscriptions can be tied to;
// when it terminates, the subscriptions owned by it end.
namespace Eltador.ViewModels;

public interface IWeakSubscriptionLifetime
{
    event EventHandler? Terminated;
}
