// Stand-in for the maker's scene model: the scene updates that are running per renderer instance.
using Eltador.RendererApi;

namespace Eltador.ViewModels;

public partial class Scene
{
    private static readonly Dictionary<IEltadorInstance, int> RunningUpdates = [];

    /// <summary>Raised when an update of a renderer instance starts, with the task that runs it.</summary>
    public static event EventHandler<RendererUpdateEventArgs>? RendererUpdateStarting;

    public static bool IsUpdating(IEltadorInstance instance)
    {
        lock (RunningUpdates)
        {
            return RunningUpdates.ContainsKey(instance);
        }
    }

    /// <summary>Runs an update of the instance, which counts as updating until the task ends.</summary>
    protected static Task<UpdateResult> RunRendererUpdate(object sender, IEltadorInstance instance, Func<Task<UpdateResult>> update)
    {
        lock (RunningUpdates)
        {
            RunningUpdates[instance] = RunningUpdates.GetValueOrDefault(instance) + 1;
        }
        var task = RunAndRelease(instance, update);
        RendererUpdateStarting?.Invoke(sender, new RendererUpdateEventArgs(instance, task));
        return task;
    }

    private static async Task<UpdateResult> RunAndRelease(IEltadorInstance instance, Func<Task<UpdateResult>> update)
    {
        try
        {
            await Task.Yield();
            return await update();
        }
        finally
        {
            lock (RunningUpdates)
            {
                if (--RunningUpdates[instance] == 0)
                {
                    RunningUpdates.Remove(instance);
                }
            }
        }
    }
}
