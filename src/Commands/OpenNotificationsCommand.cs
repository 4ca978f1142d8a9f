/*
 * Opens the notification center's main window after authentication and mirrors unread state on the
 * toolbar button. Unread, Alert and the tooltip are recomputed whenever the service reports a
 * change in maximum unread severity or unread count. The service can also ask for its main window
 * or report it closed, which runs the open logic or clears IsActive. Opening shows a wait cursor,
 * gives up after the connection timeout, and shows an error dialog only if no window was active.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Chaos.NotificationManager.Adapter.Dto;
using Eltador.Localization;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.Accounts.Services;
using Eltador.AvaloniaTheme;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

public class OpenNotificationsCommand : AuthenticatedEltadorUiCommand
{
    /// <summary>
    /// When this expires, the token passed to RequestMainWindowAsync is cancelled.
    /// </summary>
    private static readonly TimeSpan ServiceConnectionTimeout = TimeSpan.FromSeconds(4);

    private readonly Control _owner;
    private readonly IChaosNotifications _chaosNotifications;

    private bool _alert;
    public bool Alert
    {
        get => _alert;
        private set => SetProperty(ref _alert, value);
    }

    private bool _unread;
    public bool Unread
    {
        get => _unread;
        private set => SetProperty(ref _unread, value);
    }

    public OpenNotificationsCommand(Control owner, IChaosNotifications chaosNotifications, ILogger logger, IAutoQaPerformanceLogger autoQaPerformanceLogger, IChaosAccountManager chaosAccountManager) : base(owner, logger, autoQaPerformanceLogger, chaosAccountManager)
    {
        Title = Commands.Notifications_Title;
        _owner = owner;
        _chaosNotifications = chaosNotifications;

        OnNotificationsChanged();

        PropertyChangedWeakEventManager.AddHandler(_chaosNotifications, (_, _) => OnNotificationsChanged(), this, nameof(IChaosNotifications.MaxUnreadSeverity), nameof(IChaosNotifications.UnreadNotificationCount));

        // This calls OnExecuteAsync directly rather than ExecuteAsync, so the path has no
        // dispatcher marshalling, no timing event and no base error handler, and its task is not
        // awaited.
        _chaosNotifications.MainWindowRequested += WeakEventHandler.Build<EventArgs>(
            (_, _) => OnExecuteAsync(null),
            this,
            h => _chaosNotifications.MainWindowRequested -= h);

        _chaosNotifications.MainWindowClosed += WeakEventHandler.Build<EventArgs>(
            (_, _) => IsActive = false,
            this,
            h => _chaosNotifications.MainWindowClosed -= h);
    }

    private void OnNotificationsChanged()
    {
        // Example: a maximum severity of warning gives Unread true and Alert false, error gives
        // both true, and null gives both false.
        Unread = _chaosNotifications.MaxUnreadSeverity != null;
        Alert = _chaosNotifications.MaxUnreadSeverity == NotificationSeverity.error;
        ToolTip = string.Format(Commands.Notifications_HelpText, _chaosNotifications.UnreadNotificationCount);
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // If authentication is not confirmed, the command ends without opening anything.
        var isAuthenticated = await EnsureAuthenticatedAsync();
        if (!isAuthenticated)
        {
            return;
        }

        // The previous cursor is saved so the finally block restores it after success, timeout or
        // failure.
        var prevCursor = _owner.Cursor;

        // Prevent a possible timeout from being visible on large data sets
        _owner.Cursor = new Cursor(StandardCursorType.Wait);

        using var timeoutCts = new System.Threading.CancellationTokenSource(ServiceConnectionTimeout);

        try
        {
            // IsActive takes the service's result; if the call throws, IsActive keeps its old
            // value.
            IsActive = await _chaosNotifications.RequestMainWindowAsync(_owner, timeoutCts.Token);
        }
        catch (Exception ex)
        {
            // Cancellation counts as a timeout only when this method's own token fired; any other
            // cancellation is logged as an exception.
            if (ex is OperationCanceledException && timeoutCts.IsCancellationRequested)
            {
                _logger.LogWarning("Timeout when requesting main window from Chaos Notification Center service.");
            }
            else
            {
                _logger.LogException(ex);
            }

            // IsActive still holds its earlier value here, so the error dialog appears only when
            // the window was not already open.
            if (!IsActive)
            {
                await MessageBox.ShowAsync(Window, Title, Commands.Notifications_ServiceError, builder => builder.WithOkButton(), MessageBox.ErrorIcon);
            }
        }
        finally
        {
            _owner.Cursor = prevCursor;
        }
    }
}
