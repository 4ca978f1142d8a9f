/*
 * Checks that window open and close actions and screenshot exports reach the click-tracking file
 * only after UserActionCollector is started. The renderer container is built with the
 * click-tracking client, a licence logic that allows use, and a storage-provider factory that
 * throws. One window is opened, closed and followed by a screenshot before the collector starts,
 * and the file must gain nothing. After the collector starts, a second window repeats the cycle,
 * and the actions the reporter raised are compared with the lines written to
 * ClickTrackingClient.ActionsFile. Exports are counted relative to the number already in the file
 * before the test.
 */
using Autofac;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Eltador.AvaloniaTheme;
using Eltador.ClickTracking.Client;
using Eltador.License;
using Eltador.RendererHost.ClickTracking;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.Screenshot;
using Newtonsoft.Json.Linq;

namespace Eltador.RendererHost.Tests.Services;

/// <summary>
/// Shares an xUnit collection, so these tests do not run in parallel with other tests in
/// RendererCollection.
/// </summary>
[Collection(RendererCollection.Name)]
public class ClickTrackingTests
{
    /// <summary>
    /// The two window types differ only by type name, which the assertions compare against the
    /// WindowId written to the file.
    /// </summary>
    private sealed class UntrackedWindow : EltadorWindow;

    private sealed class TrackedWindow : EltadorWindow;

    /// <summary>
    /// Parses the file one JSON object per line and keeps entries of the given type; a missing file
    /// gives an empty list, which counts as zero.
    /// </summary>
    private static List<JObject> TrackedActions(string type) => File.Exists(ClickTrackingClient.ActionsFile)
        ? File.ReadAllLines(ClickTrackingClient.ActionsFile).Select(JObject.Parse).Where(a => (string?)a["type"] == type).ToList()
        : [];

    [AvaloniaFact]
    public async Task WindowAndExportActions_ReachTheTracker_OnlyOnceTheCollectorIsStarted()
    {
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
        var (session, container) = await RendererContainer.StartAsync(new TestCad(), directories, builder =>
        {
            // Any attempt to open a file picker fails at once instead of waiting on a window that
            // does not exist.
            builder.Register<Func<IStorageProvider>>(_ => () => throw new InvalidOperationException("No window to ask in."));
            builder.RegisterInstance(new AllowingLicenseLogic()).As<ILicenseLogic>();
            // As RendererHostModule registers them, with the click-tracking client WebServicesModule registers.
            builder.RegisterType<UserActionCollector>().SingleInstance();
            builder.RegisterType<WindowActionReporter>().SingleInstance();
            builder.RegisterType<ClickTrackingClient>().As<IClickTrackingClient>();
        });
        await using var _ = session;
        using var __ = container;
        var reporter = container.Resolve<WindowActionReporter>();
        var reported = new List<WindowUserAction>();
        reporter.WindowActionGenerated += (_, action) => reported.Add(action);
        var screenshots = container.Resolve<IScreenshotExecutor>();
        var exportsBefore = TrackedActions("SingleRenderingExportUserAction").Count;

        async Task OpenCloseAndShootAsync(EltadorWindow window)
        {
            window.Show();
            // EltadorRendererApp hands every opened window to the reporter.
            reporter.OnWindowOpened(window);
            // The pause gives the window's open time a lower bound; the close duration is later
            // required to lie between 0.04 and 10 seconds.
            await Task.Delay(50);
            window.Close();
            await screenshots.TakeScreenshotAsync(Path.Combine(directories.Root, $"{window.GetType().Name}.png"), _ => { });
        }

        await OpenCloseAndShootAsync(new UntrackedWindow());
        Assert.Empty(TrackedActions("WindowUserAction").Where(a => (string?)a["action"]!["WindowId"] == nameof(UntrackedWindow)));
        Assert.Equal(exportsBefore, TrackedActions("SingleRenderingExportUserAction").Count);

        container.Resolve<UserActionCollector>().Start();
        // Drops the first window's reporter events so the counts below cover only the tracked
        // window.
        reported.Clear();
        await OpenCloseAndShootAsync(new TrackedWindow());

        Assert.Equal(WindowAction.Open, reported[0].WindowAction);
        var close = Assert.Single(reported, a => a.WindowAction == WindowAction.Close);
        Assert.InRange(close.Duration!.Value, 0.04, 10);
        var tracked = TrackedActions("WindowUserAction").Where(a => (string?)a["action"]!["WindowId"] == nameof(TrackedWindow)).ToList();
        Assert.Equal(reported.Count, tracked.Count);
        Assert.Equal(close.Duration, (double?)tracked.Single(a => (int)a["action"]!["WindowAction"]! == (int)WindowAction.Close)["action"]!["Duration"]);
        var export = TrackedActions("SingleRenderingExportUserAction").Skip(exportsBefore).Single();
        Assert.Equal(".png", (string?)export["action"]!["ImageData"]!["Extension"]);
    }
}
