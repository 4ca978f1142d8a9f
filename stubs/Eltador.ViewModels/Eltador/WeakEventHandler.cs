// Stand-in for the maker's core library: event handlers that do not keep their owner alive. The
// owner holds the handler; the event source holds only a weak reference to it and unsubscribes
// once the owner is gone, or, for an owner that is a subscription lifetime, once it terminates.
using System.Runtime.CompilerServices;
using Eltador.ViewModels;

namespace Eltador;

public static class WeakEventHandler
{
    private static readonly ConditionalWeakTable<object, List<Delegate>> Handlers = new();

    /// <summary>Raised when unsubscribing a handler whose owner was collected fails.</summary>
    public static event UnhandledExceptionEventHandler? FinalizerUnsubscribeException;

    public static EventHandler<TArgs> Build<TArgs>(EventHandler<TArgs> handler, object owner, Action<EventHandler<TArgs>> unsubscribe)
    {
        var weakHandler = Keep(handler, owner);
        EventHandler<TArgs>? proxy = null;
        EndWith(owner, handler, () => unsubscribe(proxy!));
        proxy = (sender, args) =>
        {
            if (weakHandler.TryGetTarget(out var target))
            {
                ((EventHandler<TArgs>)target)(sender, args);
            }
            else
            {
                Unsubscribe(() => unsubscribe(proxy!));
            }
        };
        return proxy;
    }

    public static EventHandler Build(EventHandler handler, object owner, Action<EventHandler> unsubscribe)
    {
        var weakHandler = Keep(handler, owner);
        EventHandler? proxy = null;
        EndWith(owner, handler, () => unsubscribe(proxy!));
        proxy = (sender, args) =>
        {
            if (weakHandler.TryGetTarget(out var target))
            {
                ((EventHandler)target)(sender, args);
            }
            else
            {
                Unsubscribe(() => unsubscribe(proxy!));
            }
        };
        return proxy;
    }

    private static WeakReference<Delegate> Keep(Delegate handler, object owner)
    {
        var list = Handlers.GetOrCreateValue(owner);
        lock (list)
        {
            list.Add(handler);
        }

        return new WeakReference<Delegate>(handler);
    }

    private static void EndWith(object owner, Delegate handler, Action unsubscribe)
    {
        if (owner is IWeakSubscriptionLifetime lifetime)
        {
            lifetime.Terminated += (_, _) =>
            {
                if (Handlers.TryGetValue(owner, out var list))
                {
                    lock (list)
                    {
                        list.Remove(handler);
                    }
                }

                Unsubscribe(unsubscribe);
            };
        }
    }

    private static void Unsubscribe(Action unsubscribe)
    {
        try
        {
            unsubscribe();
        }
        catch (Exception e)
        {
            FinalizerUnsubscribeException?.Invoke(null, new UnhandledExceptionEventArgs(e, false));
        }
    }
}
