using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost;

public partial class PreInitCommandsCollector
{
    private Task<string[]>? _task;

    /// <summary>
    /// The least time Task takes from its first read; set it before reading Task.
    /// </summary>
    public TimeSpan MinLatency { get; set; }

    /// <summary>
    /// The pre-init commands, collected once on the first read and completing no sooner than
    /// MinLatency after it.
    /// </summary>
    public Task<string[]> Task => LazyInitializer.EnsureInitialized(ref _task, CollectWithMinLatencyAsync);

    private async Task<string[]> CollectWithMinLatencyAsync()
    {
        var minLatency = System.Threading.Tasks.Task.Delay(MinLatency);
        var commands = await CollectPreInitCommandsAsync();
        await minLatency;
        return commands;
    }
}
