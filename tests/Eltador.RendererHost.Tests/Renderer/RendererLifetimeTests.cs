/*
 * Exercises the renderer's start and stop cycle through RendererSession and the static
 * EltadorRendererManager. It covers the start and stop callbacks, a second start refused while one
 * runs, a failed start that leaves the slot free, frame and thumbnail capture, streaming after the
 * manager is gone, and the GPU list. Each test that starts a renderer also stops it before
 * returning, because the refusal test shows that only one may run at a time.
 */
using Avalonia.Headless.XUnit;
using Eltador.RendererApi;
using Eltador.RendererHost.Streaming;
using Eltador.RendererHost.RendererState;
using SkiaSharp;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// Shares the collection with the other renderer test classes, so xUnit runs them one after another
/// rather than in parallel.
/// </summary>
[Collection(RendererCollection.Name)]
public class RendererLifetimeTests
{
    [AvaloniaFact]
    public async Task Renderer_StartsIdles_AndStops_WithItsCallbacks()
    {
        // Counted by the callbacks, so a missing or repeated callback shows up as a count other
        // than one.
        var started = 0;
        var stopped = 0;
        var session = new RendererSession();
        session.Instance.EltadorStarted += (_, _) => started++;
        session.Instance.EltadorStopped += (_, _) => stopped++;
        // The handlers are attached before the start, so the started callback, which has already
        // fired by the next assertion, is counted.
        await session.StartRendererAsync();
        var manager = session.Manager!;

        Assert.True(manager.IsRunning);
        Assert.True(session.Instance.IsRunning);
        Assert.Equal(1, started);
        Assert.NotEqual(0, manager.WindowHandle);
        // Bounded to ten seconds, so a renderer that never goes idle fails the test instead of
        // hanging it.
        await manager.WaitForRendererIdleAsync().WaitAsync(TimeSpan.FromSeconds(10));

        await session.DisposeAsync();

        Assert.False(manager.IsRunning);
        // Awaited twice to check that the refusal after disposal holds on every call, not only the
        // first.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => manager.WaitForRendererIdleAsync());
        }

        Assert.False(session.Instance.IsRunning);
        Assert.Equal(1, stopped);
        // Reports true once the renderer has exited, which lets later tests start their own.
        Assert.True(await EltadorRendererManager.WaitForRendererExitAsync());
    }

    [AvaloniaFact]
    public async Task SecondRenderer_IsRefusedWhileOneRuns()
    {
        await using var session = await RendererSession.StartAsync();

        // The second start must fail while the first still runs, with a message that names the
        // reason.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => RendererSession.StartAsync());
        Assert.Contains("already running", error.Message);
    }

    [AvaloniaFact]
    public async Task FailedStart_FreesTheRendererSlot()
    {
        // A zero API instance and the default window rectangle, unlike the values RendererSession
        // passes, make this start throw.
        await Assert.ThrowsAsync<InvalidOperationException>(() => EltadorRendererManager.StartRendererAsync(
            new Eltador.FeatureFlags.FeatureFlagProvider(), 0, 0, default,
            new EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams(), null));

        // Succeeds only if the failed start did not keep the single renderer slot taken.
        await using var session = await RendererSession.StartAsync();
        Assert.True(session.Instance.IsRunning);
    }

    [AvaloniaFact]
    public async Task Frames_AreCapturedAsBitmaps_AndThumbnailsAsJpeg()
    {
        await using var session = await RendererSession.StartAsync();
        var streaming = new RendererStreamingProvider(session.Instance);

        // The captured frame must be an immutable bitmap with a non-empty size.
        using var frame = await streaming.CaptureSingleFrameAsync();
        var jpeg = await new ThumbnailCreator(session.Instance, streaming).CreateViewportScreenshotAsync();

        Assert.True(frame.Width > 0 && frame.Height > 0);
        Assert.True(frame.IsImmutable);
        using var thumbnail = SKBitmap.Decode(jpeg);
        // Decoding the JPEG bytes gives the viewport's size, which is the same as the captured
        // frame.
        Assert.Equal((frame.Width, frame.Height), (thumbnail.Width, thumbnail.Height));
        // Every JPEG begins with the start-of-image marker FF D8.
        Assert.Equal([0xFF, 0xD8], jpeg[..2]);
    }

    [AvaloniaFact]
    public async Task Streaming_NeedsARunningRenderer()
    {
        // Only the manager is disposed below, so the instance and the streaming provider can still
        // be used after the renderer stops.
        var session = await RendererSession.StartAsync();
        var streaming = new RendererStreamingProvider(session.Instance);
        // Starting and stopping once while the renderer runs shows that the provider works before
        // the stop.
        streaming.StartStreaming();
        streaming.StopStreaming();
        await session.Manager!.DisposeAsync();

        // After the manager is disposed, streaming fails with the API-not-available code and the
        // screenshot fails with a not-started exception.
        var error = Assert.Throws<Eltador.Renderer.EltadorRendererException>(streaming.StartStreaming);
        Assert.Equal(EltadorResult.ErrApiNotAvailable, error.ErrorCode);
        await Assert.ThrowsAsync<Eltador.Renderer.EltadorNotStartedException>(
            () => new ThumbnailCreator(session.Instance, streaming).CreateViewportScreenshotAsync());
    }

    /// <summary>
    /// A plain fact, because the GPU query needs only an instance, not a started renderer or the
    /// Avalonia dispatcher.
    /// </summary>
    [Fact]
    public void GpuQuery_ListsTheRendererGpus_AndRoundTripsThroughThePipeFormat()
    {
        using var instance = new EltadorInstance(EltadorNativeApi.DefaultInterface, new RendererHostEltadorInstanceLogger());

        var gpus = GpuProfileProvider.QueryGpus(instance)!;
        using var stream = new MemoryStream();
        GpuProfile.Serialize(stream, gpus);
        // Rewinds the stream so that Deserialize reads from the start of what Serialize wrote.
        stream.Position = 0;
        var read = GpuProfile.Deserialize(stream)!;

        // The round trip must keep exactly one primary GPU, with its description unchanged.
        var primary = Assert.Single(read, g => g.IsPrimaryGpu);
        Assert.Equal(gpus.Single(g => g.IsPrimaryGpu).Description, primary.Description);
        // DLSS is expected to be unsupported both for the primary GPU here and for a device name
        // that matches none.
        Assert.False(GpuProfileProvider.GetIsDlssSupported(instance, primary));
        Assert.False(GpuProfileProvider.GetIsDlssSupported(instance, "no such device"));
    }

    private sealed class RendererHostEltadorInstanceLogger : IRendererLogger
    {
        /// <summary>
        /// Scopes are not tracked, and the empty MemoryStream is only a disposable to hand back.
        /// </summary>
        public IDisposable BeginScope(string textBegin, string textEnd) => new MemoryStream();

        public void Log(RendererLogLevel level, string text)
        {
        }
    }
}
