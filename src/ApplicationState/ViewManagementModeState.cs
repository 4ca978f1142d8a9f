using System;
using System.Collections.Generic;
using Autofac;
using Avalonia.Controls;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewModels;
using Eltador.ViewModels.ViewManagement;
using Eltador.Views.ViewManagement;

namespace Eltador.RendererHost.ApplicationState;

/// <summary>
/// Represents a class that defines a view management mode.
/// </summary>
public sealed class ViewManagementModeState : BaseApplicationModeState
{
    /// <summary>
    /// View export manager, capable of handling image and video export.
    /// </summary>
    private readonly IViewExportManager _viewExportManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewManagementModeState"/> class.
    /// </summary>
    /// <param name="instance">The Eltador instance to observe.</param>
    /// <param name="rendererActiveDocumentObserver">Active document observer.</param>
    /// <param name="viewExportManager">View export manager, capable of handling image and video export.</param>
    public ViewManagementModeState(
        IEltadorInstance instance,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IViewExportManager viewExportManager)
        : base(rendererActiveDocumentObserver)
    {
        // Registered weakly, so the instance does not keep this mode state alive; on stop the
        // state is reset.
        instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
        _viewExportManager = viewExportManager;
        // Availability depends only on the base conditions and export progress, so only that
        // property is observed here.
        PropertyChangedWeakEventManager.AddHandler(viewExportManager, OnAvailabilityChanged, this, nameof(IViewExportManager.IsExportInProgress));
    }

    /// <inheritdoc/>
    public override GuiMode GuiMode => GuiMode.ViewManagement;

    /// <inheritdoc/>
    public override bool IsAvailable
        => base.IsAvailable
        && !_viewExportManager.IsExportInProgress;

    /// <inheritdoc/>
    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        // This mode contributes a single panel, docked on the left.
        yield return (modeLifetimeScope.Resolve<ViewManagementPanel>(), RendererWindowHostPanelOrientation.Left);
    }

    private void EltadorInstance_OnStopped(object? sender, EventArgs e)
    {
        ResetState();
    }
}
