/*
 * Drives the renderer window end to end on the headless Avalonia platform. OpenAsync builds the
 * container with a licence and always-active product sessions, opens a CAD document, shows the
 * window, and lets it start its renderer and connect to the test CAD. The tests then press keys
 * and toolbar buttons, run the window's routed commands, or simulate renderer events on the
 * instance. They wait with Eventually, often while pumping the UI dispatcher, for modes, console
 * variables, dialogs, toasts and owned windows to appear. Several tests make this window the app's
 * main window, and OpenWindow's disposal resets that.
 */
using Autofac;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Eltador.Integration;
using Eltador.Common;
using Eltador.License;
using Eltador.License.Services;
using Eltador.ViewModels;
using Eltador.SceneModel;
using Eltador.RendererApi;
using Eltador.ViewModels.ViewManagement;
using Eltador.Cad.Views;
using Eltador.ViewModels.Renderer;
using Eltador.Settings;
using Eltador.AvaloniaTheme;
using Eltador.Views;
using Eltador.Accounts.Services;
using Eltador.Endpoints;
using Eltador.Views.CloudCollaboration;
using Eltador.Views.Settings.RendererWindow;
using Eltador.Views.Settings.Visual;
using Eltador.Views.Veras;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// The renderer window as the app opens it on CAD's start request, behind the licence check: the
/// test's licensing service hands out an active session.
/// </summary>
[Collection(RendererCollection.Name)]
public class RendererWindowTests
{
    /// <summary>
    /// Shared by OpenAsync and the tests, which add views, documents and failing exports to it and
    /// read the calls it records.
    /// </summary>
    private readonly TestCad _cad = new();

    [AvaloniaFact]
    public async Task BehindTheLicence_TheWindowStartsTheRendererWithItsResources_AndTheCadSession()
    {
        // Opening the window has already started the renderer and written the document-unloaded
        // image before any check runs.
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        Assert.True(session.Logs.Contains("Renderer API", "Renderer started"));
        var unloadedImage = Path.Combine(container.Resolve<IApplicationDirectories>().RendererWriteable, "Data", "Textures", "Eltador", "DocumentUnloadedState.png");
        Assert.True(File.Exists(unloadedImage));
        // The image path is sent wrapped in double quotes.
        Assert.True(session.WasSet("g_documentUnloadedStateImage", $"\"{unloadedImage}\""));
        // The window's rendering session is the test CAD itself.
        Assert.Same(_cad, window.RenderingSession);
        Assert.NotNull(window.FindControl<ToolbarPanel>("Toolbar"));
    }

    [AvaloniaFact]
    public async Task Keys_ToggleTheMiniMapAndTheModes_AndEscapeLeavesTheMode()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        var state = container.Resolve<IApplicationState>();

        // Each key is sent as a physical key on a QWERTY layout, and the mode changes arrive
        // later, so each one is awaited before the next key.
        window.KeyPressQwerty(PhysicalKey.M, RawInputModifiers.None);
        await Eventually.TrueAsync(() => session.WasSet("r_miniMap", "1"), "the mini map is on");
        window.KeyPressQwerty(PhysicalKey.B, RawInputModifiers.None);
        await Eventually.TrueAsync(() => state.GuiMode == GuiMode.Bim, "B enters the BIM mode");
        // B toggles, so a second press leaves the BIM mode.
        window.KeyPressQwerty(PhysicalKey.B, RawInputModifiers.None);
        await Eventually.TrueAsync(() => state.GuiMode == GuiMode.None, "B again leaves it");
        window.KeyPressQwerty(PhysicalKey.V, RawInputModifiers.None);
        await Eventually.TrueAsync(() => state.GuiMode == GuiMode.VideoEditor, "V enters the video editor");
        // Escape ends the video editor mode that V entered.
        window.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        await Eventually.TrueAsync(() => state.GuiMode == GuiMode.None, "Esc leaves the mode");
    }

    [AvaloniaFact]
    public async Task ToolbarTabsAndButtons_RunTheirCommands()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        var toolbar = window.FindControl<ToolbarPanel>("Toolbar")!;

        // Selecting the tab item alone is enough to enter its mode.
        toolbar.ModeTabs.SelectedItem = toolbar.GuiModeViewManagement;
        await Eventually.TrueAsync(() => container.Resolve<IApplicationState>().GuiMode == GuiMode.ViewManagement, "the tab enters its mode");
        // The overflow menu's item is found by its Tag, which holds the GUI mode that it enters.
        var overflowItem = ((MenuFlyout)toolbar.AppModeOverflowButton.Flyout!).Items.Cast<MenuItem>().First(i => GuiMode.VideoEditor.Equals(i.Tag));
        overflowItem.Command!.Execute(null);
        await Eventually.TrueAsync(() => container.Resolve<IApplicationState>().GuiMode == GuiMode.VideoEditor, "the menu item enters its mode");
        // Each button runs its command with its own parameter, and a button without a command is
        // skipped by the null check.
        foreach (var name in new[] { "SafeFrameButton", "ExpanderButton" })
        {
            var button = toolbar.FindControl<Button>(name)!;
            button.Command?.Execute(button.CommandParameter);
        }

        // Only the safe frame's effect is checked, as a console variable set to 1.
        await Eventually.TrueAsync(() => session.WasSet("g_safeFrame", "1"), "the safe frame is on");
    }

    [AvaloniaFact]
    public async Task AIEnhancerButton_RendersTheExr_WhichItsUploadDialogUploads()
    {
        await using var open = await OpenAsync();
        var window = open.Window;
        EltadorApp.Current!.MainWindow = window;
        // Signed in first, unlike the AI window test, so no sign-in prompt is expected here.
        await open.Container.Resolve<IChaosAccountManager>().LoginAsync();
        var opened = new List<Window>();
        // Records every window opened while the handler is registered; disposing the handler at
        // the end removes it.
        using var _ = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, _) => opened.Add((Window)sender!));

        Press(window, "AIEnhancerButton");

        // The upload button is the dialog's single enabled button, and it is found only once the
        // EXR is ready.
        Button? Upload() => opened.OfType<CloudCollaborationExportDialog>().SingleOrDefault()?.GetLogicalDescendants().OfType<Button>().SingleOrDefault(b => b.IsEnabled);
        // Runs pending UI jobs on each poll so that work queued on the dispatcher can progress.
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return Upload() is not null; }, "the upload dialog has the EXR");
        // The EXR's file name is taken from the dialog's text that ends in .exr.
        var exr = opened.OfType<CloudCollaborationExportDialog>().Single().GetLogicalDescendants().OfType<TextBlock>().First(t => t.Text?.EndsWith(".exr") == true).Text!;
        Upload()!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The upload must land in the local cloud folder under ai and uploads, with that same file
        // name.
        await Eventually.TrueAsync(() => File.Exists(Path.Combine(new LocalCloudFolder().GetFolder("ai", "uploads"), exr)), "the EXR is uploaded");
    }

    [AvaloniaFact]
    public async Task OpenVerasButton_AsksToSignIn_ThenOpensTheAiWindow_WhichGetsTheLayeredImages()
    {
        await using var open = await OpenAsync();
        var window = open.Window;
        EltadorApp.Current!.MainWindow = window;
        var opened = new List<Window>();
        using var _ = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, _) => opened.Add((Window)sender!));

        // Not signed in, so the button first shows a login-required dialog owned by the window.
        Press(window, "OpenVerasButton");

        DialogWindow? Prompt() => window.OwnedWindows.OfType<DialogWindow>().SingleOrDefault(d => d.Title == Localization.Authentication.LoginRequired_Title_Text);
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return Prompt() is not null; }, "the sign-in prompt shows");
        // No AI window opens before sign-in.
        Assert.Empty(opened.OfType<VerasWindow>());
        // The prompt's single hyperlink button signs in, after which the AI window opens.
        Prompt()!.GetLogicalDescendants().OfType<HyperlinkButton>().Single().Command!.Execute(null);
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return opened.OfType<VerasWindow>().Any(); }, "the AI window opens once signed in");
        var aiSession = (VerasCommunicationSession)opened.OfType<VerasWindow>().Single().Session;
        // A request for layered images must be answered with exactly one entry in the session's
        // images.
        aiSession.Request("imageWithLayers");
        await Eventually.TrueAsync(() => aiSession.Images.Count == 1, "the layered images are sent");
        var images = aiSession.Images.Single();
        // Every layer is base64 text that must decode into a bitmap; a layer that fails to decode
        // gives null and fails the check.
        Assert.All(new[] { images.Image, images.EdgeMap, images.DepthMap, images.AlphaMap, images.ObjectMap, images.MaterialMap },
            layer => Assert.NotNull(SkiaSharp.SKBitmap.Decode(Convert.FromBase64String(layer!))));
    }

    [AvaloniaFact]
    public async Task SettingsButtons_OpenTheirWindowOnce_AndASecondPressBringsItForward()
    {
        await using var open = await OpenAsync();
        var window = open.Window;

        // Each pair is a toolbar button and the type of settings window that it opens.
        foreach (var (button, type) in new[] { ("GuiVisualSettings", typeof(VisualSettingsWindow)), ("GuiEltadorWindowSettings", typeof(EltadorWindowSettings)) })
        {
            Press(window, button);
            var settingsWindow = Assert.Single(window.OwnedWindows, type.IsInstanceOfType);
            // Minimized, so the second press can be seen to restore this window rather than open
            // another.
            settingsWindow.WindowState = WindowState.Minimized;
            Press(window, button);
            // Lets the restore queued on the dispatcher run before the checks.
            Dispatcher.UIThread.RunJobs();
            Assert.Same(settingsWindow, Assert.Single(window.OwnedWindows, type.IsInstanceOfType));
            Assert.Equal(WindowState.Normal, settingsWindow.WindowState);
        }
    }

    private static void Press(RendererWindow window, string buttonName)
    {
        var button = window.FindControl<ToolbarPanel>("Toolbar")!.FindControl<Button>(buttonName)!;
        // Checks enablement and CanExecute first, so a disabled button fails here with its name
        // instead of silently doing nothing.
        Assert.True(button.IsEffectivelyEnabled && button.Command!.CanExecute(button.CommandParameter), $"{buttonName} is enabled");
        button.Command.Execute(button.CommandParameter);
    }

    [AvaloniaFact]
    public async Task PageDownAndPageUp_StepThroughTheFavouriteViews()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        var house = _cad.ActiveDocument!;
        // Three views of the house; the embedded data below marks North and South as favourites,
        // so Garden is left out.
        _cad.Views.AddRange(new[] { "North", "Garden", "South" }.Select(name => new TestCad.View(name, house, new Camera(), new SunPosition())));
        _cad.EmbeddedData[EltadorViewDataManager.EmbeddedDataKey] = """{"North":{"isFavorite":true},"South":{"isFavorite":true}}""";
        // The app makes the provider once the renderer runs; it reads the favourites then.
        Assert.Equal(2, container.Resolve<IFavoriteViewProvider>().FavoriteViews.Count);

        // Stepping through the favourites: the first PageDown goes to North, the second to South,
        // and PageUp goes back to North, each reported to CAD.
        foreach (var key in new[] { PhysicalKey.PageDown, PhysicalKey.PageDown, PhysicalKey.PageUp })
        {
            window.KeyPressQwerty(key, RawInputModifiers.None);
        }

        // Waits for all three reports before comparing their order.
        await Eventually.TrueAsync(() => _cad.Calls.Count(c => c.StartsWith("reported ")) == 3, "three views were reported");
        Assert.Equal(["reported North", "reported South", "reported North"], _cad.Calls.Where(c => c.StartsWith("reported ")));
    }

    [AvaloniaFact]
    public async Task ContextMenu_SelectsMatchingAssets_DeletesThem_AndShowsBimData()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        // The two chairs share one variant id, so selecting matching assets picks both chairs and
        // not the table.
        var chair = Guid.NewGuid();
        var table = Guid.NewGuid();
        // The exported scene, as the maker's view model hands it to the window.
        var secondChair = new AssetSceneItem { Name = "Chair 2", VariantId = chair };
        // The mouse-over item is the second chair, the entity at (1, 2) named in the simulated
        // request below.
        var scene = new EltadorScene(new Dictionary<ModelEntityId, SceneItem>
        {
            [new ModelEntityId(1, 1)] = new AssetSceneItem { Name = "Chair 1", VariantId = chair },
            [new ModelEntityId(1, 2)] = secondChair,
            [new ModelEntityId(1, 3)] = new AssetSceneItem { Name = "Table", VariantId = table },
        }) { IsInteractionEnabled = true, MouseOverItem = secondChair };
        window.ViewModel.Scene = scene;

        // The context menu request for entity (1, 2) is handled on the dispatcher, after which the
        // window marks the menu as being on an interactive asset.
        session.Instance.SimulateContextMenuRequest(1, 2);
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return window.IsContextMenuItemInteractiveAsset; }, "the menu is on a chair");
        RendererWindow.SelectMatchingAssetsCommand.Execute(null, window);
        // Both chairs must be selected; Order makes the comparison independent of the selection
        // order.
        Assert.Equal(["Chair 1", "Chair 2"], scene.Assets.SelectedAssets!.Select(a => a.Name).Order());
        Assert.True(RendererWindow.DeleteSelectedAssetsCommand.CanExecute(null, window));
        // Deleting must leave only the table in the scene.
        RendererWindow.DeleteSelectedAssetsCommand.Execute(null, window);
        Assert.Equal(["Table"], scene.Assets.Assets.Select(a => a.Name));

        RendererWindow.ShowBimDataCommand.Execute(null, window);
        await Eventually.TrueAsync(() => container.Resolve<IApplicationState>().GuiMode == GuiMode.Bim, "BIM data shows the BIM mode");

        // The renderer stopping in that mode resets it, and lifts its block on live updates.
        var liveUpdates = container.Resolve<Eltador.ViewModels.WorldTransfer.ILiveUpdatesState>();
        // The BIM mode blocks live updates while it is on.
        Assert.True(liveUpdates.IsBlockingReason(Eltador.ViewModels.WorldTransfer.LiveUpdateBlockingReason.BimMode));
        // Disposing the window's manager stops the renderer without closing the window.
        await window.EltadorRendererManager!.DisposeAsync();
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return container.Resolve<IApplicationState>().GuiMode == GuiMode.None; }, "the stop leaves the BIM mode");
        Assert.False(liveUpdates.IsBlockingReason(Eltador.ViewModels.WorldTransfer.LiveUpdateBlockingReason.BimMode));
    }

    [AvaloniaFact]
    public async Task ContextMenu_CreatesAnIssueAtTheClickedPoint_InTheCollaborationMode()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        // The selection of entity (1, 2) at point (1, 2, 3) arrives on the dispatcher, hence the
        // pumping.
        session.Instance.SimulateEntitySelection(1, 2, SelectionStatusChange.Selected, new GlmSharp.vec3(1, 2, 3));
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return container.Resolve<ISelectionState>().LastSelectionEvent is not null; }, "the pick arrived");

        // After the pick, the New command enters the collaboration mode and must place an issue at
        // the picked point.
        ApplicationCommands.New.Execute(null, window);

        await Eventually.TrueAsync(() => container.Resolve<IApplicationState>().GuiMode == GuiMode.Collaboration, "the issues mode is on");
        var panel = window.GetLogicalDescendants().OfType<Eltador.Views.Collaboration.CollaborationPanel>().Single();
        Assert.Equal(new GlmSharp.vec3(1, 2, 3), panel.Issues.Single().Position);
    }

    [AvaloniaFact]
    public async Task HideSiteContextElements_RunsInTheSiteContextModesPanel_AndNowhereElse()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        // The program's main window, with the exported scene that the site-context mode edits.
        EltadorApp.Current!.MainWindow = window;
        // With an empty scene and the site-context mode off, the hide command cannot run.
        window.ViewModel.Scene = new EltadorScene(new Dictionary<ModelEntityId, SceneItem>());
        Assert.False(RendererWindow.HideSiteContextElementsCommand.CanExecute(null, window));
        var toolbar = window.FindControl<ToolbarPanel>("Toolbar")!;

        // Selecting the site-context tab must enable editing and show the mode's panel.
        toolbar.ModeTabs.SelectedItem = toolbar.GuiModeSiteContext;
        Eltador.Views.SiteContext.SiteContextPanel? Panel() => window.GetLogicalDescendants().OfType<Eltador.Views.SiteContext.SiteContextPanel>().SingleOrDefault();
        await Eventually.TrueAsync(() => Panel() is not null, "the tab enters the site-context mode with its panel");
        Assert.True(window.ViewModel.Scene.SiteContext.IsEditingEnabled);
        // The command must be routed to the panel, which counts one hide request.
        RendererWindow.HideSiteContextElementsCommand.Execute(null, window);

        Assert.Equal(1, Panel()!.HideRequests);
    }

    [AvaloniaFact]
    public async Task TheRenderersBoundingBoxWarning_ShowsAWarningToastOverTheWindow()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        // Sets all bounding-box flags with extents of 1e7 on each axis, which the window must
        // answer with the flickering warning toast.
        session.Instance.SimulateBoundingBoxWarning(Eltador.RendererApi.EltadorAPI.BoundingBoxFlags.All, default, new GlmSharp.vec3(1e7f, 1e7f, 1e7f));

        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return window.OwnedWindows.OfType<ToastOverlayWindow>().Any(); }, "the toast shows");
        // The toast overlay is an owned window that holds a ToastControl.
        var toast = Assert.IsType<ToastControl>(window.OwnedWindows.OfType<ToastOverlayWindow>().Single().Toast);
        Assert.Equal(Localization.Miscellaneous.Warning_Flickering_Title, toast.Title);
    }

    [AvaloniaFact]
    public async Task AFailedDocumentExport_ShowsTheExportErrorDialogOverTheWindow()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        // The program's main window, over which its dialogs open.
        EltadorApp.Current!.MainWindow = window;
        // Opens the garden document and sets its export to fail.
        _cad.Open(new TestCad.Document("garden"));
        _cad.FailingExports.Add("garden");
        // The document panel as the app opens it on CAD's request; the user chooses the garden.
        var panels = container.Resolve<SingleInstanceWindowManager<DocumentSelectWindow>>();
        // The panel's renderer action is the window's unsaved-changes prompt, and the returned
        // task completes when the panel closes.
        var panelClosed = panels.ShowAsync(null, w => w.RendererAction = window.PromptForUnsavedChangesAsync);
        // Clicking the garden button picks that document and closes the panel.
        panels.Window!.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, "garden")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        await panelClosed;
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return window.OwnedWindows.OfType<DialogWindow>().Any(); }, "the error dialog shows");
        // The dialog title must join the export-error title and the document name with a dash.
        Assert.Equal($"{Localization.Feedback.ExportError_Title} - garden", window.OwnedWindows.OfType<DialogWindow>().Single().Title);
    }

    [AvaloniaFact]
    public async Task RunningOutOfVideoMemory_ShowsTheMemoryDialogOverTheWindow()
    {
        await using var open = await OpenAsync();
        var (session, container, window) = open;
        EltadorApp.Current!.MainWindow = window;

        // Simulates both lights' reports of running out of video memory.
        await session.Instance.SimulateOutOfVideoMemory();

        // Both lights report it; the second message replaces the first in the same dialog.
        string? Message() => window.OwnedWindows.OfType<DialogWindow>().SingleOrDefault()?.GetLogicalDescendants().OfType<FlowingText>().SingleOrDefault()?.BaseText;
        await Eventually.TrueAsync(() => Message() == Localization.GeneralSettings.Rendering_RayTracedArtificialLightsError_Body, "the memory dialog shows");
        // The title stays the sun-shadow one, while the body shows the artificial-lights message.
        Assert.Equal(Localization.GeneralSettings.Rendering_RayTracedSunShadowsError_Title, window.OwnedWindows.OfType<DialogWindow>().Single().Title);
    }

    [AvaloniaFact]
    public async Task ClosingWithATrialLicence_OffersTheTrialSurveyFirst()
    {
        // Opens with a trial licence, so closing the window must first offer the survey.
        await using var open = await OpenAsync(new AllowingLicenseLogic { IsTrial = true });
        var window = open.Window;
        var closed = new TaskCompletionSource();
        window.Closed += (_, _) => closed.TrySetResult();

        window.Close();
        // Bounded to ten seconds, so a close that never finishes fails the test.
        await closed.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // The survey's static flag records that it was shown during this close.
        Assert.True(Eltador.Views.Feedback.TrialSurveyWindow.ShownDuringThisSession);
    }

    /// <summary>
    /// Builds and opens the window as the app does, using AllowingLicenseLogic unless a test passes
    /// its own licence.
    /// </summary>
    private async Task<OpenWindow> OpenAsync(ILicenseLogic? licence = null)
    {
        var session = new RendererSession();
        // Each window gets fresh temporary directories, separate from the other tests'
        // directories.
        var container = RendererContainer.Build(session, _cad, new TestDirectories(TestEnvironment.NewTempDirectory()), builder =>
        {
            builder.RegisterInstance(licence ?? new AllowingLicenseLogic()).As<ILicenseLogic>();
            builder.RegisterType<ActiveSessions>().As<IChaosSessionManager>().SingleInstance();
        });
        AvaloniaContext.Current = AvaloniaContext.FromScope(container);
        var document = new TestCad.Document("house");
        // The house document is opened in CAD before the window connects.
        _cad.Open(document);
        // Made when the program's renderer instance is activated, which the test's session replaces.
        container.Resolve<IRendererSettingsUpdater>();
        var window = container.Resolve<RendererWindow>();
        window.Show();
        // Connecting starts the renderer and links the window to the test CAD.
        await window.ConnectToCadAndRendererAsync(CancellationToken.None);
        // CAD's first view export makes the document the renderer's.
        container.Resolve<IViewportContextProvider>().Context = new ViewportContext(document, null);
        // Runs queued UI jobs so that the context change is handled before the test goes on.
        Dispatcher.UIThread.RunJobs();
        return new OpenWindow(session, container, window);
    }

    /// <summary>Disposing closes the window and waits until its renderer is gone, so the next test can start one.</summary>
    private sealed record OpenWindow(RendererSession Session, IContainer Container, RendererWindow Window) : IAsyncDisposable
    {
        public async ValueTask DisposeAsync()
        {
            // Cleared so that a closed window is not left behind as the app's main window for the
            // next test.
            EltadorApp.Current!.MainWindow = null;
            Window.Close();
            // Stops the renderer that the window started, when the window has a manager.
            if (Window.EltadorRendererManager is { } manager)
            {
                await manager.DisposeAsync();
            }

            // The session is disposed last, after the renderer is gone.
            await Session.DisposeAsync();
        }
    }

    /// <summary>The test's licensing service: every product session is active.</summary>
    private sealed class ActiveSessions : IChaosSessionManager
    {
        /// <summary>
        /// Every session begun is returned at once as an active one.
        /// </summary>
        public Task<IProductSession> BeginSessionAsync(ProductId productId, CancellationToken cancellationToken) =>
            Task.FromResult<IProductSession>(new ActiveSession(productId));

        /// <summary>
        /// The assignment sets the out value to null and the comparison is then always false, so no
        /// licence session is ever found.
        /// </summary>
        public bool TryGetLicenseSession(ProductId productId, out ILicenseSession? licenseSession) => (licenseSession = null) is not null;

        private sealed record ActiveSession(ProductId ProductId) : IProductSession
        {
            /// <summary>
            /// Always active with no error, and disposal has nothing to release.
            /// </summary>
            public ProductSessionState State => ProductSessionState.Active;
            public LicenseError Error => LicenseError.NoError;
            public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        }
    }
}
