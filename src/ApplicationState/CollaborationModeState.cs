/*
 * Implements the Collaboration mode. It is available under the same extra conditions as BIM mode:
 * no view export running and the headset off. Enabling and disabling switch the renderer's
 * selection mode through the instance API, and either fails if that API is missing or the call
 * reports Fail. When the instance stops, only the local state is reset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Avalonia.Controls;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.ViewManagement;
using Eltador.Views.Collaboration;

namespace Eltador.RendererHost.ApplicationState;

public sealed class CollaborationModeState : BaseApplicationModeState
{
    private readonly IEltadorInstance _instance;
    private readonly IHmdState _hmdState;
    private readonly IViewExportManager _viewExportManager;

    public CollaborationModeState(
        IEltadorInstance instance,
        IHmdState hmdState,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IViewExportManager viewExportManager) : base(rendererActiveDocumentObserver)
    {
        _instance = instance;
        _hmdState = hmdState;
        _viewExportManager = viewExportManager;

        _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
        PropertyChangedWeakEventManager.AddHandler(hmdState, OnAvailabilityChanged, this, [nameof(IHmdState.IsEnabled)]);
        PropertyChangedWeakEventManager.AddHandler(viewExportManager, OnAvailabilityChanged, this, [nameof(IViewExportManager.IsExportInProgress)]);
    }

    public override GuiMode GuiMode => GuiMode.Collaboration;

    public override bool IsAvailable => base.IsAvailable && !_viewExportManager.IsExportInProgress && !_hmdState.IsEnabled;

    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        yield return ((UserControl)modeLifetimeScope.Resolve<CollaborationPanel>(), RendererWindowHostPanelOrientation.Left);
    }

    protected override Task<bool> OnTryEnableAsync()
    {
        return Task.FromResult(TrySetIsEnabledState(true));
    }

    protected override Task<bool> OnTryDisableAsync()
    {
        return Task.FromResult(TrySetIsEnabledState(false));
    }

    /// <summary>
    /// Sets the renderer's selection mode to the requested state through an API scope that is
    /// disposed when the method returns.
    /// </summary>
    private bool TrySetIsEnabledState(bool enabled)
    {
        using IEltadorApiScope scope = _instance.BeginApiScope();

        // Without a selection API the switch is refused in both directions, which leaves IsEnabled
        // unchanged.
        if (!scope.TryGetSelectionApi(out IEltadorSelectionApi? selectionApi))
            return false;

        selectionApi.GetSelectionModeEnabled(out bool isEnabled);
        // If the selection mode already matches, this counts as success without calling Set.
        if (isEnabled == enabled)
            return true;

        if (selectionApi.SetSelectionModeEnabled(enabled) == EltadorResult.Fail)
            return false;

        return true;
    }

    private void EltadorInstance_OnStopped(object? sender, EventArgs e)
    {
        // Resets only IsEnabled and the panels; the selection mode is not changed here.
        ResetState();
    }
}
