// Stand-in for the native renderer: one running frame stream.
namespace Eltador.RendererApi;

internal sealed class StreamJob(EltadorStreamingHandle handle, EltadorStreamingFrameCallback callback, nint userData)
{
    public EltadorStreamingHandle Handle { get; } = handle;

    public EltadorStreamingFrameCallback Callback { get; } = callback;

    public nint UserData { get; } = userData;

    public CancellationTokenSource Cancellation { get; } = new();
}
