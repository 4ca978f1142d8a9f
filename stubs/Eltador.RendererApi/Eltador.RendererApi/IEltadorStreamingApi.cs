// Stand-in for the renderer API: the frame streaming API of a running renderer.
namespace Eltador.RendererApi;

public interface IEltadorStreamingApi
{
    /// <summary>
    /// Starts delivering frames to <paramref name="callback"/> until <see cref="StopStreaming"/>.
    /// </summary>
    EltadorResult StartStreaming(EltadorStreamingConfig config, EltadorStreamingFrameCallback callback, nint userData, ref EltadorStreamingHandle handle);

    EltadorResult StopStreaming(EltadorStreamingHandle handle);

    /// <summary>
    /// Delivers one frame to <paramref name="callback"/> on another thread; the frame memory is
    /// valid only during the callback.
    /// </summary>
    EltadorResult GetSingleFrame(EltadorSingleFrameConfig config, EltadorStreamingFrameCallback callback, nint userData);
}
