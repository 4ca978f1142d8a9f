/*
 * Application state with change notification that exposes the active GUI mode and an async dialog
 * whose footer a caller callback builds.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Eltador.AvaloniaTheme;
using Eltador.ViewModels;

namespace Eltador.RendererHost.ApplicationState;

public interface IGuiApplicationState : IApplicationState, INotifyPropertyChanged
{
	IApplicationModeState CurrentMode { get; }
	Task<DialogResult> ShowDialogAsync(string title, object? content, System.Action<MessageBoxFooterBuilder> footerFactory, Control? leftContent = null);
}
