using System.ComponentModel;
using Chaos.Eris.Avalonia;
using Eltador.AvaloniaTheme;

namespace Eltador.RendererHost;

/// <summary>
/// Shows the program's toasts over its windows, one at a time.
/// </summary>
public interface IToastNotificationService : INotifyPropertyChanged
{
    /// <summary>False while a toast is shown, a dialog is open, or the notification service shows one.</summary>
    bool CanShowNewToast { get; }

    void ShowToast(EltadorWindow targetWindow, string message, string header = null, int duration = -1, ErisIcon icon = null,
        ToastOverlayWindowOptions overlayWindowOptions = null, params ToastControl.ToastActionButton[] buttons);
}
