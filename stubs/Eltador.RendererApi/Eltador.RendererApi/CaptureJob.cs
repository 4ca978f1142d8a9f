// Stand-in for the native renderer: one running capture; disposing it waits until the capture has ended.
namespace Eltador.RendererApi;

internal sealed class CaptureJob : IDisposable
{
    private static readonly TimeSpan s_stopTimeout = TimeSpan.FromSeconds(30);
    private readonly ManualResetEventSlim _done = new();

    public CancellationTokenSource Cancellation { get; } = new();

    public Thread? WorkerThread { get; set; }

    public void MarkDone() => _done.Set();

    /// <summary>
    /// Waits (up to 30 s) for the capture to end; on the capture's own thread it returns at once.
    /// </summary>
    public void Dispose()
    {
        if (Thread.CurrentThread != WorkerThread)
        {
            _done.Wait(s_stopTimeout);
        }
    }
}
