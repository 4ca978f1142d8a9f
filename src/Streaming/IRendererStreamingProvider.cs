using System.Threading.Tasks;
using SkiaSharp;

namespace Eltador.RendererHost.Streaming;

/// <summary>
/// Contract for driving the renderer's video stream and grabbing one frame from its frame capturer
/// as a SkiaSharp bitmap.
/// </summary>
public interface IRendererStreamingProvider
{
    /// <summary>
    /// Starts the stream in the renderer.
    /// </summary>
    void StartStreaming();

    /// <summary>
    /// Stops streaming in the renderer.
    /// </summary>
    void StopStreaming();

    /// <summary>
    /// Captures a single frame from the renderer's frame capturer.
    /// </summary>
    /// <returns>The captured frame as an SKBitmap.</returns>
    Task<SKBitmap> CaptureSingleFrameAsync();
}
