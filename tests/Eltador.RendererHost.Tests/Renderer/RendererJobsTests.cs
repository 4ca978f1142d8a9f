/*
 * Runs renderer jobs end to end against the embedded renderer. These cover view switches that move
 * the camera and sun and apply linked presets, selection events, screenshots, the layered EXR
 * image and the layered images for the external AI window. StartAsync wraps
 * RendererContainer.StartAsync with a storage provider that throws, so no step can open a file
 * dialog. It also registers a licence logic that allows screenshots unless a test turns that off.
 * The class joins the renderer collection so only one renderer runs at a time.
 */
using Autofac;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.Integration;
using Eltador.License;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.RendererHost.AIEnhancer;
using Eltador.RendererHost.Veras;
using Eltador.Renderer;
using Eltador.Screenshot;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using GlmSharp;
using SkiaSharp;
using Setting = Eltador.EltadorSettings.Setting;

namespace Eltador.RendererHost.Tests.Renderer;

[Collection(RendererCollection.Name)]
public class RendererJobsTests
{
    /// <summary>
    /// A new folder for each test instance, used for that test's output files.
    /// </summary>
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());
    private readonly TestCad _cad = new();

    private Task<(RendererSession Session, IContainer Container)> StartAsync(bool screenshotsAllowed = true,
        Action<IContainer>? beforeStart = null, Action<ContainerBuilder>? configure = null) =>
        RendererContainer.StartAsync(_cad, _directories, builder =>
        {
            builder.Register<Func<IStorageProvider>>(_ => () => throw new InvalidOperationException("No window to ask in."));
            if (screenshotsAllowed)
            {
                // Registered after the program's licence logic, so it replaces it.
                builder.RegisterInstance(new AllowingLicenseLogic()).As<ILicenseLogic>();
            }

            configure?.Invoke(builder);
        }, beforeStart);

    [AvaloniaFact]
    public async Task ViewSwitch_MovesCameraAndSun_AndAppliesTheLinkedPresets()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var house = new TestCad.Document("house");
        container.Resolve<IViewportContextProvider>().Context = new ViewportContext(house, null);
        var sun = new SunPosition { Latitude = 10, Longitude = 20, DateTime = new DateTime(2026, 3, 1, 9, 30, 0) };
        var view = new TestCad.View("North", house, new Camera { Position = new vec3(5, 6, 7) }, sun);
        var presetId = Guid.NewGuid();
        // The view data, keyed by view name, links the North view to a settings preset and a light
        // preset, and the switch is expected to apply both.
        _cad.EmbeddedData[EltadorViewDataManager.EmbeddedDataKey] =
            $$"""{"North":{"settingsPresetName":"Dusk","lightPreset":{"id":"{{presetId}}","name":"Evening"} } }""";
        // Cleared so only the calls made by the switch are checked.
        _cad.Calls.Clear();

        await container.Resolve<IViewExportManager>().ExportViewAsyncAndAwaitCameraTransitionAsync(view);

        // The CAD host sees the view first preselected and then reported, in that order.
        Assert.Equal(["preselect North", "reported North"], _cad.Calls);
        using (var scope = session.Instance.BeginApiScope())
        {
            Assert.True(scope.TryGetCameraApi(out var cameraApi));
            cameraApi!.GetCamera(out CameraParams camera);
            Assert.Equal(new vec3(5, 6, 7), camera.Position);
            Assert.True(scope.TryGetSunAndLocationApi(out var sunApi));
            sunApi!.GetDate(out TimeData date);
            // The latitude and the local time of day carry over to the renderer's sun, compared
            // together as one tuple.
            Assert.Equal((10.0, 9, 30), (date.Latitude, date.Hour, date.Minute));
        }

        Assert.Equal("Dusk", container.Resolve<VisualSettingsManager>().ActivePresetName);
        Assert.Equal(presetId, container.Resolve<LightManagement>().ActivePreset);
        // The viewport context moves to the view asynchronously, so this check is polled.
        await Eventually.TrueAsync(() => container.Resolve<IViewportContextProvider>().Context?.View == view, "context moved to the view");
        Assert.False(container.Resolve<IViewExportManager>().IsExportInProgress);

        var shed = new TestCad.View("Shed", new TestCad.Document("shed"), new Camera(), sun);
        // A view in another document goes through an export call named document/view; since it has
        // no linked light preset, the active preset is cleared.
        await container.Resolve<IViewExportManager>().ExportViewAsync(shed);
        Assert.Contains("export shed/Shed", _cad.Calls);
        Assert.Null(container.Resolve<LightManagement>().ActivePreset);
    }

    [AvaloniaFact]
    public async Task Selection_KeepsTheLastPickAndHover_AndPassesThemOn()
    {
        // The selection state is resolved before the start so it is subscribed from the renderer's
        // first selection event.
        var (session, container) = await StartAsync(beforeStart: c => c.Resolve<ISelectionState>());
        await using var _ = session;
        using var __ = container;
        var selection = container.Resolve<ISelectionState>();
        var geometry = new List<EntitySelectionEventArgs>();
        selection.GeometrySelectionChanged += (_, e) => geometry.Add(e);

        // The simulated events arrive asynchronously. The selected entity and the hovered
        // annotation are kept apart, and the hover does not set the selected annotation. Only the
        // entity selection raises a geometry event, which carries its world position.
        session.Instance.SimulateEntitySelection(3, 7, SelectionStatusChange.Selected, new vec3(1, 0, 0));
        session.Instance.SimulateAnnotationSelection(4, SelectionStatusChange.Hovered);

        await Eventually.TrueAsync(() => selection.SelectedInstance is not null && selection.HoveredAnnotation is not null, "selection");
        Assert.Equal(new RendererInstanceId(3, 7), selection.SelectedInstance);
        Assert.Equal(4, selection.HoveredAnnotation);
        Assert.Null(selection.SelectedAnnotation);
        Assert.Equal(new vec3(1, 0, 0), Assert.Single(geometry).WorldspacePosition);

        // Deselecting the same instance clears SelectedInstance.
        session.Instance.SimulateEntitySelection(3, 7, SelectionStatusChange.Deselected, default);
        await Eventually.TrueAsync(() => selection.SelectedInstance is null, "deselection");
    }

    [AvaloniaFact]
    public async Task Screenshot_IsWrittenAtTheSettingsResolution()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var settings = container.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        // The Custom resolution makes the executor use the X and Y settings, so the decoded image
        // must be 320 by 200.
        settings.GetSetting<Setting.ScreenshotResolution>().Value.Value = Eltador.BasicTypes.ScreenshotResolution.Custom;
        settings.GetSetting<Setting.ScreenshotResolutionX>().Value.Value = 320;
        settings.GetSetting<Setting.ScreenshotResolutionY>().Value.Value = 200;
        var file = Path.Combine(_directories.Root, "shot.jpg");
        var progress = new List<float>();

        var written = await container.Resolve<IScreenshotExecutor>().TakeScreenshotAsync(file, p => progress.Add(p));

        Assert.Equal(file, written);
        using var image = SKBitmap.Decode(file);
        Assert.Equal((320, 200), (image.Width, image.Height));
        // The last progress value is 1, and the capture state is no longer running once the call
        // returns.
        Assert.Equal(1, progress.Last());
        Assert.False(container.Resolve<ScreenshotCaptureState>().IsRunning);
    }

    [AvaloniaFact]
    public async Task Screenshot_IsRefusedWithoutALicenceOrRenderer()
    {
        var (session, container) = await StartAsync(screenshotsAllowed: false);
        using var __ = container;
        var executor = container.Resolve<IScreenshotExecutor>();

        // Without the allowing licence logic the executor throws a licence exception; once the
        // session is disposed it throws a not-started exception instead.
        await Assert.ThrowsAsync<EltadorLicenseInvalidException>(() => executor.TakeScreenshotToTempFileAsync());
        await session.DisposeAsync();
        await Assert.ThrowsAsync<EltadorNotStartedException>(() => executor.TakeScreenshotToTempFileAsync());
    }

    [AvaloniaFact]
    public async Task AIEnhancer_WritesALayeredOpenExrFile()
    {
        var afternoon = new DateTime(2026, 7, 1, 13, 5, 9, DateTimeKind.Local);
        // A fixed clock makes the file name predictable: the clock gives UTC, and the expected
        // name shows the same instant in local time.
        var (session, container) = await StartAsync(configure: b => b.RegisterInstance(new FixedClock(afternoon.ToUniversalTime())).As<Eltador.Time.IDateTimeProvider>());
        await using var _ = session;
        using var __ = container;
        var progress = new Eltador.Progress.ProgressInfo();

        var (fileName, resolution) = await container.Resolve<ExrImageGenerator>().GenerateExrImageAsync(progress);

        Assert.Equal("Eltador_2026-07-01-13-05-09.exr", Path.GetFileName(fileName));
        var header = ExrHeader.Read(fileName);
        // The channels are listed sorted by name, as OpenEXR headers keep them, so colour, ID,
        // overlay and depth channels are interleaved.
        Assert.Equal(["A", "B", "G", "MaterialID.blue", "MaterialID.green", "MaterialID.red", "ObjectID.blue", "ObjectID.green",
            "ObjectID.red", "R", "ScreenOverlay.alpha", "ScreenOverlay.blue", "ScreenOverlay.green", "ScreenOverlay.red", "depth.Z"], header.Channels);
        Assert.Equal((resolution.Width, resolution.Height), header.Size);
        Assert.Contains("objectColorMap", header.Attributes);
        Assert.Contains("assetVariantMap", header.Attributes);
        // The overlay frame is white at half coverage: colour is sRGB-decoded, coverage is not.
        Assert.Equal(1f, header.FirstPixel(fileName, "ScreenOverlay.red"), 2);
        Assert.Equal(128 / 255f, header.FirstPixel(fileName, "ScreenOverlay.alpha"), 2);
        // The EXR progress ends at 100, unlike the screenshot callback, which ends at 1.
        Assert.Equal(100, progress.Value);
        Assert.True(session.WasSet("r_screenshotLayered", "0"));
    }

    [AvaloniaFact]
    public async Task ExternalAiWindow_GetsTheLayeredImages()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;

        var image = await container.Resolve<IVerasLayeredImageProvider>().CaptureLayeredImageAsync(new Eltador.Progress.ProgressInfo());

        // Each of the six layers must decode as an image; SKBitmap.Decode gives null for data it
        // cannot read.
        foreach (var layer in new[] { image.ColorMap, image.EdgeMap, image.DepthMap, image.AlphaMap, image.ObjectMap, image.MaterialMap })
        {
            using var bitmap = SKBitmap.Decode(layer);
            Assert.NotNull(bitmap);
        }

        Assert.True(session.WasSet("r_screenshotVerasEdgeDetectionInput", "0"));
    }

    /// <summary>
    /// Gives the same UTC time on every read.
    /// </summary>
    private sealed class FixedClock(DateTime utcNow) : Eltador.Time.IDateTimeProvider
    {
        public DateTime UtcNow => utcNow;
    }
}
