// Stand-in for the CAD link library: a CAD request whose handlers hand back the work CAD waits for.
namespace Eltador.Cad;

public class AsyncEventArgs : EventArgs
{
    private readonly List<Task> _awaitedTasks = [];

    /// <summary>CAD's request completes only when this task does (and fails if it fails).</summary>
    public void AddAwaitedTask(Task task)
    {
        lock (_awaitedTasks)
        {
            _awaitedTasks.Add(task);
        }
    }

    /// <summary>Completes when every task the handlers added has completed.</summary>
    public Task WhenAllAwaitedAsync()
    {
        lock (_awaitedTasks)
        {
            return Task.WhenAll(_awaitedTasks.ToArray());
        }
    }
}
