/*
 * Runs the toolbar's commands against a started renderer session, in a container built around a
 * TestCad and the test's folders. StartAsync swaps in an allowing licence, a storage provider that
 * throws, the TestCad as rendering session and an in-process GPU query. It then sets the viewport
 * to a house document, drains the UI dispatcher and shows the owner window. Command resolves a
 * command with that window as its Visual, plus any extra parameters, and makes its failures throw.
 * Tests check the console variables the session saw, the shared navigation, projection and
 * application state, and each command's IsActive, IsEnabled and ToolTip.
 */
using Autofac;
using Autofac.Core;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Eltador.Integration;
using Eltador.RendererHost.ApplicationState;
using Eltador.AvaloniaTheme;
using Eltador.Cad.RenderingSync;
using Eltador.EltadorSettings;
using Eltador.Hmd;
using Eltador.License;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Progress;
using Eltador.RendererHost.RendererState;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.Screenshot;
using Eltador.ViewModels;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Renderer.Help;
using Setting = Eltador.EltadorSettings.Setting;

namespace Eltador.RendererHost.Tests.Commands;

/// <summary>
/// The toolbar's commands, resolved as the toolbar resolves them (with itself as the owner), run
/// against the renderer stand-in behind the test's licence.
/// </summary>
[Collection(RendererCollection.Name)]
public class CommandJobsTests
{
    /// <summary>
    /// Per-test folders; the screenshot test writes into a shots folder under this root.
    /// </summary>
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());
    private readonly TestCad _cad = new();
    /// <summary>
    /// The owner visual passed to each resolved command; it is shown at the end of StartAsync.
    /// </summary>
    private readonly EltadorWindow _toolbarWindow = new();

    private async Task<(RendererSession Session, IContainer Container)> StartAsync()
    {
        var started = await RendererContainer.StartAsync(_cad, _directories, builder =>
        {
            builder.RegisterInstance(new AllowingLicenseLogic()).As<ILicenseLogic>();
            // Any command that asks for a file or folder picker fails, so a test that reaches one
            // breaks instead of waiting on a dialog.
            builder.Register<Func<IStorageProvider>>(_ => () => throw new InvalidOperationException("No window to ask in."));
            // The TestCad itself is the rendering session, so capture and document calls land in
            // _cad.Calls.
            builder.Register<TryGetRenderingSession>(_ => () => _cad);
            builder.RegisterType<InProcessGpuProfiles>().As<IGpuProfileProvider>().SingleInstance();
        }, beforeStart: c => c.Resolve<IGuiApplicationState>());
        started.Container.Resolve<IViewportContextProvider>().Context = new ViewportContext(new TestCad.Document("house"), null);
        // Runs the dispatcher's pending jobs before the toolbar window is shown and any command is
        // resolved.
        Dispatcher.UIThread.RunJobs();
        _toolbarWindow.Show();
        return started;
    }

    private T Command<T>(IContainer container, params Parameter[] parameters) where T : EltadorUiCommand
    {
        // The Visual parameter comes first, then the caller's extra typed parameters, such as the
        // mode a mode command switches to.
        var command = container.Resolve<T>([new TypedParameter(typeof(Visual), _toolbarWindow), .. parameters]);
        command.ErrorHandler = new FailingErrorHandler();
        return command;
    }

    [AvaloniaFact]
    public async Task TakeScreenshot_IntoTheAutomaticFolder_WritesTheImage()
    {
        var (session, container) = await StartAsync();
        // Disposal runs in reverse order, so the container is disposed before the session.
        await using var _ = session;
        using var __ = container;
        var folder = Directory.CreateDirectory(Path.Combine(_directories.Root, "shots")).FullName;
        var settings = container.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        // With an automatic folder and automatic file names both enabled, the command saves
        // without asking for a path, which the throwing storage provider would reject.
        settings.SetValue<Setting.ScreenshotAutoFolder, string>(folder);
        settings.SetValue<Setting.ScreenshotAutoFileNameEnabled, bool>(true);

        await Command<TakeScreenshotCommand>(container).ExecuteAsync(null!);

        var shot = Assert.Single(Directory.GetFiles(folder));
        Assert.StartsWith("Eltador_", Path.GetFileName(shot));
        Assert.True(new FileInfo(shot).Length > 0);
        // The TestCad log must show that capture was allowed.
        Assert.Contains("capture allowed True", _cad.Calls);
    }

    [AvaloniaFact]
    public async Task ToggleCommands_ReachTheRenderer()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        _cad.Open(new TestCad.Document("house"));
        // Orbit is the starting mode, so the later switch to Walk is a real change.
        Assert.Equal(MovementMode.Orbit, container.Resolve<INavigationState>().ActiveMode);

        await Command<MiniMapCommand>(container).ExecuteAsync(null!);
        await Command<ToggleSafeFrameCommand>(container).ExecuteAsync(null!);
        var help = Command<ToggleHelpCommand>(container);
        await help.ExecuteAsync(null!);
        await Command<ChangeNavigationModeCommand>(container, new TypedParameter(typeof(MovementMode), MovementMode.Walk)).ExecuteAsync(null!);
        var headset = Command<EnableOrDisableHmdCommand>(container);
        // The headset command's tooltip becomes the enable text once the in-process GPU query has
        // reported VR support.
        await Eventually.TrueAsync(() => headset.ToolTip == Localization.Commands.Hmd_Enable_HelpText, "the GPU's VR support is known");
        await headset.ExecuteAsync(null!);

        // Each toggle leaves a console variable set on the session, and Walk turns sp_fly off.
        Assert.True(session.WasSet("r_miniMap", "1"));
        Assert.True(session.WasSet("g_safeFrame", "1"));
        Assert.True(help.IsActive);
        Assert.True(session.WasSet("sp_fly", "0"));
        Assert.Equal(MovementMode.Walk, container.Resolve<INavigationState>().ActiveMode);
        Assert.True(session.WasSet("vr_hmd", "1"));
        Assert.True(headset.IsActive);
    }

    [AvaloniaFact]
    public async Task ProjectionCommands_SwitchTheRendererCamera()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var projection = container.Resolve<IEltadorCameraProjectionState>();

        foreach (var mode in new[] { ProjectionModes.Orthographic, ProjectionModes.TwoPoint, ProjectionModes.Perspective })
        {
            var command = Command<ChangeProjectionModeCommand>(container, new TypedParameter(typeof(ProjectionModes), mode));
            await command.ExecuteAsync(null!);
            // The command's active flag follows the camera asynchronously, hence the poll.
            await Eventually.TrueAsync(() => command.IsActive, $"{mode} is active");
            // Only Orthographic sets the orthographic flag; TwoPoint and Perspective clear it.
            Assert.Equal(mode == ProjectionModes.Orthographic, projection.IsInOrthographicMode);
        }
    }

    [AvaloniaFact]
    public async Task ChangeApplicationMode_EntersTheMode_AndShowsItActive()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var command = Command<ChangeApplicationModeCommand>(container, new TypedParameter(typeof(GuiMode), GuiMode.VideoEditor));
        Assert.True(command.IsEnabled);

        await command.ExecuteAsync(null!);

        Assert.Equal(GuiMode.VideoEditor, container.Resolve<IApplicationState>().GuiMode);
        Assert.True(command.IsActive);
        Assert.Equal("Video editor", command.Title);
        // A command resolved after the mode was entered starts out active and enabled as well.
        var commandMadeInTheMode = Command<ChangeApplicationModeCommand>(container, new TypedParameter(typeof(GuiMode), GuiMode.VideoEditor));
        Assert.True(commandMadeInTheMode.IsActive && commandMadeInTheMode.IsEnabled);
    }

    [AvaloniaFact]
    public async Task CommandState_ExplainsWhyACommandIsLocked()
    {
        var (session, container) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var owner = Command<ToggleHelpCommand>(container);
        var states = container.Resolve<Func<IEltadorUiCommand, ICommandState>>();

        // With the test's licence the IsTrial requirement is expected to fail. The state is then
        // disabled, shows the not-included tooltip and names Trials when checked.
        var unlicensed = states(owner).RequiresLicense(l => l.IsTrial, "Trials");
        Assert.False(unlicensed.IsEnabled);
        Assert.Equal(Localization.Licensing.Licensing_FunctionalityNotIncludedInLicense_HelpText, unlicensed.ToolTip);
        Assert.Contains("Trials", Assert.Throws<Eltador.Renderer.EltadorLicenseInvalidException>(unlicensed.VerifyCanExecute).Message);

        // The program's no-mode state, which the converter knows as the default mode.
        Assert.Equal($"Leave Default mode mode to use {owner.Title}.", states(owner).IsLockedInGuiModes(GuiMode.None).ToolTip);

        // The state follows the application mode live: it is enabled outside VideoEditor and
        // disabled, with the leave-mode tooltip, once that mode is entered.
        var lockedInVideo = states(owner).IsLockedInGuiModes(GuiMode.VideoEditor);
        Assert.True(lockedInVideo.IsEnabled);
        await container.Resolve<IApplicationState>().TryEnterGuiModeAsync(GuiMode.VideoEditor);
        Assert.False(lockedInVideo.IsEnabled);
        Assert.Equal($"Leave Video editor mode to use {owner.Title}.", lockedInVideo.ToolTip);
        // VerifyCanExecute throws with the same text as the tooltip.
        Assert.Equal(lockedInVideo.ToolTip, Assert.Throws<CommandExecutionException>(lockedInVideo.VerifyCanExecute).Message);
    }

    /// <summary>
    /// The GPU query of the renderer, asked in this process: the program asks it of a subprocess of
    /// its own executable, which a test host is not.
    /// </summary>
    private sealed class InProcessGpuProfiles(IEltadorInstance instance) : IGpuProfileProvider
    {
        public Task<IGpuProfile[]> GetGpuProfilesAsync() => Task.FromResult<IGpuProfile[]>(GpuProfileProvider.QueryGpus(instance)!);
        /// <summary>
        /// Single throws unless exactly one GPU is marked primary.
        /// </summary>
        public async Task<IGpuProfile> GetPrimaryGpuProfileAsync() => (await GetGpuProfilesAsync()).Single(g => g.IsPrimaryGpu);
        public Task<bool> GetDlssSupportAsync(IGpuProfile gpu) => Task.FromResult(GpuProfileProvider.GetIsDlssSupported(instance, gpu));
        /// <summary>
        /// Looks up the primary GPU first, then asks the renderer about DLSS on it.
        /// </summary>
        public async Task<bool> GetPrimaryGpuDlssSupportAsync() => await GetDlssSupportAsync(await GetPrimaryGpuProfileAsync());
    }
}
