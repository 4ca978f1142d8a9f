/*
 * Exercises the notifications client and the toast service through the container. A notifications
 * JSON file is written at the location NotificationServiceLocator reports before the client
 * connects. The first test checks the unread count and highest unread severity, and that running
 * OpenNotificationsCommand marks everything read. It also checks that displaying a received toast
 * takes the only toast slot. The second test checks that a program toast waits while a modal
 * dialog is open, then appears, and frees the slot when closed. The third test checks that
 * disconnecting writes a stop event and refuses the window, and that reconnecting reads the file
 * again.
 */
using Autofac;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Chaos.NotificationManager;
using Chaos.NotificationManager.Adapter.Dto;
using Chaos.NotificationManager.Client;
using Eltador.Accounts.Services;
using Eltador.AvaloniaTheme;
using Eltador.EltadorSettings.Localization;
using Eltador.License;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.EltadorSettings;
using Eltador.RendererHost.Tests.Commands;
using Eltador.RendererHost.Tests.Renderer;

namespace Eltador.RendererHost.Tests.Services;

/// <summary>
/// The notification service's replacement keeps one notifications file, so these run one at a time.
/// </summary>
public class NotificationsTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own host object.
    /// </summary>
    private readonly TestCad _cad = new();

    /// <summary>
    /// Initialises the account manager before returning; the caller disposes both the session and
    /// the container.
    /// </summary>
    private async Task<(RendererSession Session, IContainer Container)> BuildAsync()
    {
        var session = new RendererSession();
        var container = RendererContainer.Build(session, _cad, new TestDirectories(TestEnvironment.NewTempDirectory()), builder =>
        {
            // As RendererHostModule registers them, with the notifications the app would register.
            builder.RegisterType<ToastNotificationService>().As<IToastNotificationService>().SingleInstance();
            builder.RegisterType<ChaosNotifications>().As<IChaosNotifications>().SingleInstance();
            builder.RegisterType<OpenNotificationsCommand>();
            builder.RegisterType<VersionReader>().As<IVersionReader>();
            builder.RegisterType<LanguagesProvider>().As<ILanguagesProvider>().SingleInstance();
            builder.RegisterType<CgAuthInfoProvider>().As<ICgAuthInfoProvider>();
            builder.RegisterType<FingerprintProvider>().As<IFingerprintProvider>();
            builder.RegisterType<ChaosAccountManager>().As<IChaosAccountManager>().SingleInstance();
        });
        await container.Resolve<IChaosAccountManager>().EnsureInitializedAsync();
        return (session, container);
    }

    private static void WriteNotifications(string json)
    {
        // Blocks until the locator answers; only the second path, the notifications file, is used
        // here, while the first is the events file read by the disconnect test.
        var (_, notificationsFile) = NotificationServiceLocator.LocateAsync(CancellationToken.None).Result;
        File.WriteAllText(notificationsFile, json);
    }

    [AvaloniaFact]
    public async Task UnreadNotifications_ShowOnTheCommand_OpenItsWindow_AndTheirToastBlocksFurtherToasts()
    {
        WriteNotifications("""
            [{ "Id": "update", "Severity": "warning", "Toast": true },
             { "Id": "outage", "Severity": "error" },
             { "Id": "old", "Severity": "error", "Read": true }]
            """);
        var (session, container) = await BuildAsync();
        await using var _ = session;
        await using var __ = container;
        var notifications = container.Resolve<IChaosNotifications>();
        var toastService = container.Resolve<IToastNotificationService>();
        var toasts = new List<ToastReceivedEventArgs>();
        notifications.ToastReceived += (_, e) => toasts.Add(e);

        await notifications.ConnectAsync();

        // Two unread entries, because "old" is marked read; the highest unread severity is error,
        // from "outage", above the warning from "update".
        Assert.Equal((2, NotificationSeverity.error), (notifications.UnreadNotificationCount, notifications.MaxUnreadSeverity));
        var button = new Button();
        var window = new EltadorWindow { Content = button, Width = 300, Height = 200 };
        window.Show();
        // Passes the button as the command's Control constructor argument.
        var command = container.Resolve<OpenNotificationsCommand>(TypedParameter.From<Control>(button));
        Assert.True(command.Unread && command.Alert);

        await command.ExecuteAsync(null);

        Assert.True(command.IsActive);
        Assert.False(command.Unread);
        Assert.Equal(0, notifications.UnreadNotificationCount);

        // The renderer window asks the service to show a toast only while the program may show one.
        var toast = Assert.Single(toasts);
        Assert.True(toastService.CanShowNewToast);
        // Displaying this toast takes the single slot, so no further toast may be shown
        // afterwards.
        Assert.True(await toast.RequestToastDisplay(0, AnchorPoint.BottomRight, new Point { X = -15, Y = -15 }, Theme.Light, CancellationToken.None));
        Assert.False(toastService.CanShowNewToast);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ProgramToast_WaitsWhileADialogIsOpen_AndFreesTheSlotWhenItCloses()
    {
        var (session, container) = await BuildAsync();
        await using var _ = session;
        await using var __ = container;
        var toastService = container.Resolve<IToastNotificationService>();
        var owner = new EltadorWindow();
        owner.Show();
        var dialog = new Window();
        // The dialog's task is not awaited yet; it completes once the dialog is closed below.
        var dialogClosed = dialog.ShowDialog(owner);
        Assert.False(toastService.CanShowNewToast);

        toastService.ShowToast(owner, "Saved", "Export");

        // While the modal dialog is open, the toast is held back and no overlay window exists.
        Assert.Empty(owner.OwnedWindows.OfType<ToastOverlayWindow>());
        dialog.Close();
        await dialogClosed;
        var overlay = Assert.Single(owner.OwnedWindows.OfType<ToastOverlayWindow>());
        var toast = Assert.IsType<ToastControl>(overlay.Toast);
        Assert.Equal(("Export", "Saved"), (toast.Title, toast.Message));
        // The slot stays taken for as long as the toast is on screen.
        Assert.False(toastService.CanShowNewToast);

        await toast.CloseAsync();

        Assert.True(toastService.CanShowNewToast);
        Assert.Empty(owner.OwnedWindows.OfType<ToastOverlayWindow>());
        owner.Close();
    }

    [AvaloniaFact]
    public async Task Disconnect_ReportsTheStop_RefusesTheWindow_AndALaterConnectReadsAgain()
    {
        WriteNotifications("""[{ "Id": "tip", "Severity": "info" }]""");
        var (session, container) = await BuildAsync();
        await using var _ = session;
        await using var __ = container;
        var notifications = container.Resolve<IChaosNotifications>();
        await notifications.ConnectAsync();

        await notifications.DisconnectAsync();

        var (eventsFile, _) = await NotificationServiceLocator.LocateAsync(CancellationToken.None);
        // Disconnecting appends a line ending in "product stopped" to the events file.
        Assert.EndsWith("product stopped", File.ReadAllLines(eventsFile).Last());
        await Assert.ThrowsAsync<InvalidOperationException>(() => notifications.RequestMainWindowAsync(new Button()));
        WriteNotifications("""[{ "Id": "tip", "Severity": "info" }, { "Id": "news", "Severity": "warning" }]""");
        await notifications.ConnectAsync();
        // The second file adds an unread warning, so reconnecting must report two unread entries
        // with warning as the highest severity, which shows the file was read again.
        Assert.Equal((2, NotificationSeverity.warning), (notifications.UnreadNotificationCount, notifications.MaxUnreadSeverity));
    }
}
