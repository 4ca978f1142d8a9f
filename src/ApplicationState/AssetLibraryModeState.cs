/*
 * Mode state for the asset library. It is available only when the base conditions hold, the HMD is
 * off and CAD does not block live updates. Enabling starts enforced live updates, enters scene
 * interaction mode and turns off the Interactions navigation method. Disabling waits for pending
 * asset changes, clears the active asset tool and undoes those three steps. If the renderer
 * instance stops while the mode is enabled, live updates are stopped and the state is reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Autofac;
using Avalonia.Controls;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.RendererApi.Interactions;
using Eltador.Renderer;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.WorldTransfer;
using Eltador.Views.RendererAssetLibrary;
using Eltador.Views.RendererAssetLibrary.Cosmos;
using Eltador.Views.RendererList;

namespace Eltador.RendererHost.ApplicationState;

public sealed class AssetLibraryModeState : BaseApplicationModeState
{
    private readonly IEltadorInstance _eltadorInstance;
    private readonly IHmdState _hmdState;
    private readonly ILiveUpdatesState _liveUpdatesState;

    public override GuiMode GuiMode => GuiMode.AssetLibrary;

    public override bool IsAvailable => base.IsAvailable
        && !_hmdState.IsEnabled
        && !_liveUpdatesState.AreLiveUpdatesBlockedByCad;

    public AssetLibraryModeState(
        IEltadorInstance instance,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IHmdState hmdState,
        ILiveUpdatesState liveUpdatesState)
        : base(rendererActiveDocumentObserver)
    {
        _eltadorInstance = instance;
        // Registered weakly with this object as the target, so the instance's Stopped event
        // reaches EltadorInstance_OnStopped.
        _eltadorInstance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);

        _hmdState = hmdState;
        _liveUpdatesState = liveUpdatesState;
        // No property-name filter is passed, so every property change on either object reaches
        // OnAvailabilityChanged.
        PropertyChangedWeakEventManager.AddHandler(_liveUpdatesState, OnAvailabilityChanged, this);
        PropertyChangedWeakEventManager.AddHandler(_hmdState, OnAvailabilityChanged, this);
    }

    /// <summary>
    /// Both panels are resolved from the mode's lifetime scope: the asset library docks left and
    /// the contextual panel docks bottom.
    /// </summary>
    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        yield return (modeLifetimeScope.Resolve<RendererCosmosAssetLibraryPanel>(), RendererWindowHostPanelOrientation.Left);
        yield return (modeLifetimeScope.Resolve<AssetLibraryContextualPanel>(), RendererWindowHostPanelOrientation.Bottom);
    }

    /// <summary>
    /// Enabling is synchronous; the result is only wrapped in a completed task.
    /// </summary>
    protected override Task<bool> OnTryEnableAsync()
    {
        return Task.FromResult(OnTryEnable());
    }

    protected override async Task<bool> OnTryDisableAsync()
    {
        // If the app, main window, scene or assets layer is missing, only the API cleanup below
        // runs.
        if (EltadorRendererApp.Current?.MainWindow?.ViewModel.Scene?.Assets is { } assetsLayer)
        {
            // Waits, with no timeout, until IsProcessingPendingChanges turns false, so disabling
            // lasts as long as that processing.
            if (assetsLayer.IsProcessingPendingChanges)
            {
                var tcs = new TaskCompletionSource();
                void OnAssetsLayerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == nameof(assetsLayer.IsProcessingPendingChanges) && !assetsLayer.IsProcessingPendingChanges)
                    {
                        tcs.SetResult();
                    }
                }

                assetsLayer.PropertyChanged += OnAssetsLayerOnPropertyChanged;

                try
                {
                    await tcs.Task;
                }
                finally
                {
                    // Removed in finally, so the handler is detached even if the wait throws.
                    assetsLayer.PropertyChanged -= OnAssetsLayerOnPropertyChanged;
                }
            }

            // reset asset tool to avoid user getting "trapped" in tool
            assetsLayer.ActiveTool = null;
        }

        // The API scope is disposed when the method returns.
        using var api = _eltadorInstance.BeginApiScope();

        // Without an interaction API the cleanup is skipped, yet disabling still reports success.
        if (api.TryGetInteractionApi(out var interactionApi))
        {
            _liveUpdatesState.StopEnforcedLiveUpdates();
            interactionApi.LeaveSceneInteractionMode();
            RendererNavigationController.SetNavigationMethodAvailability(api, RendererNavigationMethod.Interactions, true);
        }

        return true;
    }

    private void EltadorInstance_OnStopped(object sender, EventArgs e)
    {
        // A stop while disabled changes nothing.
        if (IsEnabled)
        {
            _liveUpdatesState.StopEnforcedLiveUpdates();
            ResetState();
        }
    }

    /// <summary>
    /// Refuses when CAD blocks live updates or no interaction API is available. Its three steps run
    /// in the same order that OnTryDisableAsync undoes them.
    /// </summary>
    private bool OnTryEnable()
    {
        if (_liveUpdatesState.AreLiveUpdatesBlockedByCad)
        {
            return false;
        }

        using var api = _eltadorInstance.BeginApiScope();

        if (!api.TryGetInteractionApi(out var interactionApi))
        {
            return false;
        }

        _liveUpdatesState.StartEnforcedLiveUpdates();
        interactionApi.EnterSceneInteractionMode();
        RendererNavigationController.SetNavigationMethodAvailability(api, RendererNavigationMethod.Interactions, false);

        return true;
    }
}
