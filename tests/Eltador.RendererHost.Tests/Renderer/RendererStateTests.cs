/*
 * Checks that the renderer state services carry the program's state into the running renderer. The
 * services are resolved from an Autofac container that RendererContainer builds around a
 * RendererSession. The state covered is settings with their copied texture files, the host camera
 * and its field of view, the projection mode and its navigation lock, the mini-map flag, and the
 * sun position. Most checks read back what the renderer applied, either through its camera API or
 * through the console variables it logs, via WasSet. The first test resolves the settings updater
 * before starting the renderer so that the push made on start can be seen; the others start first
 * through StartAsync and then change state.
 */
using Autofac;
using Avalonia.Headless.XUnit;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.Integration;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.RendererHost.RendererState;
using Eltador.Settings;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using GlmSharp;
using Setting = Eltador.EltadorSettings.Setting;

namespace Eltador.RendererHost.Tests.Renderer;

[Collection(RendererCollection.Name)]
public class RendererStateTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own temporary
    /// directories.
    /// </summary>
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());
    private readonly TestCad _cad = new();

    /// <summary>
    /// Starts the renderer and builds the container around it; the caller disposes both.
    /// </summary>
    private Task<(RendererSession Session, IContainer Container)> StartAsync() => RendererContainer.StartAsync(_cad, _directories);

    private static CameraParams RendererCamera(RendererSession session)
    {
        // The API scope is released when the method returns, so each call opens and closes its
        // own.
        using var scope = session.Instance.BeginApiScope();
        // Fails the test if the camera API is not available in the scope.
        Assert.True(scope.TryGetCameraApi(out var cameraApi));
        cameraApi!.GetCamera(out CameraParams camera);
        return camera;
    }

    [AvaloniaFact]
    public async Task Settings_ArePushedOnStartAndOnChange_WithSkyboxAndOverlayCopied()
    {
        var skybox = Path.Combine(_directories.Root, "sky.png");
        var overlay = Path.Combine(_directories.Root, "logo.png");
        File.WriteAllBytes(skybox, [1, 2, 3]);
        File.WriteAllBytes(overlay, [4, 5, 6]);
        var session = new RendererSession();
        // Disposed at the end of the test, even though the renderer is only started further down.
        await using var _ = session;
        using var container = RendererContainer.Build(session, _cad, _directories);
        var settings = container.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        settings.GetSetting<Setting.HorizonSource>().Value.Value = "[Skybox]";
        settings.GetSetting<Setting.SkyboxFile>().Value.Value = skybox;
        settings.GetSetting<Setting.CustomUiOverlayFile>().Value.Value = overlay;
        // Resolved before the start so that it exists to push the settings when the renderer
        // starts.
        container.Resolve<IRendererSettingsUpdater>();

        await session.StartRendererAsync();

        // The copies land in the renderer's writable Data/Textures folder.
        var textures = Path.Combine(_directories.RendererWriteable, "Data", "Textures");
        // Only the prefix of the skybox copy's name is fixed, so the actual name is read back and
        // compared with the value sent.
        var copiedSkybox = Assert.Single(Directory.GetFiles(textures, "CustomSkybox*.png"));
        Assert.True(File.Exists(Path.Combine(textures, "CustomUIOverlay.png")));
        Assert.True(session.WasSet("r_skyboxFile", Path.GetFileName(copiedSkybox)));
        Assert.True(session.WasSet("r_skyBoxFromFile", "1"));
        Assert.True(session.WasSet("g_customOverlayTexture", "CustomUIOverlay.png"));
        // Bloom is not changed by this test, yet its value is also sent on start.
        Assert.True(session.WasSet("r_bloomIntensity", "0.5"));

        // A change after the start is sent at once, because the assertion runs without waiting.
        // The value 80 arrives as 0.8.
        settings.GetSetting<Setting.BloomIntensity>().Value.Value = 80;
        Assert.True(session.WasSet("r_bloomIntensity", "0.8"));
    }

    [AvaloniaFact]
    public async Task HostCamera_IsSynced_WithOrWithoutItsFieldOfView()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        // The same Camera is used for both calls, so only the sync flag differs between them.
        var sync = container.Resolve<ICameraSyncState>();
        var camera = new Camera { Position = new vec3(1, 2, 3), FieldOfView = 0.5f };

        // Without a sync request, the position is applied but the field of view is not.
        sync.SetCamera(camera, CameraTransitionFlags.None);
        Assert.Equal(new vec3(1, 2, 3), RendererCamera(session).Position);
        Assert.NotEqual(0.5f, RendererCamera(session).Fov);

        // With the request set, the host's 0.5-radian field of view overrides the renderer's value
        // and is recorded as overwritten.
        sync.SyncHostAppToEltadorRequested = true;
        sync.SetCamera(camera, CameraTransitionFlags.None);
        Assert.Equal(0.5, sync.OverwrittenFieldOfView!.Value.Radians, 5);
        Assert.Equal(0.5f, RendererCamera(session).Fov, 5);

        // Clearing the request drops the recorded override.
        sync.SyncHostAppToEltadorRequested = false;
        Assert.Null(sync.OverwrittenFieldOfView);
    }

    [AvaloniaFact]
    public async Task Projection_FollowsTheSetting_AndOrthographicLocksNavigation()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var projection = container.Resolve<IEltadorCameraProjectionState>();
        var navigation = container.Resolve<INavigationState>();
        var settings = container.Resolve<ISettingsDataProvider>().CurrentSettingsData;

        // The projection reaches the renderer camera within the setter, but the navigation lock
        // follows later, hence the polling.
        settings.GetSetting<Setting.ProjectionMode>().Value.Value = ProjectionModes.Orthographic;

        Assert.Equal(ProjectionType.Orthographic, RendererCamera(session).ProjectionType);
        Assert.True(projection.IsInOrthographicMode);
        await Eventually.TrueAsync(() => navigation.IsModeLocked, "navigation locked");

        // Switching to two-point sets the camera's TwoPoint flag and lifts the navigation lock
        // again.
        settings.GetSetting<Setting.ProjectionMode>().Value.Value = ProjectionModes.TwoPoint;
        Assert.True(RendererCamera(session).TwoPoint);
        Assert.Equal(ProjectionModes.TwoPoint, projection.GetProjectionMode());
        await Eventually.TrueAsync(() => !navigation.IsModeLocked, "navigation unlocked");
    }

    [AvaloniaFact]
    public async Task MiniMap_FlagReachesTheRenderer()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;

        container.Resolve<MiniMapState>().IsMiniMapActive = true;

        Assert.True(session.WasSet("r_miniMap", "1"));
    }

    [AvaloniaFact]
    public async Task Sun_IsSentOnlyWhileLiveUpdatesRun_AndReportedBack()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var updater = container.Resolve<ISunSettingsUpdater>();
        // Collects the time data that the renderer reports back after a sun position is sent.
        var reported = new List<TimeData>();
        container.Resolve<IRendererSunAndLocationObserver>().DateParamsChanged += (_, e) => reported.Add(e.TimeData);
        var liveUpdates = container.Resolve<Eltador.ViewModels.WorldTransfer.ILiveUpdatesState>();
        var sun = new SunPosition { Latitude = 48.2, Longitude = 16.4, DateTime = new DateTime(2026, 6, 21, 12, 0, 0) };

        // With live updates off, the send is dropped and nothing is recorded as sent.
        liveUpdates.AreLiveUpdatesRequested = false;
        updater.SendCadSunPosition(sun);
        Assert.Null(updater.GetSentCadSunPosition());

        liveUpdates.AreLiveUpdatesRequested = true;
        updater.SendCadSunPosition(sun);

        // With live updates on, the exact object passed in is kept as the one sent.
        Assert.Same(sun, updater.GetSentCadSunPosition());
        var viewport = container.Resolve<IViewportContextProvider>();
        // A document context is set before the snapshot, which must read the sun back with the
        // latitude and time that were sent.
        viewport.Context = new ViewportContext(new TestCad.Document("house"), null);
        var snapshot = new ViewportSnapshotProvider(session.Instance, viewport).CaptureCurrentViewport();
        Assert.Equal(48.2, snapshot.SunPosition!.Latitude!.Value, 5);
        Assert.Equal(sun.DateTime, snapshot.SunPosition.DateTime);
        // The report back arrives asynchronously, so the list is copied on each poll before
        // searching for noon at latitude 48.2.
        await Eventually.TrueAsync(() => reported.ToArray().Any(t => t.Hour == 12 && Math.Abs(t.Latitude - 48.2) < 1e-5), "date reported");
    }
}
