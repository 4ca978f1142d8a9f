/*
 * The contract for one GUI mode. The mode is switched asynchronously, builds docked panels and
 * floating overlays from a mode-specific Autofac lifetime scope, registers services on a
 * ContainerBuilder, and may consume physical key presses.
 */
using System.ComponentModel;
using Autofac;
using Avalonia.Controls;
using Eltador.ViewModels;
using Eltador.Views;

namespace Eltador.RendererHost.ApplicationState;

public interface IApplicationModeState : INotifyPropertyChanged, IPromptSave
{
	GuiMode GuiMode { get; }
	bool IsAvailable { get; }
	/// <summary>
	/// The event carries CancelEventArgs, so handlers can request cancellation through its Cancel
	/// property.
	/// </summary>
	event EventHandler<CancelEventArgs>? PreviewModeDisable;
	Task<bool> TrySetEnabledAsync(bool enabled);
	IEnumerable<(UserControl panel, RendererWindowHostPanelOrientation orientation)> CreatePanels(ILifetimeScope modeLifetimeScope);
	IEnumerable<FloatingOverlayWindow> CreateOverlays(ILifetimeScope modeLifetimeScope, IRendererWindow renderer);

	bool TryHandleInput(Avalonia.Input.PhysicalKey key);

	void RegisterModeServices(ContainerBuilder builder);
}
