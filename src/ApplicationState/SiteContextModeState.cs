using System;
using System.Collections.Generic;
using Autofac;
using Avalonia.Controls;
using Avalonia.Threading;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.ViewManagement;
using Eltador.Cad;
using Eltador.Views.SiteContext;
using Eltador.SiteContext;
using System.Threading.Tasks;
using Eltador.AvaloniaTheme;

namespace Eltador.RendererHost.ApplicationState;

/// <summary>
/// Represents a class that defines a site context mode.
/// </summary>
public sealed class SiteContextModeState : BaseApplicationModeState
{
    /// <summary>
    /// View export manager, capable of handling image and video export
    /// </summary>
    private readonly IViewExportManager _viewExportManager;

    /// <summary>
    /// The Eltador hardware mode state.
    /// </summary>
    private readonly IHmdState _hmdState;

    /// <summary>
    /// The Eltador state.
    /// </summary>
    private readonly SiteContextState _siteContextState;

    /// <summary>
    /// Initializes a new instance of the <see cref="SiteContextModeState"/> class.
    /// </summary>
    /// <param name="eltadorInstance">The Eltador instance to observe.</param>
    /// <param name="rendererActiveDocumentObserver">Active document observer.</param>
    /// <param name="viewExportManager">View export manager, capable of handling image and video export.</param>
    /// <param name="hmdState">The Eltador hardware mode state.</param>
    /// <param name="siteContextState">The Eltador state.</param>
    public SiteContextModeState(
        IEltadorInstance eltadorInstance,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IViewExportManager viewExportManager,
        IHmdState hmdState,
        SiteContextState siteContextState)
        : base(rendererActiveDocumentObserver)
    {
        _viewExportManager = viewExportManager;
        _hmdState = hmdState;
        _siteContextState = siteContextState;

        eltadorInstance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
        // Availability depends on export progress and headset state, so a change to either
        // property raises the availability notification again; the weak handlers keep these
        // sources from holding this mode alive.
        PropertyChangedWeakEventManager.AddHandler(viewExportManager, OnAvailabilityChanged, this, nameof(IViewExportManager.IsExportInProgress));
        PropertyChangedWeakEventManager.AddHandler(_hmdState, OnAvailabilityChanged, this, nameof(IHmdState.IsEnabled));
    }

    /// <inheritdoc/>
    public override GuiMode GuiMode => GuiMode.SiteContext;

    /// <inheritdoc/>
    public override bool IsAvailable
        => base.IsAvailable
        && !_viewExportManager.IsExportInProgress
        && !_hmdState.IsEnabled;

    /// <inheritdoc/>
    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        var sitePanel = modeLifetimeScope.Resolve<SiteContextPanel>();
        var contextualSitePanel = modeLifetimeScope.Resolve<SiteContextContextualPanel>();
        // Copies the side panel's command bindings onto the contextual panel so that commands
        // routed from the bottom panel find the same handlers.
        contextualSitePanel.GetValue(RoutedCommand.CommandBindingsProperty).AddRange(sitePanel.GetValue(RoutedCommand.CommandBindingsProperty));
        // The side panel is yielded first and the contextual panel second; each goes to its own
        // docking side.
        yield return (sitePanel, RendererWindowHostPanelOrientation.Left);
        yield return (contextualSitePanel, RendererWindowHostPanelOrientation.Bottom);
    }

    /// <inheritdoc/>
    protected override Task<bool> OnTryEnableAsync()
    {
        // Returns false without throwing when no main window or scene exists yet, so enabling is
        // reported as failed rather than crashing.
        return Task.FromResult(SetInteractive(true));
    }

    /// <inheritdoc/>
    protected override Task<bool> OnTryDisableAsync()
    {
        return Task.FromResult(SetInteractive(false));
    }

    private static bool SetInteractive(bool interactive)
    {
        // Each step of the chain may be null at startup or shutdown; the result is null if the
        // application, window or scene is missing.
        var scene = EltadorRendererApp.Current?.MainWindow?.ViewModel.Scene;
        if (scene is not null)
        {
            scene.SiteContext.IsEditingEnabled = interactive;
            return true;
        }

        return false;
    }

    /// <summary>
    /// When the instance stops, the mode state is reset and edit mode is turned off, so a restarted
    /// instance does not begin in site editing.
    /// </summary>
    private void EltadorInstance_OnStopped(object? sender, EventArgs e)
    {
        ResetState();
        // Runs after ResetState, so the shared site state is cleared after the mode itself has
        // been reset.
        _siteContextState.IsEditModeEnabled = false;
    }
}
