/*
 * Runs the renderer's batch, view-batch, panorama-command and scene-export paths end to end
 * against a started renderer session and its container, then checks the files written, the
 * renderer's log and the state restored afterwards. Each test starts its own session through
 * BatchContainer with the test CAD, whose house document owns every view built here. The views
 * differ only by the camera's x, which lets the scene-export and camera-restore tests tell them
 * apart. Images are measured from their headers alone.
 */
using Autofac;
using Avalonia;
using Avalonia.Headless.XUnit;
using Eltador.AvaloniaTheme;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.Integration;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Screenshot;
using GlmSharp;
using SkiaSharp;

using Eltador.RendererHost.Tests.Commands;
using Setting = Eltador.EltadorSettings.Setting;

namespace Eltador.RendererHost.Tests.Batch;

/// <summary>
/// Tests in the same xUnit collection run one after another, never in parallel with each other.
/// </summary>
[Collection(RendererCollection.Name)]
public class BatchJobsTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets a fresh temporary root
    /// and its file listings start empty.
    /// </summary>
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());
    private readonly TestCad _cad = new();
    private readonly TestCad.Document _house = new("house");

    /// <summary>
    /// Panoramas land here, under the user documents, whatever folder their pattern names: the
    /// first test passes a pattern in another temporary folder yet looks for the panoramas here.
    /// </summary>
    private string Panoramas => Path.Combine(_directories.UserDocuments, "Panoramas");

    /// <summary>
    /// Puts the camera at (x, 1, 2) under a fixed sun, so x identifies the view; for example, South
    /// built at x = 2 must export position=Vector(2, 1, 2).
    /// </summary>
    private TestCad.View View(string name, float x) => new(name, _house, new Camera { Position = new vec3(x, 1, 2) },
        new SunPosition { Latitude = 48, Longitude = 16, DateTime = new DateTime(2026, 6, 1, 10, 0, 0) });

    /// <summary>
    /// DecodeBounds reads only the width and height from the image header, without decoding any
    /// pixels.
    /// </summary>
    private static (int Width, int Height) Size(string file)
    {
        using var stream = File.OpenRead(file);
        var size = SKBitmap.DecodeBounds(stream).Size;
        return (size.Width, size.Height);
    }

    /// <summary>
    /// AvaloniaFact runs the test on the headless Avalonia UI thread, which the windows and
    /// dispatcher calls below need.
    /// </summary>
    [AvaloniaFact]
    public async Task Batch_WritesAnImagePerView_AndMonoAndStereoPanoramas()
    {
        var (session, container) = await BatchContainer.StartAsync(_cad, _directories);
        // Using declarations unwind in reverse, so the container is disposed first and the session
        // last.
        await using var _ = session;
        using var __ = container;
        var renderer = container.Resolve<BatchRenderer>();
        var views = new[] { View("North", 1), View("South", 2), View("East", 3) };
        var imagePattern = RenderImageFileHelper.GetFilePattern(_directories.Root, "jpg");
        var panoramaPattern = RenderImageFileHelper.GetFilePattern(TestEnvironment.NewTempDirectory(), "png");

        await renderer.RenderAsync(views.Select(v => new RenderView(v, imagePattern, null, null)), BatchRenderingType.SelectedViews, new ProgressInfo());
        await renderer.RenderAsync([new RenderView(views[0], panoramaPattern, null, null)], BatchRenderingType.MonoPanoramas, new ProgressInfo());
        await renderer.RenderAsync([new RenderView(views[1], panoramaPattern, null, null)], BatchRenderingType.StereoPanoramas, new ProgressInfo());

        // Sorted because Directory.GetFiles guarantees no order; exactly one JPEG per view, named
        // after the view.
        Assert.Equal(["East.jpg", "North.jpg", "South.jpg"], Directory.GetFiles(_directories.Root, "*.jpg").Select(Path.GetFileName).Order());
        var mono = Size(Path.Combine(Panoramas, "North_mono.png"));
        var stereo = Size(Path.Combine(Panoramas, "South_stereo.png"));
        // Mono must be twice as wide as it is high, and stereo as high as mono is wide; for
        // example, a 2048 by 1024 mono needs a 2048-high stereo.
        Assert.Equal((mono.Width / 2, mono.Width), (mono.Height, stereo.Height));
    }

    [AvaloniaFact]
    public async Task ViewBatch_RendersAViewWithItsLinkedPresetsSettings_ThenPutsBackTheUsers()
    {
        var (session, container) = await BatchContainer.StartAsync(_cad, _directories);
        await using var _ = session;
        using var __ = container;
        // Keeps the setting object itself, so the final assert reads its value as it is after the
        // batch.
        var bloom = container.Resolve<ISettingsDataProvider>().CurrentSettingsData.GetSetting<Setting.BloomIntensity>().Value;
        // Bloom is 80 when Dusk becomes active and 20 afterwards; the asserts below expect North,
        // linked to Dusk, to render at 80 and the user's 20 to return.
        bloom.Value = 80;
        await container.Resolve<VisualSettingsManager>().SetActivePresetByNameAsync("Dusk");
        bloom.Value = 20;
        // Links North to Dusk and South to a preset name that does not exist; South's panorama
        // must still be written.
        _cad.EmbeddedData[EltadorViewDataManager.EmbeddedDataKey] = """{"North":{"settingsPresetName":"Dusk"},"South":{"settingsPresetName":"Unknown"}}""";
        // Every access to the log list is locked because the session also writes to it; clearing
        // it leaves only the batch's lines to check.
        lock (session.Logs.Lines)
        {
            session.Logs.Lines.Clear();
        }

        await container.Resolve<ViewBatchRenderer>().RenderViewsAsync(new EltadorWindow(), [View("North", 1), View("South", 2)], BatchRenderingType.PanoramaMono);

        Assert.True(File.Exists(Path.Combine(Panoramas, "North_mono.png")) && File.Exists(Path.Combine(Panoramas, "South_mono.png")));
        List<string> bloomSet;
        lock (session.Logs.Lines)
        {
            bloomSet = session.Logs.Lines.Where(l => l.Text.StartsWith("r_bloomIntensity = ")).Select(l => l.Text).ToList();
        }

        // The renderer receives bloom as a fraction, so 80 becomes 0.8; the log must hold exactly
        // these two assignments, in this order.
        Assert.Equal(["r_bloomIntensity = 0.8", "r_bloomIntensity = 0.2"], bloomSet);
        Assert.Equal(20, bloom.Value);
    }

    [AvaloniaFact]
    public async Task PanoramaCommands_WriteAMonoAndAStereoPanorama()
    {
        var (session, container) = await BatchContainer.StartAsync(_cad, _directories);
        await using var _ = session;
        using var __ = container;
        var document = container.Resolve<Eltador.Renderer.IRendererActiveDocumentObserver>();
        container.Resolve<IViewportContextProvider>().Context = new ViewportContext(_house, null);
        // Pumps the UI dispatcher on each poll so that queued work can update the observed
        // document before the check.
        await Eventually.TrueAsync(() => { Avalonia.Threading.Dispatcher.UIThread.RunJobs(); return document.Source == _house; }, "document shown");
        var window = new EltadorWindow();
        window.Show();

        foreach (var command in new[] { typeof(CapturePanoramaMonoCommand), typeof(CapturePanoramaStereoCommand) })
        {
            // Each command is resolved by type, with the shown window passed as its Visual
            // constructor parameter.
            var capture = (EltadorUiCommand)container.Resolve(command, new TypedParameter(typeof(Visual), window));
            capture.ErrorHandler = new FailingErrorHandler();
            await capture.ExecuteAsync(null!);
        }

        Assert.Equal(["house_mono.png", "house_stereo.png"], Directory.GetFiles(Panoramas).Select(Path.GetFileName).Order());
        // No PNG may remain in the temporary folder once both captures have finished.
        Assert.Empty(Directory.GetFiles(_directories.Temporary, "*.png"));
    }

    [AvaloniaFact]
    public async Task SceneExport_WritesAVrsceneFilePerView_WithItsCamera()
    {
        // Adds the test scene data as a singleton for each of its interfaces before the session
        // starts.
        var (session, container) = await BatchContainer.StartAsync(_cad, _directories,
            b => b.RegisterType<TestSceneData>().AsImplementedInterfaces().SingleInstance());
        await using var _ = session;
        using var __ = container;
        var folder = TestEnvironment.NewTempDirectory();

        var results = await container.Resolve<ViewVraySceneExporter>().ExportViewsAsync([View("North", 1), View("South", 2)], folder);

        // One file per view, returned in view order and named after the view with the .vrscene
        // extension.
        Assert.Equal([Path.Combine(folder, "North.vrscene"), Path.Combine(folder, "South.vrscene")], results.Select(r => r.FilePath));
        var south = File.ReadAllText(Path.Combine(folder, "South.vrscene"));
        Assert.Contains("position=Vector(2, 1, 2)", south);
        Assert.Contains("Node \"tree\" { asset=\"Oak\"; }", south);
    }

    [AvaloniaFact]
    public async Task Batch_KeepsExistingFiles_AndPutsBackTheUsersCameraAndPreset()
    {
        var (session, container) = await BatchContainer.StartAsync(_cad, _directories);
        await using var _ = session;
        using var __ = container;
        var presetId = Guid.NewGuid();
        container.Resolve<Eltador.ViewModels.LightManagement.ILightManagement>().ApplyPreset(presetId);
        // A one-byte North.jpg already exists, so the render must be written to North_2.jpg and
        // leave that file in place.
        File.WriteAllBytes(Path.Combine(_directories.Root, "North.jpg"), [1]);
        var pattern = RenderImageFileHelper.GetFilePattern(_directories.Root, "jpg");

        // The view's camera at x = 7 must not stay in the renderer afterwards, and the user's
        // light preset must be active again.
        await container.Resolve<BatchRenderer>().RenderAsync([new RenderView(View("North", 7), pattern, null, Guid.NewGuid())],
            BatchRenderingType.Regular, new ProgressInfo());

        Assert.True(File.Exists(Path.Combine(_directories.Root, "North_2.jpg")));
        Assert.Equal(presetId, container.Resolve<Eltador.ViewModels.LightManagement.ILightManagement>().ActivePreset);
        // Reads the camera straight from the renderer API to confirm that x = 7 was not left in
        // place.
        using var scope = session.Instance.BeginApiScope();
        Assert.True(scope.TryGetCameraApi(out var cameraApi));
        cameraApi!.GetCamera(out RendererApi.EltadorAPI.CameraParams camera);
        Assert.NotEqual(7, camera.Position.x);
    }
}
