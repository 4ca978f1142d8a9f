// Stand-in for the notification-center client. The service runs in-process: it reads the
// notifications and their read state from its notifications file, writes the read state back,
// appends the product's events to its events file, and keeps a shown toast open for five seconds.
using Chaos.Diagnostics;
using Chaos.NotificationManager.Adapter.Dto;
using Chaos.NotificationManager.Shared;
using Newtonsoft.Json;

namespace Chaos.NotificationManager;

public sealed class NotificationManager : IAsyncDisposable
{
    private static readonly TimeSpan ToastDuration = TimeSpan.FromSeconds(5);

    private readonly string _eventsFile;
    private readonly string _notificationsFile;
    private readonly ILogSource _log;
    private readonly CancellationTokenSource _disposeCts = new();
    private readonly Lock _sync = new();
    private List<Notification> _notifications = [];

    public NotificationManager(string outputPipe, string inputPipe, ILogSource log)
    {
        _eventsFile = outputPipe;
        _notificationsFile = inputPipe;
        _log = log;
    }

    public event EventHandler<NotificationsChangedEventArgs>? NotificationsChanged;
    public event EventHandler? MainWindowClosed;
    public event EventHandler? MainWindowRequested;
    public event EventHandler<ToastReceivedEventArgs>? ToastReceived;
    public event EventHandler<ToastDisplayEventArgs>? ToastOpened;
    public event EventHandler<ToastDisplayEventArgs>? ToastClosed;

    /// <summary>
    /// Reads the notifications, reports the unread ones and the toasts to show, then listens until
    /// disposed.
    /// </summary>
    public async Task ListenForEventsAsync(CancellationToken cancellationToken)
    {
        List<Notification> toasts;
        lock (_sync)
        {
            _notifications = File.Exists(_notificationsFile)
                ? JsonConvert.DeserializeObject<List<Notification>>(File.ReadAllText(_notificationsFile)) ?? []
                : [];
            toasts = _notifications.Where(n => n.Toast && !n.Read).ToList();
        }

        _log.Log(new LogMessage(LogLevel.Information, $"{_notifications.Count} notifications read from {_notificationsFile}"));
        RaiseNotificationsChanged();
        foreach (var toast in toasts)
        {
            ToastReceived?.Invoke(this, new ToastReceivedEventArgs(this, toast.Id, toast.Title));
        }

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposeCts.Token);
        try
        {
            await Task.Delay(Timeout.Infinite, cts.Token);
        }
        catch (OperationCanceledException) when (_disposeCts.IsCancellationRequested)
        {
        }
    }

    /// <summary>The service's window lists the notifications, which marks them all read.</summary>
    public Task<MainWindowResponse> RequestMainWindowAsync(IntPtr targetWindow, PlacementRect placementRect, Theme theme,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_sync)
        {
            _notifications.ForEach(n => n.Read = true);
            Save();
        }

        AppendEvent($"main window at {placementRect} {theme}");
        RaiseNotificationsChanged();
        return Task.FromResult(new MainWindowResponse(true));
    }

    public Task SendProductStartedEventAsync(ClientInfo productInfo, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        AppendEvent("product started " + JsonConvert.SerializeObject(productInfo));
        return Task.CompletedTask;
    }

    public Task SendProductStoppedEventAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        AppendEvent("product stopped");
        return Task.CompletedTask;
    }

    internal Task<bool> DisplayToastAsync(string notificationId, string placement, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_sync)
        {
            var notification = _notifications.Find(n => n.Id == notificationId && n.Toast);
            if (notification is null || _disposeCts.IsCancellationRequested)
            {
                return Task.FromResult(false);
            }

            notification.Toast = false;
            Save();
        }

        AppendEvent($"toast {notificationId} at {placement}");
        ToastOpened?.Invoke(this, new ToastDisplayEventArgs(notificationId));
        _ = CloseToastAsync(notificationId);
        return Task.FromResult(true);
    }

    public ValueTask DisposeAsync()
    {
        _disposeCts.Cancel();
        return ValueTask.CompletedTask;
    }

    private async Task CloseToastAsync(string notificationId)
    {
        try
        {
            await Task.Delay(ToastDuration, _disposeCts.Token);
        }
        catch (OperationCanceledException)
        {
        }

        ToastClosed?.Invoke(this, new ToastDisplayEventArgs(notificationId));
    }

    private void RaiseNotificationsChanged()
    {
        NotificationsChangedEventArgs args;
        lock (_sync)
        {
            var unread = _notifications.Where(n => !n.Read).ToList();
            args = new NotificationsChangedEventArgs(unread.Count, unread.Count == 0 ? null : unread.Max(n => n.Severity));
        }

        NotificationsChanged?.Invoke(this, args);
    }

    private void Save() => File.WriteAllText(_notificationsFile, JsonConvert.SerializeObject(_notifications, Formatting.Indented));

    private void AppendEvent(string text)
    {
        lock (_sync)
        {
            File.AppendAllText(_eventsFile, $"{DateTime.Now:O} {text}{Environment.NewLine}");
        }
    }
}
