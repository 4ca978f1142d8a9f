/*
 * Tests the GUI mode state machine against a running embedded renderer and the test CAD host, and
 * the licence flags computed from a licence object. StartAsync builds the container and resolves
 * the mode state before the renderer starts, so it sees the start. It then points the viewport at
 * a test document and runs the queued UI work. The mode tests then enter, switch and reset modes,
 * checking the renderer's selection mode, the change events, the panels and the availability
 * rules.
 */
using Autofac;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Eltador.Integration;
using Eltador.License;
using Eltador.RendererHost.ApplicationState;
using Eltador.ViewModels;
using Eltador.Views.VideoRecording;

namespace Eltador.RendererHost.Tests.Renderer;

[Collection(RendererCollection.Name)]
public class ApplicationStateTests
{
    private readonly TestCad _cad = new();
    private readonly TestCad.Document _house = new("house");

    private async Task<(RendererSession Session, IContainer Container, IGuiApplicationState State)> StartAsync()
    {
        // The state is resolved in the beforeStart hook because RendererContainer starts the
        // renderer right after that hook, and a service created later would miss the start.
        var (session, container) = await RendererContainer.StartAsync(_cad, new TestDirectories(TestEnvironment.NewTempDirectory()),
            beforeStart: c => c.Resolve<IGuiApplicationState>());
        var state = container.Resolve<IGuiApplicationState>();
        container.Resolve<IViewportContextProvider>().Context = new ViewportContext(_house, null);
        // Runs queued dispatcher work so the context change is handled before the test goes on.
        Dispatcher.UIThread.RunJobs();
        return (session, container, state);
    }

    private static bool SelectionModeEnabled(RendererSession session)
    {
        // Reads the flag through a renderer API scope, which is disposed before the method
        // returns.
        using var scope = session.Instance.BeginApiScope();
        Assert.True(scope.TryGetSelectionApi(out var selectionApi));
        selectionApi!.GetSelectionModeEnabled(out var enabled);
        return enabled;
    }

    [AvaloniaFact]
    public async Task Modes_AreEnteredAndLeft_OneAtATime()
    {
        var (session, container, state) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var changes = new List<(GuiMode, GuiMode)>();
        state.GuiModeChanged += (_, e) => changes.Add((e.OldMode, e.NewMode));

        Assert.True(state.CanEnterGuiMode(GuiMode.Collaboration));
        Assert.True(await state.TryEnterGuiModeAsync(GuiMode.Collaboration));
        // Entering Collaboration turns the renderer's selection mode on, and switching to the
        // video editor turns it off again.
        Assert.True(SelectionModeEnabled(session));

        var seenByCollaboration = 0;
        // The handler lives only as long as the current mode's subscription lifetime, so leaving
        // Collaboration ends it and the switch to the video editor is not counted.
        state.GuiModeChanged += WeakEventHandler.Build<GuiModeChangedEventArgs>((_, _) => seenByCollaboration++,
            state.CurrentModeSubscriptionLifetime, h => state.GuiModeChanged -= h);
        Assert.True(await state.TryEnterGuiModeAsync(GuiMode.VideoEditor));
        Assert.Equal(0, seenByCollaboration);
        Assert.False(SelectionModeEnabled(session));
        Assert.Equal(GuiMode.VideoEditor, state.CurrentMode.GuiMode);
        // The video editor's first panel is the edit panel, and its second panel is docked at the
        // bottom.
        var panels = state.CurrentMode.CreatePanels(container).ToList();
        Assert.IsType<VideoEditPanel>(panels[0].panel);
        Assert.Equal(RendererWindowHostPanelOrientation.Bottom, panels[1].orientation);

        Assert.True(await state.ResetGuiModeAsync());
        Assert.Equal(GuiMode.None, state.GuiMode);
        // Three changes, each starting from the previous mode, show that every switch leaves the
        // old mode before entering the new one.
        Assert.Equal([(GuiMode.None, GuiMode.Collaboration), (GuiMode.Collaboration, GuiMode.VideoEditor), (GuiMode.VideoEditor, GuiMode.None)], changes);
    }

    [AvaloniaFact]
    public async Task Modes_FollowTheirAvailabilityRules()
    {
        var (session, container, state) = await StartAsync();
        await using var _ = session;
        using var __ = container;

        // Web standalone export cannot be entered here, and TryEnterGuiModeAsync reports that with
        // false instead of throwing.
        Assert.False(state.CanEnterGuiMode(GuiMode.ExportWebStandalone));
        Assert.False(await state.TryEnterGuiModeAsync(GuiMode.ExportWebStandalone));

        // A GuiModeChanging handler that sets Cancel stops the entry and leaves the mode at None.
        state.GuiModeChanging += (_, e) => e.Cancel = e.NewMode == GuiMode.ViewManagement;
        Assert.False(await state.TryEnterGuiModeAsync(GuiMode.ViewManagement));
        Assert.Equal(GuiMode.None, state.GuiMode);

        // While the headset state is enabled, Collaboration is unavailable; it is switched off
        // again so later steps are not affected.
        container.Resolve<Eltador.Hmd.HmdState>().IsEnabled = true;
        Assert.False(state.CanEnterGuiMode(GuiMode.Collaboration));
        container.Resolve<Eltador.Hmd.HmdState>().IsEnabled = false;

        Assert.True(await state.TryEnterGuiModeAsync(GuiMode.PaperModelCustomization));
        // Removing access to the open document resets the mode through queued UI work, so the test
        // polls while running dispatcher jobs; afterwards Collaboration cannot be entered.
        _cad.ChangeAccess(_house, false);
        Dispatcher.UIThread.RunJobs();
        await Eventually.TrueAsync(() => { Dispatcher.UIThread.RunJobs(); return state.GuiMode == GuiMode.None; }, "mode reset");
        Assert.False(state.CanEnterGuiMode(GuiMode.Collaboration));
    }

    [Fact]
    public void LicenseFlags_StayOffWithTheRefusingLicence_AndFollowAnAllowingOne()
    {
        // The default EltadorLicense leaves all four flags checked here false and maps to the
        // generic error status.
        using var instance = new RendererHostEltadorInstance(new RecordingLoggerFactory());
        var refused = new LicenseLogic(instance, new EltadorLicense());
        Assert.False(refused.IsFeatureScreenshotAvailable || refused.IsFeatureStartEltadorAvailable || refused.IsTrial || refused.IsFeatureAiEnhancerAvailable);
        Assert.Equal(Eltador.Support.RendererLicenseStatus.GENERIC_ERROR, LicenseLogic.GetRendererLicenseStatus(new EltadorLicense()));

        // A trial licence with no error turns these features on and maps to the trial status.
        var trial = new TestLicense(LicenseType.Trial, LicenseError.NoError);
        var logic = new LicenseLogic(instance, trial);
        Assert.True(logic.IsFeatureScreenshotAvailable && logic.IsTrial && logic.IsFeatureAiEnhancerAvailable);
        Assert.Equal(Eltador.Support.RendererLicenseStatus.TRIAL, LicenseLogic.GetRendererLicenseStatus(trial));

        // Changing the type and raising SelectedLicenseChanged makes the same LicenseLogic drop
        // IsTrial, so it follows the licence's change event. A floating licence with no seat left
        // maps to the no-slot status, and an expired trial maps to trial expired.
        trial.Type = LicenseType.Floating;
        trial.Error = LicenseError.NoSeatLeft;
        trial.Change();
        Assert.False(logic.IsTrial);
        Assert.Equal(Eltador.Support.RendererLicenseStatus.NO_FLOATING_SLOT, LicenseLogic.GetRendererLicenseStatus(trial));
        Assert.Equal(Eltador.Support.RendererLicenseStatus.TRIAL_EXPIRED,
            LicenseLogic.GetRendererLicenseStatus(new TestLicense(LicenseType.Trial, LicenseError.Expired)));
    }

    /// <summary>The tests' own licence, which allows every feature.</summary>
    private sealed class TestLicense(LicenseType type, LicenseError error) : IEltadorLicense
    {
        public event EventHandler? SelectedLicenseChanged;
        /// <summary>
        /// Settable so a test can change the type and error before calling Change; the explicit
        /// interface methods below return these values.
        /// </summary>
        public new LicenseType Type { get; set; } = type;
        public new LicenseError Error { get; set; } = error;
        /// <summary>
        /// Raises SelectedLicenseChanged so that listeners such as LicenseLogic read the licence
        /// again.
        /// </summary>
        public void Change() => SelectedLicenseChanged?.Invoke(this, EventArgs.Empty);
        public Task EnsureInitializedAsync() => Task.CompletedTask;
        LicenseType IEltadorLicense.Type() => Type;
        public License.Dto.LicenseFeatureSet FeatureSet() => License.Dto.LicenseFeatureSet.Pro;
        LicenseError IEltadorLicense.Error() => Error;
        public bool IsPromo() => false;
        public bool CanBeUpgraded() => false;
        public bool IsExeExportAvailable() => true;
        public bool IsScreenshotAvailable() => true;
        public bool IsVideoAvailable() => true;
        public bool IsPanoramaAvailable() => true;
        public bool IsFeatureWebStandaloneAvailable() => true;
        public bool IsStartEltadorAvailable() => true;
        public bool IsVerasAvailable() => true;
        public bool IsAiEnhancerAvailable() => true;
        public License.Dto.LicenseData? SelectedLicense => null;
    }
}
