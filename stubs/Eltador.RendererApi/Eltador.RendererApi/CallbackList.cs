// Stand-in for the renderer API: a thread-safe list of registered callbacks; each registration is removed by disposing it.
namespace Eltador.RendererApi;

internal sealed class CallbackList<T> where T : Delegate
{
    private readonly List<T> _callbacks = [];

    public IDisposable Add(T callback)
    {
        lock (_callbacks)
        {
            _callbacks.Add(callback);
        }

        return new Subscription(() =>
        {
            lock (_callbacks)
            {
                _callbacks.Remove(callback);
            }
        });
    }

    public T[] Snapshot()
    {
        lock (_callbacks)
        {
            return [.. _callbacks];
        }
    }

    public void Clear()
    {
        lock (_callbacks)
        {
            _callbacks.Clear();
        }
    }
}
