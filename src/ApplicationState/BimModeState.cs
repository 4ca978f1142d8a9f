/*
 * Implements the BIM mode. It is available only when the base document checks pass, no view export
 * is running and the headset state is off. Enabling blocks live updates, and disabling lifts the
 * block and turns off scene interaction. When the instance stops, the block is lifted and the mode
 * is reset directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Avalonia.Controls;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.RendererHost;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.ViewManagement;
using Eltador.ViewModels.WorldTransfer;
using Eltador.Views.Bim;
using Eltador.SceneModel;

namespace Eltador.RendererHost.ApplicationState;

public sealed class BimModeState : BaseApplicationModeState
{
    private readonly IEltadorInstance _instance;
    private readonly IHmdState _hmdState;
    private readonly ILiveUpdatesState _liveUpdatesState;
    private readonly IViewExportManager _viewExportManager;

    public BimModeState(
        IEltadorInstance instance,
        IHmdState hmdState,
        ILiveUpdatesState liveUpdatesState,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IViewExportManager viewExportManager) : base(rendererActiveDocumentObserver)
    {
        _instance = instance;
        _hmdState = hmdState;
        _liveUpdatesState = liveUpdatesState;
        _viewExportManager = viewExportManager;

        // On instance stop the mode is reset without the disable hook, so the BimMode live-update
        // blocking reason added on enable is removed in the stop handler.
        _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);

        // Headset state and export progress both gate availability, so changes to either re-raise
        // IsAvailable.
        PropertyChangedWeakEventManager.AddHandler(hmdState, OnAvailabilityChanged, this, [nameof(IHmdState.IsEnabled)]);
        PropertyChangedWeakEventManager.AddHandler(viewExportManager, OnAvailabilityChanged, this,
            [nameof(IViewExportManager.IsExportInProgress)]);
    }

    public override GuiMode GuiMode => GuiMode.Bim;

    public override bool IsAvailable => base.IsAvailable && !_viewExportManager.IsExportInProgress && !_hmdState.IsEnabled;

    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        // A single left-side panel, resolved from the mode's lifetime scope.
        yield return ((UserControl)modeLifetimeScope.Resolve<BimPanel>(), RendererWindowHostPanelOrientation.Left);
    }

    protected override Task<bool> OnTryEnableAsync()
    {
        return Task.FromResult(OnTryEnable());
    }

    protected override Task<bool> OnTryDisableAsync()
    {
        return Task.FromResult(OnTryDisable());
    }

    private bool OnTryEnable()
    {
        // Live updates stay blocked while the mode is on. The matching removal is in OnTryDisable
        // and in the stop handler.
        _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.BimMode);
        return true;
    }

    private bool OnTryDisable()
    {
        _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.BimMode);
        // Disabling also turns scene interaction off; enabling does not turn it back on here.
        SetInteractive(false);
        return true;
    }

    private static void SetInteractive(bool interactive)
    {
        if (EltadorRendererApp.Current?.MainWindow?.ViewModel.Scene is { } scene)
            scene.IsInteractionEnabled = interactive;
    }

    private void EltadorInstance_OnStopped(object? sender, EventArgs e)
    {
        _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.BimMode);
        ResetState();
        // The stop may change the base availability checks, so listeners are told to re-read
        // IsAvailable.
        RaisePropertyChanged(nameof(IsAvailable));
    }
}
