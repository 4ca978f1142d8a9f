/*
 * Shows a startup error to the user through the CAD host when the renderer could not start
 * normally. `Main` stores the CAD port and the exception in static fields, then starts Avalonia,
 * which constructs the app. The constructor connects to the CAD and routes the CAD's UI-request
 * events to one error dialog. When the connection drops, the app shuts itself down once Avalonia
 * is ready. A task completion source makes the dialog and the shutdown wait until framework
 * initialization is done.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Materials;
using Eltador.Cad.Remote;
using Eltador.Cad.RenderingSync;
using Eltador.Execution;
using Eltador.Localization;
using Eltador.Views;
using Eltador.Common;

namespace Eltador.RendererHost;

public class EltadorStartupErrorReporterApp : EltadorApp
{
    /// <summary>
    /// Completed by `OnFrameworkInitializationCompleted`; the disconnect handler and the dialog
    /// code await it, because neither the UI thread nor `ApplicationLifetime` is usable before
    /// then.
    /// </summary>
    private readonly TaskCompletionSource _avaloniaStartupTcs = new();

    /// <summary>
    /// These are static so that `Main` can set them before `AppBuilder` constructs the instance,
    /// which then reads them.
    /// </summary>
    private static int _cadPort;
    private static Exception? _unloggedException;
    private DialogWindow? _errorDialog;
    /// <summary>
    /// Set while a dialog is being built or shown, so that requests arriving during the awaits do
    /// not create a second dialog.
    /// </summary>
    private bool _errorDialogPending;
    private ICadEnvironment? _cadEnvironment;
    private ICad? _cad;

    public static void Main(string[] args, Exception unloggedException)
    {
        _cadPort = ApplicationArgs.Parse(args).Port;
        // Port 0 means the arguments named no CAD port.
        if (_cadPort is 0)
        {
            // No CAD connection => we can't show any UI to the user that would tell them the root
            // cause of the problem. Just exit silently.
            return;
        }
            
        _unloggedException = unloggedException;
        
        // Hides the process from the macOS dock and removes native menus, so only the dialog is
        // visible.
        var macSettings = new MacOSPlatformOptions
        {
            DisableDefaultApplicationMenuItems = true,
            DisableNativeMenus = true,
            ShowInDock = false
        };

        // With `OnExplicitShutdown`, closing the dialog does not end the process; only the
        // disconnect callback's `Shutdown` call does.
        AppBuilder.Configure<EltadorStartupErrorReporterApp>()
            .UsePlatformDetect()
            .With(macSettings)
            .StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);
    }

    public EltadorStartupErrorReporterApp()
    {
        Name = "Eltador";

        // ReSharper disable once ObjectCreationAsStatement
        _ = new RemoteCadClient(new CadRemoteLoggerFactory(new EmptyLoggerFactory()),
            cad =>
            {
                _ = cad.Environment.SetEltadorVersionAsync(System.Reflection.Assembly
                    .GetExecutingAssembly().GetName().Version?.ToString());
                _cad = cad;
                _cadEnvironment = cad.Environment;
                // Every UI request the CAD can send is redirected to the error dialog, so any user
                // action in the host shows the startup error instead of a missing feature.
                cad.RenderingSync.StartRendererRequested += DisplayErrorMessage;
                cad.RenderingSync.OpenDocumentPanelRequested += DisplayErrorMessage;
                cad.AboutDialog.OpenAboutDialogRequested += DisplayErrorMessage;
                cad.FeedbackDialog.OpenFeedbackDialogRequested += DisplayErrorMessage;
                cad.License.OpenEltadorStoreRequested += DisplayErrorMessage;
                cad.Materials.OpenMaterialEditorRequested += DisplayErrorMessage;
                cad.Materials.OpenMaterialLibraryRequested += DisplayErrorMessage;
                cad.Settings.OpenGeneralSettingsDialogRequested += DisplayErrorMessage;
                cad.License.OpenUserAreaRequested += DisplayErrorMessage;
                cad.Assets.OpenAssetLibraryRequested += DisplayErrorMessage;
                cad.Assets.LinkAssetToFamilyRequested += DisplayErrorMessage;
                cad.UploadManagement.OpenUploadManagementDialogRequested += DisplayErrorMessage;
                cad.CustomObjects.OpenCustomObjectsDialogRequested += DisplayErrorMessage;
                cad.CustomObjects.SaveNativeObjectAsExternalDocumentRequested += DisplayErrorMessage;
                cad.StoredRenderings.TakeScreenshotRequested += DisplayErrorMessage;

                return Task.CompletedTask;
            }, async reason =>
            {
                // A disconnect can arrive before Avalonia has finished starting; waiting here
                // keeps the call to `Shutdown` from running without a lifetime.
                await _avaloniaStartupTcs.Task;
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    (ApplicationLifetime as IControlledApplicationLifetime)?.Shutdown();
                });
            }) .ConnectAndRunMessageLoopAsync(_cadPort);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        base.OnFrameworkInitializationCompleted();
        // Releases every awaiter of the startup task. `SetResult` throws if it is called a second
        // time.
        _avaloniaStartupTcs.SetResult();
    }

    private void DisplayErrorMessage(object? sender, AsyncEventArgs e)
    {
        // The returned task is added to the event args, so the CAD-side request completes only
        // when the dialog is dismissed.
        e.AddAwaitedTask(Dispatcher.UIThread.Invoke(DisplayErrorMessageAsync));
    }

    private async Task DisplayErrorMessageAsync()
    {
        // A second request while the dialog is open brings the existing dialog to the front
        // instead of opening another.
        if (_errorDialog?.IsVisible is true)
        {
            _errorDialog?.ActivateAndRestore();
            return;
        }

        // A dialog is already being prepared; do not build a second one.
        if (_errorDialogPending)
        {
            return;
        }
        _errorDialogPending = true;
        
        await _avaloniaStartupTcs.Task;

        // `_cadEnvironment!` is safe to dereference here: this method is reachable only through
        // events that are subscribed after that field is set.
        if (_unloggedException is DocumentsDirectoryAccessException && OperatingSystem.IsMacOS())
        {
            var message = new FlowingText
            {
                MaxWidth = 500,
                TextWrapping = TextWrapping.Wrap,
                BaseText = Localization.Feedback.StartupError_DocumentsFolderAccess_Body,
                Items =
                {
                    new Run(Localization.Feedback.StartupError_DocumentsFolderAccess_Subtitle) {FontWeight = FontWeight.Bold},
                    new Run(_cadEnvironment!.HostBrandName),
                }
            };

            _errorDialog = MessageBox.CreateCadDialog(Localization.Feedback.StartupError_DocumentsFolderAccess_Title, message,
                footer =>
                {
                    // The button opens the macOS privacy settings pane for the Documents folder
                    // through the shell, then closes the dialog.
                    footer.WithOrdinaryButton(Localization.Feedback.Feedback_OpenSystemSettings_Button, true, false,
                            _ =>
                            {
                                var process =  new ProcessProvider();
                                var shellExecutor = new ShellExecutor(process);
                                shellExecutor.Execute("x-apple.systempreferences:com.apple.preference.security?Privacy_DocumentsFolder");
                                footer.Window.Close();
                            },
                            builder =>
                            {
                                builder.OnCondition(OperatingSystem.IsMacOS());
                            })
                        .WithOkButton(Miscellaneous.Generic_Continue_Button, builder =>
                        {
                            builder.OnCondition(OperatingSystem.IsWindows());
                        });
                });
        }
        else
        {
            // Falls back to the generic body text when no exception was passed in.
            _errorDialog = MessageBox.CreateCadDialog(Localization.Feedback.StartupError_Feedback_Title, _unloggedException?.Message
                                                                                            ?? Localization.Feedback.StartupError_Feedback_Body,
                footer =>
                {
                    footer.WithOkButton(null, null);
                },
                MessageBox.ErrorIcon); 
        }

        if (OperatingSystem.IsWindows())
        {
            if (OperatingSystem.IsWindowsVersionAtLeast(5, 0))
            {
                // Allow Avalonia's window to set itself to the foreground.
                await _cadEnvironment!.AllowSetForegroundWindowAsync(Environment.ProcessId);
            }
            _errorDialog.Opened += (sender, e) =>
            {
                if (sender is Window window)
                {
                    var handle = window.TryGetPlatformHandle();
                    if (handle != null && OperatingSystem.IsWindows())
                    {
                        // Setting `GWL_HWNDPARENT` makes the CAD host window the owner of the
                        // dialog, so the dialog stays above it.
                        User32.SetWindowLongPtr(handle.Handle, User32.GWL.GWL_HWNDPARENT, _cadEnvironment!.GetHostWindowHandle());
                    }
                }
            };
        }

        await _errorDialog.ShowAsCadDialogAsync();
        // Clearing both fields after the dialog closes lets a later request build a new dialog.
        _errorDialog = null;
        _errorDialogPending = false;
    }
    
    /// <summary>
    /// Gives the remote client a logger factory whose loggers are `EmptyLogger` instances;
    /// `GlobalLogLevel` is stored but not read here.
    /// </summary>
    private class EmptyLoggerFactory : ILoggerFactory
    {
        public LogLevel GlobalLogLevel { get; set; }
        public ILogger CreateLogger(string name) => new EmptyLogger();
    }
}
