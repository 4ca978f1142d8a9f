using Avalonia;
using Eltador.FeatureFlags;
using Eltador.RendererApi;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// The program's renderer instance, started the way the renderer window starts it: attached to an
/// embedded renderer that EltadorRendererManager started. Start on the UI thread.
/// </summary>
internal sealed class RendererSession : IAsyncDisposable
{
    public RecordingLoggerFactory Logs { get; } = new();
    public RendererHostEltadorInstance Instance { get; }
    public EltadorRendererManager? Manager { get; private set; }

    public RendererSession()
    {
        Instance = new RendererHostEltadorInstance(Logs);
    }

    /// <summary>A renderer console variable was set to the value (the renderer logs each one).</summary>
    public bool WasSet(string variable, string value) => Logs.Contains("Renderer API", $"{variable} = {value}");

    public static async Task<RendererSession> StartAsync()
    {
        var session = new RendererSession();
        await session.StartRendererAsync();
        return session;
    }

    public async Task StartRendererAsync()
    {
        Manager = await EltadorRendererManager.StartRendererAsync(
            new FeatureFlagProvider(),
            ((IEltadorApiInstanceProvider)Instance).ApiInstance,
            0,
            new PixelRect(0, 0, 640, 360),
            new EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams { HostApplication = "Tests" },
            null);
        Manager.AttachApiInstance(Instance);
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!Logs.Contains("Renderer API", "Renderer started"))
        {
            Assert.True(DateTime.UtcNow < deadline, "The renderer did not report its start.");
            await Task.Delay(10);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (Manager is not null)
        {
            await Manager.DisposeAsync();
        }

        Instance.Dispose();
    }
}
