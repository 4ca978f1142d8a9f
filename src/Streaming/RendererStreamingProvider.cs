/*
 * Pulls RGBA frames from the renderer's streaming API in two ways: a continuous stream, started
 * and stopped around one stored handle, or a single frame returned as a task. Each call opens its
 * own API scope and throws EltadorRendererException when the streaming API is missing or a call
 * fails. Frames arrive in the static OnFrameCaptured callback. It recovers a pinned
 * TaskCompletionSource from the user data, turns the frame into a vertically flipped, immutable
 * SKBitmap and completes the task.
 */
#nullable enable

using System.Runtime.InteropServices;
using Eltador.Renderer;
using Eltador.RendererApi;
using SkiaSharp;

namespace Eltador.RendererHost.Streaming;

public class RendererStreamingProvider(IEltadorInstance instance) : IRendererStreamingProvider
{
    private EltadorStreamingHandle? _streamingHandle;

    public void StartStreaming()
    {
        // A non-null handle means streaming is already running, so a repeated start does nothing.
        if (_streamingHandle is not null) return;

        using var apiScope = instance.BeginApiScope();

        if (!apiScope.TryGetStreamingApi(out var streamingApi))
        {
            throw new EltadorRendererException(EltadorResult.ErrApiNotAvailable, "Streaming API not available.");
        }

        var config = new EltadorStreamingConfig
        {
            Mode = EltadorStreamingMode.Realtime,
            OutputFormat = EltadorStreamingOutputFormat.Rgba,
            Transport = EltadorStreamingTransport.CInterop,
        };

        EltadorStreamingHandle streamingHandle = default;
        // Passes 0 as user data, so frames from this stream return at the first check in
        // OnFrameCaptured.
        var result = streamingApi.StartStreaming(config, OnFrameCaptured, 0, ref streamingHandle);

        if (result is not EltadorResult.Ok)
        {
            throw new EltadorRendererException(result, "Failed to start streaming.");
        }

        // The handle is stored only after success; on failure it stays null and a later start can
        // try again.
        _streamingHandle = streamingHandle;
    }

    public void StopStreaming()
    {
        if (_streamingHandle is not {} streamingHandle) return;

        using var apiScope = instance.BeginApiScope();

        if (!apiScope.TryGetStreamingApi(out var streamingApi))
        {
            throw new EltadorRendererException(EltadorResult.ErrApiNotAvailable, "Streaming API not available.");
        }

        var result = streamingApi.StopStreaming(streamingHandle);

        if (result is not EltadorResult.Ok)
        {
            throw new EltadorRendererException(result, "Failed to stop streaming.");
        }

        // The handle is cleared only when stop succeeds; a failed stop throws and keeps the handle
        // for another attempt.
        _streamingHandle = null;
    }

    public Task<SKBitmap> CaptureSingleFrameAsync()
    {
        using var apiScope = instance.BeginApiScope();

        if (!apiScope.TryGetStreamingApi(out var streamingApi))
        {
            throw new EltadorRendererException(EltadorResult.ErrApiNotAvailable, "Streaming API not available.");
        }

        var config = new EltadorSingleFrameConfig
        {
            Mode = EltadorStreamingMode.Realtime,
            OutputFormat = EltadorStreamingOutputFormat.Rgba,
            Transport = EltadorStreamingTransport.CInterop,
        };

        var tcs = new TaskCompletionSource<SKBitmap>();
        // The GCHandle keeps the completion source reachable while only its pointer passes through
        // native code. It is freed here on failure, and otherwise by the callback.
        var gcHandle = GCHandle.Alloc(tcs);
        
        var result = streamingApi.GetSingleFrame(config, OnFrameCaptured, GCHandle.ToIntPtr(gcHandle));

        if (result is not EltadorResult.Ok)
        {
            gcHandle.Free();
            throw new EltadorRendererException(result, "Failed to capture frame.");
        }
        
        return tcs.Task;
    }

    private static SKBitmap CreateFrameBitmap(in EltadorStreamingFrameMetadata metadata, in EltadorStreamingFrame frame)
    {
        using var originalBitmap = new SKBitmap((int) metadata.Width, (int) metadata.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        // The frame data is read as premultiplied RGBA at the metadata's width and height; this
        // bitmap is disposed once it has been drawn.
        originalBitmap.SetPixels(frame.FrameData);
        
        // Right now it seems the frame data we get is upside down - lets flip it
        
        var flippedBitmap = new SKBitmap(originalBitmap.Info);
        using (var canvas = new SKCanvas(flippedBitmap))
        {
            // Translating and then scaling by -1 maps source row y to height minus y. With height
            // 1080, row 0 lands at the bottom edge, so the image is flipped top to bottom.
            canvas.Translate(0, originalBitmap.Height);
            canvas.Scale(1, -1);
            
            canvas.DrawBitmap(originalBitmap, 0, 0);
        }

        // Set immutable so we can share it safely with any avalonia bits and pieces
        flippedBitmap.SetImmutable();
        return flippedBitmap;
    }

    private static void OnFrameCaptured(EltadorStreamingHandle handle, in EltadorStreamingFrameMetadata metadata,
        in EltadorStreamingFrame frame, nint userData)
    {
        if (userData == 0) return;

        var gcHandle = GCHandle.FromIntPtr(userData);
        
        // Single frame callback simply sets result
        if (gcHandle.IsAllocated)
        {
            var tcs = (TaskCompletionSource<SKBitmap>) gcHandle.Target!;
            tcs.SetResult(CreateFrameBitmap(metadata, frame));
            gcHandle.Free();
        }
    }
}
