// Stand-in for the native renderer: frame streaming and single frames of a running renderer, as RGBA in unmanaged memory (part of StandInRenderer).
using System.Runtime.InteropServices;

namespace Eltador.RendererApi;

internal sealed partial class StandInRenderer
{
    private static readonly (int Width, int Height) s_defaultStreamSize = (640, 360);
    private static readonly TimeSpan s_streamFrameInterval = TimeSpan.FromMilliseconds(100);

    private readonly Dictionary<nint, StreamJob> _streams = [];
    private long _lastStreamId;

    public EltadorResult StartStreaming(EltadorStreamingConfig config, EltadorStreamingFrameCallback callback, nint userData, ref EltadorStreamingHandle handle)
    {
        if (callback is null || !IsSupported(config.Mode, config.OutputFormat, config.Transport))
        {
            return EltadorResult.InvalidArgument;
        }

        StreamJob job;
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            job = new StreamJob(new EltadorStreamingHandle((nint)(++_lastStreamId)), callback, userData);
            _streams[job.Handle.Value] = job;
        }

        handle = job.Handle;
        Log(RendererLogLevel.Info, $"Streaming {job.Handle.Value} started");
        _ = Task.Run(() => RunStreamAsync(job));
        return EltadorResult.Ok;
    }

    public EltadorResult StopStreaming(EltadorStreamingHandle handle)
    {
        StreamJob? job;
        lock (_lock)
        {
            if (!_streams.Remove(handle.Value, out job))
            {
                return _isAlive ? EltadorResult.InvalidArgument : EltadorResult.NotRunning;
            }
        }

        job.Cancellation.Cancel();
        Log(RendererLogLevel.Info, $"Streaming {handle.Value} stopped");
        return EltadorResult.Ok;
    }

    public EltadorResult GetSingleFrame(EltadorSingleFrameConfig config, EltadorStreamingFrameCallback callback, nint userData)
    {
        if (callback is null || !IsSupported(config.Mode, config.OutputFormat, config.Transport))
        {
            return EltadorResult.InvalidArgument;
        }

        if (!_isAlive)
        {
            return EltadorResult.NotRunning;
        }

        SceneSnapshot scene = TakeSnapshot(transparentSky: false);
        (int width, int height) = GetCaptureSize(s_defaultStreamSize);
        _ = Task.Run(() => DeliverFrame(default, scene, width, height, callback, userData));
        return EltadorResult.Ok;
    }

    private async Task RunStreamAsync(StreamJob job)
    {
        CancellationToken cancellation = job.Cancellation.Token;
        while (!cancellation.IsCancellationRequested)
        {
            // A minimized renderer draws nothing.
            if (!_isMinimized)
            {
                (int width, int height) = GetCaptureSize(s_defaultStreamSize);
                DeliverFrame(job.Handle, TakeSnapshot(transparentSky: false), width, height, job.Callback, job.UserData);
            }

            try
            {
                await Task.Delay(s_streamFrameInterval, cancellation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Draws the frame into unmanaged memory, rows bottom-up as the renderer's frame buffer holds
    /// them, calls <paramref name="callback"/> and frees the memory after it returns.
    /// </summary>
    private void DeliverFrame(EltadorStreamingHandle handle, SceneSnapshot scene, int width, int height, EltadorStreamingFrameCallback callback, nint userData)
    {
        RasterImage image = ScenePainter.Paint(scene, SceneLayer.Color, width, height);
        nint memory = Marshal.AllocHGlobal(image.Pixels.Length);
        try
        {
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(image.Pixels, (height - 1 - y) * image.RowBytes, memory + y * image.RowBytes, image.RowBytes);
            }

            var metadata = new EltadorStreamingFrameMetadata { Width = (uint)width, Height = (uint)height };
            var frame = new EltadorStreamingFrame { FrameData = memory };
            callback(handle, in metadata, in frame, userData);
        }
        catch (Exception e)
        {
            Log(RendererLogLevel.Error, $"Frame delivery failed: {e}");
        }
        finally
        {
            Marshal.FreeHGlobal(memory);
        }
    }

    private static bool IsSupported(EltadorStreamingMode mode, EltadorStreamingOutputFormat format, EltadorStreamingTransport transport) =>
        Enum.IsDefined(mode) && Enum.IsDefined(format) && Enum.IsDefined(transport);
}
