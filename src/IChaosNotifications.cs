using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Chaos.NotificationManager;
using Chaos.NotificationManager.Adapter.Dto;

namespace Eltador.RendererHost;

/// <summary>
/// The connection to the Chaos Notification Center service: the unread state it reports, its
/// toasts, and its main window.
/// </summary>
public interface IChaosNotifications : INotifyPropertyChanged, IAsyncDisposable
{
    /// <summary>The service's main window was closed.</summary>
    event EventHandler<EventArgs>? MainWindowClosed;

    /// <summary>The service asks the product to open its main window.</summary>
    event EventHandler<EventArgs>? MainWindowRequested;

    event EventHandler<NotificationsChangedEventArgs>? NotificationsChanged;

    /// <summary>A notification the service would show as a toast, once asked to.</summary>
    event EventHandler<ToastReceivedEventArgs>? ToastReceived;

    event EventHandler<ToastDisplayEventArgs>? ToastOpened;

    event EventHandler<ToastDisplayEventArgs>? ToastClosed;

    int UnreadNotificationCount { get; }

    /// <summary>The highest severity among the unread notifications; null when none is unread.</summary>
    NotificationSeverity? MaxUnreadSeverity { get; }

    Task ConnectAsync(CancellationToken cancellationToken = default);

    /// <summary>Opens the service's main window placed by the target control; true when it opened.</summary>
    Task<bool> RequestMainWindowAsync(Control target, CancellationToken cancellationToken = default);

    Task DisconnectAsync(CancellationToken cancellationToken = default);
}
