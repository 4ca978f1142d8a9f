using System.Globalization;
using System.Net.Sockets;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Logging;
using Avalonia.Platform.Storage;
using Autofac;
using Eltador.AvaloniaTheme;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.BasicTypes;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Remote;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.ExtensionMethods;
using Eltador.FeatureFlags;
using Eltador.FileSystem;
using Eltador.License.Services;
using Eltador.Localization;
using Eltador.RendererHost.ClickTracking;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Configuration;
using Eltador.RendererHost.LogCollection;
using Eltador.ViewModels;
using Eltador.ViewModels.Licensing;
using Eltador.ViewModels.ViewManagement;
using Eltador.Views;
using Eltador.Views.Licensing;
using Eltador.Views.MaterialLibrary;
using Eltador.Views.Materials;
using Avalonia.Threading;
using Eltador.Views.Assets;
using Eltador.Views.Assets.Cosmos;
using Eltador.Views.Revit;
using Eltador.Views.Settings.Account;
using Eltador.Views.ViewManagement.Cad;

namespace Eltador.RendererHost;

/// <summary>
/// Represents the Eltador renderer Avalonia app instance.
/// It must contain only Renderer code and be independent of the Avalonia platform.
/// </summary>
public class EltadorRendererApp : EltadorApp
{
    /// <summary>
    /// Main returns without starting Avalonia once the restart count passed on the command line
    /// exceeds this. So at most attempts 0 through 10 actually run.
    /// </summary>
    private const int MaxRestartAttempts = 10;

    /// <summary>
    /// A key for flagging Exceptions that have been logged at the top level, to prevent duplicate logging.
    /// </summary>
    public const string StartupErrorLoggedKey = "EltadorRendererApp_StartupErrorLogged";

    /// <summary>
    /// Completed when the connect callback receives an ICad and faulted if no port was passed or
    /// the message loop exits with an error. It may be set only once: the fault path uses
    /// TrySetException because SetResult may already have run.
    /// </summary>
    private readonly TaskCompletionSource<ICad> _cadConnectionTaskCompletionSource = new();
    /// <summary>
    /// Completed by OnCadConnectedAsync once platform setup and click tracking are done. Every
    /// CAD-driven window request awaits it first, so no window opens before that setup. It faults
    /// instead if that setup throws.
    /// </summary>
    private readonly TaskCompletionSource _avaloniaStartup = new();

    /// <summary>
    /// otherwise, when we open the renderer, we will receive two export requests.
    /// </summary>
    /// <remarks>
    /// (Yes, it is safe from race conditions.)
    /// </remarks>
    private bool _exportingViewport;
    private static readonly ILogger AppLogger;
    private static int _cadPort;
    private readonly TaskScheduler _uiThreadScheduler;
    private static string? _appUserModelId;

    internal Task? StartRendererTask { get; private set; }
    private static IContainer RootContainer { get; }
    private static ILifetimeScope RendererHostLifetimeScope { get; }
    public static int RestartAttempt { get; private set; }

    /// <summary>
    /// Captured in the static initializer, before the static constructor body replaces the thread
    /// culture with the UI language. So it keeps the user's OS formatting culture.
    /// </summary>
    public static CultureInfo UserFormattingCulture { get; } = CultureInfo.CurrentCulture;

    static EltadorRendererApp()
    {
        // The root container holds only logging, the file system provider and feature flags.
        // Everything else is registered in the child scope below, so a failure there still leaves
        // a logger to report it.
        var builder = new ContainerBuilder();
        var loggerFactory = new LoggerFactory("RendererHost", typeof(EltadorRendererApp).Assembly);
        builder.RegisterModule(new NamedLoggerFactoryModule(loggerFactory));
        builder.RegisterType<NativeFileSystemProvider>().As<IFileSystemProvider>().SingleInstance();
        builder.RegisterModule<FeatureFlagsModule>();

        RootContainer = builder.Build();
        ILogger logger = AppLogger = RootContainer.ResolveLogger(nameof(RendererHost));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => logger.LogInformation("Process Exit");
        AppDomain.CurrentDomain.AssemblyLoad += (_, e) => logger.LogDebug("Assembly Load: " + e.LoadedAssembly.FullName);
        // Every thrown exception, caught or not, is logged at Trace level. This makes the log
        // verbose whenever Trace is enabled.
        AppDomain.CurrentDomain.FirstChanceException += (_, e) => logger.LogException(e.Exception, "Exception thrown", level: LogLevel.Trace);
        TaskScheduler.UnobservedTaskException += (_, e) => logger.LogException(e.Exception, "Unobserved Task Exception");
        WeakEventHandler.FinalizerUnsubscribeException += (_, e) => logger.LogException((Exception)e.ExceptionObject, "Weak unsubscription failed");

        try
        {
            // Note: this is used to resolve RendererHostModule registrations.
            RendererHostLifetimeScope = RootContainer.BeginLifetimeScope(nameof(EltadorRendererApp), builder => builder.RegisterModule<RendererHostModule>());

            // Initialize the culture. Keep in sync with AutofacExtensions.SetLanguage();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RendererHostLifetimeScope.Resolve<ILanguagesProvider>().ActiveLanguage;
            // Copies the resolved language into the defaults for new threads. Without this, thread
            // pool continuations would format with the OS culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture;
        }
        catch (Exception ex)
        {
            // Marks the exception as already logged so top-level handlers further up can skip
            // logging it a second time. The key is the public constant StartupErrorLoggedKey.
            ex.Data[StartupErrorLoggedKey] = true;
            AppLogger.LogException(ex, "RendererHostModule startup failure", LogLevel.Critical);
            // The static constructor is rethrowing, so the type becomes unusable. The root
            // container is disposed here because nothing else will reach it.
            RootContainer.Dispose();
            throw;
        }

        // This handler is attached only after the scope is built successfully. A startup failure
        // above is logged by the catch block instead, not twice.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => logger.LogException((Exception)e.ExceptionObject, "Unhandled Exception", LogLevel.Critical);
        _ = Task.Run(() => LogFileCleaner.DeleteOldFiles(loggerFactory.Directory));
    }

    public RendererWindow? MainWindow
    {
        get => base.MainWindow as RendererWindow;
        private set => base.MainWindow = value;
    }

    [STAThread]
    internal static void Main(string[] args)
    {
        var appArgs = ApplicationArgs.Parse(args);
        // RestartAttempt comes from the command line. For example, a value of 11 stops here and
        // the process exits with nothing shown.
        if (appArgs.RestartAttempt > MaxRestartAttempts)
        {
            AppLogger.LogWarning($"Giving up after {MaxRestartAttempts} restart attempts");
            return;
        }

        AppLogger.LogInformation("Starting Avalonia");
        var versionReader = RendererHostLifetimeScope.Resolve<IVersionReader>();
        string? productVersionString = versionReader.ReadProductVersion();
        AppLogger.LogInformation("Eltador Product Version: " + productVersionString);
        AppLogger.LogInformation("Eltador Renderer binaries directory: '" + ApplicationDirectories.RendererBinaries + "'.");

        _cadPort = appArgs.Port;
        RestartAttempt = appArgs.RestartAttempt;

        // Routes Avalonia's own log output into the same sink as the renderer host.
        Logger.Sink = RendererHostLifetimeScope.Resolve<ILogSink>();

        var macOSPlatformOptions = new MacOSPlatformOptions
                                   {
                                       DisableDefaultApplicationMenuItems = true,
                                       DisableNativeMenus = true,
                                       ShowInDock = false
                                   };

        AppBuilder.Configure<EltadorRendererApp>()
                  .UsePlatformDetect()
                  .With(macOSPlatformOptions)
                  .WithInjectedResourcesFrom(RendererHostLifetimeScope)
                  .StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);
    }

    public EltadorRendererApp()
    {
        Name = "Eltador";

        // This is a bit obscure: the EventHandlers installed by Autofac are invoked before the app construktor code is called.
        AvaloniaSynchronizationContext.InstallIfNeeded();

        // Used typesafely with tasks - we need a "pure" uiThread version so that no task is
        // scheduled on a thread pool thread.

        _uiThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext();

        // A port of 0 means no port argument was given. Faulting the connection task here keeps
        // CadConnectionTask from never completing. OnFrameworkInitializationCompleted then shows
        // the direct-launch error instead.
        if (_cadPort == 0)
        {
            _cadConnectionTaskCompletionSource.SetException(new InvalidOperationException("No Cad port provided."));
        }
        else
        {
            AppLogger.LogInformation("Connecting to CAD");
            var loggerFactory = new CadRemoteLoggerFactory(RendererHostLifetimeScope.Resolve<ILoggerFactory>());
            new RemoteCadClient(loggerFactory, cad =>
                                               {
                                                   AppLogger.LogInformation("CAD connection acquired");

                                                   // Set the Eltador version in all cases - even if CAD isn't expecting it. We may want to use it in error reports.
                                                   var versionReader = RendererHostLifetimeScope.Resolve<IVersionReader>();
                                                   string eltadorVersion = versionReader.ReadProductVersion();
                                                   cad.Environment.SetEltadorVersionAsync(eltadorVersion).ContinueWith(t =>
                                                                                                                           AppLogger.LogException(t.Exception!, "Could not send Eltador version to ICad",
                                                                                                                                                  level: LogLevel.Warning),
                                                                                                                       TaskContinuationOptions.OnlyOnFaulted);

                                                   // The result is set before the event subscriptions
                                                   // below. Any handler that reads
                                                   // CadConnectionTask.Result therefore finds it
                                                   // already completed.
                                                   _cadConnectionTaskCompletionSource.SetResult(cad);
                                                   cad.RenderingSync.StartRendererRequested += OnStartRendererRequested;
                                                   cad.RenderingSync.OpenDocumentPanelRequested += OnOpenDocumentPanelRequested;
                                                   cad.AboutDialog.OpenAboutDialogRequested += ShowSingleInstanceWindow<AboutWindow>;
                                                   cad.FeedbackDialog.OpenFeedbackDialogRequested += ShowSingleInstanceWindow<FeedbackWindow>;
                                                   cad.License.OpenEltadorStoreRequested += OnOpenStoreRequested;
                                                   cad.Materials.OpenMaterialEditorRequested += OnOpenMaterialEditorRequested;
                                                   cad.Materials.OpenMaterialLibraryRequested += ShowSingleInstanceWindow<MaterialLibraryWindow>;
                                                   cad.Settings.OpenGeneralSettingsDialogRequested += ShowSingleInstanceWindow<Views.GeneralSettings.GeneralSettingsWindow>;
                                                   cad.License.OpenUserAreaRequested += OnOpenUserAreaRequested;
                                                   cad.Assets.OpenAssetLibraryRequested += OnOpenAssetLibraryRequested;
                                                   cad.Assets.LinkAssetToFamilyRequested += OnLinkAssetToFamilyRequested;
                                                   cad.UploadManagement.OpenUploadManagementDialogRequested += OnOpenUploadManagementRequested;
                                                   cad.CustomObjects.OpenCustomObjectsDialogRequested += ShowSingleInstanceWindow<Views.CustomObjects.CustomObjectsWindow>;
                                                   cad.CustomObjects.SaveNativeObjectAsExternalDocumentRequested += CustomObjects_SaveNativeObjectAsExternalDocumentRequested;
                                                   cad.StoredRenderings.TakeScreenshotRequested += OnStoredRenderingsScreenshotRequested;

                                                   // It should be resolved somewhere first so that it has dependencies injected
                                                   RendererHostLifetimeScope.Resolve<IFavoriteViewProvider>();
                                                   if (OperatingSystem.IsWindows())
                                                   {
                                                       Dispatcher.UIThread.Post(() =>
                                                                                {
                                                                                    // These are resolved here to be launched when the app starts
                                                                                    RendererHostLifetimeScope.Resolve<LiveUpdatesLostNotification>();
                                                                                    RendererHostLifetimeScope.Resolve<ApiBlockedNotification>();
                                                                                });

                                                       // The view panel and the sound source command are
                                                       // wired only when running in SketchUp on Windows. In
                                                       // other hosts, OpenViewPanelRequested has no
                                                       // subscriber here.
                                                       if (cad.Environment.HostCad == HostCad.SketchUp)
                                                       {
                                                           cad.Views.OpenViewPanelRequested += Views_OpenViewPanelRequested;
                                                           RendererHostLifetimeScope.Resolve<SoundSourcePlacementCommand>();
                                                       }
                                                   }

                                                   return Task.CompletedTask;
                                               },
                                 reason =>
                                 {
                                     AppLogger.LogInformation($"CAD connection lost. Reason: {reason}");
                                     // Posted to the UI thread because ShutdownAsync drives
                                     // Avalonia application lifetime calls.
                                     Dispatcher.UIThread.Post(BeginShutdown);
                                     return Task.CompletedTask;
                                 }).ConnectAndRunMessageLoopAsync(_cadPort)
                                   .ContinueWith(t =>
                                                 {
                                                     AppLogger.LogException(t.Exception!.InnerException!, "Cad connection exited with an error");
                                                     // Uses TrySet because the connection may already
                                                     // have succeeded and later fail in the message loop.
                                                     // In that case SetException would throw.
                                                     _cadConnectionTaskCompletionSource.TrySetException(t.Exception.InnerException!);
                                                 }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public Task<ICad> CadConnectionTask => _cadConnectionTaskCompletionSource.Task;
    public static EltadorRendererApp? Current => Application.Current as EltadorRendererApp;

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.ShutdownRequested += async (sender, e) =>
                                         {
                                             // The ShutdownManager is resolved per call. If
                                             // shutdown was already running, the task it returns
                                             // may already be complete and the close simply
                                             // proceeds.
                                             Task shutdownTask = RendererHostLifetimeScope.Resolve<ShutdownManager>().RequestShutdownAsync();

                                             // Block shutdown until done
                                             if (!shutdownTask.IsCompleted)
                                             {
                                                 // If cleanup is still running, this close is
                                                 // cancelled and Shutdown is issued again once
                                                 // cleanup finishes. That second request finds a
                                                 // completed task and lets the exit go through.
                                                 e.Cancel = true;
                                                 await shutdownTask;

                                                 // Exit the app after cleanup is finished
                                                 (ApplicationLifetime as IControlledApplicationLifetime)?.Shutdown();
                                             }
                                         };

            desktop.Exit += (a, b) =>
                            {
                                // These two actions will run on a thread pool thread and will require finalizers to run to clean up remaiing references.
                                // The UI thread will continue to turn the message loop while that happens.  The methods will block either until a timeout is
                                // reached or until everything is torn down.
                                RunDispatcherUntilTaskCompletes(RendererHostLifetimeScope.DisposeAsync().AsTask());
                                // The child scope is disposed before the root container because
                                // its registrations depend on root services such as logging.
                                RunDispatcherUntilTaskCompletes(RootContainer.DisposeAsync().AsTask());
                            };

            if (_cadPort == 0)
            {
                // This logic started out as a sanity check: our app tries to connect to CAD on startup, and CAD is (REQUIRED to be) expected to start renderer
                // and close the connection after passing on the port argument.  But everything would actually fail in CAD if this couldn't happen correctly,
                // and if CAD weren't able to launch renderer at all, we wouldn't even reach this point of execution.  So it evolved into an EULA-required check.
                EltadorWindow window = CreateParkingWindow();
                // Shows the error over an invisible parking window, then shuts down on the UI
                // thread once the box is closed.
                _ = MessageBox.ShowAsync(window, "Eltador", Miscellaneous.StartupError_LaunchedDirectly, b => b.WithOkButton())
                              .ContinueWith(_ => BeginShutdown(), _uiThreadScheduler);
            }
            else
                CadConnectionTask.ContinueWith(OnCadConnectedAsync, _uiThreadScheduler);
        }

        base.OnFrameworkInitializationCompleted();
    }

    public T ResolveWindow<T>() where T : EltadorWindow => RendererHostLifetimeScope.Resolve<T>();

    #region Event Handlers

    /// <summary>
    /// Fire-and-forget. ShutdownAsync returns early if a shutdown is already in progress, so
    /// calling this more than once does nothing extra.
    /// </summary>
    private void BeginShutdown() => _ = ShutdownAsync();

    private async Task ShutdownAsync(int exitCode = 0)
    {
        // Guards against a second RequestShutdownAsync and a second Shutdown call when several
        // triggers arrive, such as connection loss and a window close.
        if (RendererHostLifetimeScope.Resolve<ShutdownManager>().IsShutdownRequested)
            return;

        await RendererHostLifetimeScope.Resolve<ShutdownManager>().RequestShutdownAsync();
        (ApplicationLifetime as IControlledApplicationLifetime)?.Shutdown(exitCode);
    }

    /// <summary>
    /// Failures only log a warning. The settings then keep their built-in defaults, and startup
    /// does not depend on GPU detection.
    /// </summary>
    private async Task ConfigureSettingsDefaultsAsync()
    {
        try
        {
            var gpuProfileProvider = RendererHostLifetimeScope.Resolve<IGpuProfileProvider>();
            IGpuProfile primaryGpuProfile = await gpuProfileProvider.GetPrimaryGpuProfileAsync();
            Setting.RenderQuality.DefaultRenderQuality = primaryGpuProfile.DefaultQualityLevel;

            // Workaround: FV-14230. Settings defaults should be platform independent - but currently we have to set this to "false" to match settings value that were already set by Eltador v3.12
            Setting.SwrtRayTracedSunShadowsWalkthrough.DefaultSwrtRayTracedSunShadowsWalkthrough = primaryGpuProfile.IsHardwareRaytracingSupported;
        }
        catch (Exception ex)
        {
            AppLogger.LogException(ex, "Configure Renderer Defaults: FAIL", LogLevel.Warning);
        }
    }

    private void CustomObjects_SaveNativeObjectAsExternalDocumentRequested(object sender, SaveNativeObjectAsExternalDocumentRequestEventArgs e)
    {
        IProjectSettings projectSettings = RendererHostLifetimeScope.Resolve<IProjectSettings>();
        var defaultFolder = projectSettings.GetLastUsedPath("ExternalDocumentSelector");

        e.AddAwaitedTask(Dispatcher.UIThread.InvokeAsync(async () =>
                                                         {
                                                             // Waits for UI initialization to complete before any
                                                             // window is created, even when CAD sends this
                                                             // request early.
                                                             await _avaloniaStartup.Task;
                                                             EltadorWindow window = CreateParkingWindow();
                                                             // The parking window exists only to own the file
                                                             // picker. It is hidden (but stays shown on Linux, where
                                                             // the managed picker needs a visible owner) and always
                                                             // closed in finally, even if the picker throws.
                                                             if (!OperatingSystem.IsLinux())
                                                                 window.Hide();

                                                             IStorageFile? file;
                                                             try
                                                             {
                                                                 file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                                                                                                                          {
                                                                                                                              SuggestedStartLocation = await window.StorageProvider.TryGetFolderFromPathAsync(defaultFolder),
                                                                                                                              SuggestedFileName = e.NameHint + ".skp",
                                                                                                                              FileTypeChoices = (SketchUp.ExportedModels_Name + "|*.skp").GetFilePickerTypesList(),
                                                                                                                              Title = SketchUp.Commands_ExternalDocument_Title
                                                                                                                          });
                                                             }
                                                             finally
                                                             {
                                                                 window.Close();
                                                             }

                                                             if (file != null)
                                                             {
                                                                 // This only runs when a file was chosen, so
                                                                 // cancelling the picker keeps the last used folder
                                                                 // unchanged. It assumes a local file system path.
                                                                 projectSettings.SetLastUsedPath("ExternalDocumentSelector", Path.GetDirectoryName(file.TryGetLocalPath()!)!);
                                                                 // CadConnectionTask is already completed here,
                                                                 // because this handler is only subscribed from
                                                                 // inside the connection callback.
                                                                 await CadConnectionTask.Result.CustomObjects.SaveNativeObjectAsExternalDocumentAsync(e.Document, e.NativeObjectId, file.TryGetLocalPath()!);
                                                             }
                                                         }));
    }

    private void OnStoredRenderingsScreenshotRequested(object? sender, TakeScreenshotRequestEventArgs e)
    {
        // we need to marshal to the  UI thread, otherwise the grabbed screenshot won't contain the UI
        var taskToAwait = Dispatcher.UIThread.InvokeAsync(() =>
                                                          {
                                                              Task? screenshotTask = MainWindow?.TakeScreenshotIntoDocumentAsync();
                                                              if (screenshotTask == null)
                                                                  throw new InvalidOperationException("Renderer window not open.");
                                                              return screenshotTask;
                                                          });

        // Wait for this task before returning to CAD
        e.AddAwaitedTask(taskToAwait);
    }

    [SupportedOSPlatform("windows")]
    private void Views_OpenViewPanelRequested(object? sender, OpenViewPanelRequestedEventArgs e)
    {
        // The continuation runs on the UI scheduler and returns a Task; Unwrap makes CAD wait for
        // the whole panel display, not just for its scheduling.
        e.AddAwaitedTask(_avaloniaStartup.Task.ContinueWith(
                                                            async t =>
                                                            {
                                                                await t;
                                                                var windowManager = RendererHostLifetimeScope.Resolve<SingleInstanceWindowManager<ViewListWindow>>();
                                                                using ILifetimeScope scope = RendererHostLifetimeScope.BeginLifetimeScope(nameof(Views_OpenViewPanelRequested),
                                                                                                                                          builder => builder.RegisterInstance(e));
                                                                await windowManager.ShowAsync(scope,
                                                                                              w => w.RendererAction = MainWindow != null
                                                                                                                          ? MainWindow.PromptForUnsavedChangesAsync
                                                                                                                          : () => Task.FromResult(true),
                                                                                              null);
                                                            }, _uiThreadScheduler).Unwrap());
    }

    /// <summary>
    /// The window is zero-sized and fully transparent, with no taskbar entry or decorations, so
    /// showing it puts nothing visible on screen. The caller must close it.
    /// </summary>
    internal static EltadorWindow CreateParkingWindow()
    {
        var window = new EltadorWindow
                     {
                         Width = 0,
                         Height = 0,
                         Opacity = 0,
                         ShowInTaskbar = false,
                         SystemDecorations = SystemDecorations.None,
                         WindowStartupLocation = WindowStartupLocation.CenterScreen // Prevent it from popping up next to the mouse.
                     };
        // This window has no real purpose; it serves as an invisible parking spot for Avalonia while we're in DialogBoxCommand.
        window.Show();
        return window;
    }

    private async Task OnCadConnectedAsync(Task<ICad> cadTask)
    {
        ICad cad;
        try
        {
            // Rethrows the connection fault, including the no-port case, so the catch block below
            // handles it.
            cad = cadTask.GetAwaiter().GetResult();

            if (OperatingSystem.IsWindows())
            {
                await ConfigureWindowsAppAsync(cad.Environment);
            }
            else if (OperatingSystem.IsMacOS())
            {
                MacApplicationBehavior.Setup((IClassicDesktopStyleApplicationLifetime)ApplicationLifetime!, AppLogger);
            }

            var settings = RendererHostLifetimeScope.Resolve<ISettingsDataProvider>().CurrentSettingsData;
            var userTelemetryEnabled = settings.GetValue<Setting.Telemetry, TelemetryMode>() != TelemetryMode.Off;
            // QA mode starts click tracking even when the user has turned telemetry off. User
            // action collection below still requires both telemetry and license acceptance.
            if (userTelemetryEnabled || EnvironmentVariables.QaMode)
            {
                if (EnvironmentVariables.QaMode)
                {
                    AppLogger.LogInformation("Starting ClickTracking with QA Mode Enabled");
                }

                AvaloniaTheme.ClickTracking.StartClickTracking(EnvironmentVariables.QaMode);
            }

            if (userTelemetryEnabled)
            {
                UserActionCollector logger = RendererHostLifetimeScope.Resolve<UserActionCollector>();
                var licenseAcceptanceProvider = RendererHostLifetimeScope.Resolve<ILicenseAcceptanceProvider>();
                if (licenseAcceptanceProvider.IsLicenseAccepted)
                {
                    logger.Start();
                }
            }

            AppLogger.LogInformation("Avalonia startup complete");

            // Note: This must be signaled before the first managed to cad await!
            _avaloniaStartup.SetResult();
        }
        catch (Exception e)
        {
            AppLogger.LogException(e, "Failed to initialize Avalonia.", LogLevel.Critical);
            _avaloniaStartup.SetException(e);
            // The distinct exit code separates an initialization failure from a normal exit of 0.
            await ShutdownAsync(0xDEAD);
            return;
        }

        // Runs after _avaloniaStartup is signalled. Windows opened before then may still see the
        // generic render quality defaults.
        await ConfigureSettingsDefaultsAsync();

        var projectSettings = RendererHostLifetimeScope.Resolve<IProjectSettings>();

        try
        {
            // First contact service host
            await cad.Environment.ExecuteNopInApiContextAsync();

            // Now we can check for updates
            await RendererHostLifetimeScope.Resolve<IUpdateStatusProvider>().CheckForUpdatesAsync();
        }
        catch (Exception e)
        {
            // Nothing can be done, ignore and continue startup.
            AppLogger.LogException(e, "Failed to check for updates", LogLevel.Warning);
        }

        if (OperatingSystem.IsWindows() && projectSettings.ShowDocumentsWarning && RendererHostLifetimeScope.Resolve<IWarningsProvider>().ShowDocumentsWarning)
        {
            try
            {
                await ShowDocumentsWarningAsync();
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex, "Failed to display documents warning");
            }
        }

        if (projectSettings.ShowFirstStepsWindow && !RendererHostLifetimeScope.Resolve<IDeploymentSettingsProvider>().SuppressFirstStepsWindow)
        {
            try
            {
                var firstStepsWindow = RendererHostLifetimeScope.Resolve<FirstStepsWindow>();
                await firstStepsWindow.ShowAsCadDialogAsync();
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex, "Failed to display first steps window");
            }
        }
    }

    [SupportedOSPlatform("windows")]
    private static async Task ConfigureWindowsAppAsync(ICadEnvironment cadEnvironment)
    {
        // Version 6.1 is Windows 7, the first version with AppUserModelIDs, so taskbar grouping is
        // skipped on older systems.
        if (OperatingSystem.IsWindowsVersionAtLeast(6, 1))
        {
            if (!RendererHostLifetimeScope.Resolve<IDeploymentSettingsProvider>().SuppressTaskbarIconGrouping)
            {
                // Attempt to retrieve the AppUserModelId that is currently configured on the host window
                // This can be a window created by the host application or it can be the main window of our own process when the host requested us to update our process' identifier
                _appUserModelId = await cadEnvironment.GetHostAppUserModelIdAsync();
                if (_appUserModelId == null)
                {
                    nint hostWindowHandle = cadEnvironment.GetHostWindowHandle();
                    _appUserModelId = hostWindowHandle == nint.Zero ? null : AppUserModel.GetId(hostWindowHandle);
                }

                // If we still don't have an AppUserModelId, then none was set on any of our processes' main windows
                // We will generate a new one on the spot and set it on our process and our main window (if there is one)
                if (_appUserModelId == null)
                {
                    // We generate an Id by using curated product name and major version
                    _appUserModelId = cadEnvironment.CadVersionInformation.ToInformationalString();
                    int i = _appUserModelId.IndexOf('.');
                    if (i != -1)
                        _appUserModelId = _appUserModelId[..i];
                    _appUserModelId = _appUserModelId.Replace(" ", null);

                    // The generated ID is also pushed to the host and set on its main window, so
                    // both processes group together.
                    await cadEnvironment.SetHostAppUserModelIdAsync(_appUserModelId);
                    IntPtr hostMainWindowHandle = cadEnvironment.GetHostWindowHandle();
                    if (hostMainWindowHandle != nint.Zero)
                    {
                        AppUserModel.SetId(hostMainWindowHandle, _appUserModelId);
                    }
                }

                AppUserModel.CurrentProcessExplicitAppUserModelID = _appUserModelId;
            }
        }

        var windowActionReporter = RendererHostLifetimeScope.Resolve<WindowActionReporter>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) =>
                                                         {
                                                             var handle = window.TryGetPlatformHandle();
                                                             if (handle != null)
                                                             {
                                                                 EventHandler? onOpened = null;
                                                                 // The handler removes itself after running once, so
                                                                 // reopening or other Opened raises do not re-parent
                                                                 // the window or report it twice.
                                                                 onOpened = (_, _) =>
                                                                            {
                                                                                windowActionReporter.OnWindowOpened(window);

                                                                                // Attach any non-child dialog windows of type T to a parent window so we don't get lost windows that are impossible to be in focus.
                                                                                // For child windows Avalonia handles this automatically.
                                                                                // Windows that are not attached to parents will take over the z-order of our main window and hence appear above *all other windows on the desktop*.
                                                                                // If there's a modal window preventing the actual parent from being focused, for example as it is enabled in some cases, then that lost window will move above that modal window.
                                                                                // There is no issue with child windows, but child `EltadorWindow` windows do have a critical issue: they will be drawn behind the main renderer window
                                                                                // instead of in front of it.
                                                                                // This is because Avalonia's default use case is Windows 7, and due to a lack of Z-order support in Windows 7, Avalonia artificially moves child widows on top of parent windows
                                                                                // instead of natively aligning Z-order.
                                                                                // Windows 8 introduced native support for Z-order restrictions by coupling Z-order of child windows with its parent, but Avalonia does not yet have a way to opt into this. See https://github.com/AvaloniaUI/Avalonia/issues/8569
                                                                                // Due to this we manually keep child windows as owned and artificially re-assign natively free-floating windows as children.
                                                                                if (window.Owner is null && window is not RendererWindow)
                                                                                    User32.SetWindowLongPtr(handle.Handle, User32.GWL.GWLP_HWNDPARENT, cadEnvironment.GetHostWindowHandle());

                                                                                window.Opened -= onOpened;
                                                                            };
                                                                 window.Opened += onOpened;

                                                                 if (window is EltadorWindow eltadorWindow && window.Owner is null)
                                                                     eltadorWindow.UserCloseConfirmed += (_, _) => User32.SetActiveWindow((nint)User32.GetWindowLongPtr(handle.Handle, User32.GWL.GWLP_HWNDPARENT));

                                                                 if (OperatingSystem.IsWindowsVersionAtLeast(6, 1))
                                                                     AppUserModel.DisablePinning(handle.Handle);
                                                             }
                                                         });
    }

    private static async Task EnsureLicenseAcceptanceAsync()
    {
        // Telemetry starts only after acceptance returns. This is the path taken when the license
        // was not yet accepted at startup.
        await LicenseAcceptanceWindow.EnsureLicenseAcceptanceAsync(RendererHostLifetimeScope);

        var settings = RendererHostLifetimeScope.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        if (settings.GetValue<Setting.Telemetry, TelemetryMode>() != TelemetryMode.Off)
        {
            UserActionCollector logger = RendererHostLifetimeScope.Resolve<UserActionCollector>();
            logger.Start();
        }
    }

    private void ShowSingleInstanceWindow<T>(object sender, AsyncEventArgs e) where T : EltadorWindow
    {
        ShowSingleInstanceWindow<T>(e);
    }

    /// <param name="e">Required. Even if this method is called from an event handler.</param>
    /// <param name="componentContextOverride">
    /// If not provided, the app-wide singleton scope will be used.
    /// </param>
    private void ShowSingleInstanceWindow<T>(AsyncEventArgs e, IComponentContext? componentContextOverride = null, Action<T>? onActivated = default, Action<T>? onClosed = default)
        where T : EltadorWindow
    {
        e.AddAwaitedTask(Dispatcher.UIThread.InvokeAsync(async () =>
                                                         {
                                                             await _avaloniaStartup.Task;
                                                             await EnsureLicenseAcceptanceAsync();
                                                             // Declining the license is expected to surface as an
                                                             // exception from EnsureLicenseAcceptanceAsync, which
                                                             // faults the task CAD awaits instead of showing the
                                                             // window.
                                                             await RendererHostLifetimeScope.Resolve<SingleInstanceWindowManager<T>>().ShowAsync(componentContextOverride, onActivated, onClosed);
                                                         }));
    }

    private void OnOpenStoreRequested(object? sender, AsyncEventArgs e)
    {
        var shellExecutor = RendererHostLifetimeScope.Resolve<ShellExecutor>();
        var cadEnvironment = RendererHostLifetimeScope.Resolve<ICadEnvironment>();

        shellExecutor.Execute(ExternalLinks.EltadorStoreToolbar(cadEnvironment.HostCad));
    }

    private void OnOpenMaterialEditorRequested(object? sender, MaterialEditorOpenEventArgs e)
    {
        ShowSingleInstanceWindow<MaterialEditorWindow>(e, onActivated: w =>
                                                                       {
                                                                           w.SetInitiallySelectedMaterial(e.SelectedMaterial);
                                                                       });
    }

    private void OnOpenAssetLibraryRequested(object? sender, AsyncEventArgs e)
    {
        ShowSingleInstanceWindow<CosmosAssetLibraryWindow>(e, onActivated: w =>
                                                                           {
                                                                               w.ActivateForCadCommand();
                                                                           });
    }

    private void OnOpenUserAreaRequested(object? sender, AsyncEventArgs e)
    {
        ShowSingleInstanceWindow<AccountSettingsWindow>(e, onActivated: w => { w.NavigateToAccount(); });
    }

    private void OnOpenUploadManagementRequested(object? sender, AsyncEventArgs e)
    {
        ShowSingleInstanceWindow<AccountSettingsWindow>(e, onActivated: w => { w.NavigateToUploadManagement(); });
    }

    private void OnLinkAssetToFamilyRequested(object? sender, LinkAssetToFamilyEventArgs e)
    {
        ShowSingleInstanceWindow<LinkFamilyToAssetWindow>(e,
                                                          onActivated: window => { window.Load(e.AssetToLink, e.AvailableFamilies); },
                                                          onClosed: window => { e.SelectedFamily = window.SelectedFamily; });
    }

    #endregion

    private void OnOpenDocumentPanelRequested(object? sender, AsyncEventArgs e)
    {
        ShowSingleInstanceWindow<DocumentSelectWindow>(e, onActivated: w => w.RendererAction = MainWindow != null
                                                                                                   ? MainWindow.PromptForUnsavedChangesAsync
                                                                                                   : () => Task.FromResult(true));
    }

    private void OnStartRendererRequested(object? sender, AsyncEventArgs e)
    {
        // Only one start-and-export runs at a time. A request that arrives while one is in
        // progress is dropped without adding an awaited task, so CAD does not wait on it.
        if (!Interlocked.Exchange(ref _exportingViewport, true))
        {
            //after doing this once we don't have to fear another export while exporting
            StartRendererTask = Dispatcher.UIThread.InvokeAsync(StartRendererAndExportAsync);
            e.AddAwaitedTask(StartRendererTask);
            // Clears the flag whether the task succeeds or faults, so a failed start does not
            // block later requests.
            StartRendererTask.ContinueWith(_ =>
                                           {
                                               StartRendererTask = null;
                                               Volatile.Write(ref _exportingViewport, false);
                                           });
        }
    }

    private async Task StartRendererAndExportAsync()
    {
        await _avaloniaStartup.Task;

        // Without this, renderer will start marginally sluggishly and have no keyboard focus
        // This call does not guarantee that consumer will be able to steal foreground - But if it is successful
        // it means that producer is allowed to steal foreground so it's handling continuing now
        if (OperatingSystem.IsWindowsVersionAtLeast(5, 0))
        {
            // Allows this process to take the foreground from CAD. Without it the window opens
            // behind CAD without keyboard focus.
            await CadConnectionTask.Result.Environment.AllowSetForegroundWindowAsync(Environment.ProcessId);
        }

        RendererWindow? window = MainWindow;

        if (window != null)
        {
            AppLogger.LogInformation("Activating existing renderer window and re-exporting scene");
            window.ActivateAndRestore();
            ICadRenderingSession? renderingSession = window.RenderingSession;
            if (renderingSession != null)
            {
                try
                {
                    await renderingSession.ExportViewportAsync();
                }
                catch (Exception ex)
                {
                    AppLogger.LogException(ex, "Failed to export scene");
                    if (!window.IsClosed)
                    {
                        // If the sketchup dialog box is active, this handler will not be called until the dialog lets go of the user interface.
                        await MessageBox.ShowAsync(window, Localization.Feedback.ExportError_Title, Localization.Feedback.ExportError_Body, b => b.WithOkButton());
                    }
                }
            }
        }
        else
        {
            // there is a new renderer window, it is likely that a previously closed window has left the license request pending
            await EnsureLicenseAcceptanceAsync();
            AppLogger.LogInformation("Opening renderer window");

            // MainWindow is set before any await, so a second request that reaches here goes down
            // the re-export branch.
            window = MainWindow = RendererHostLifetimeScope.Resolve<RendererWindow>();

            var shutdownManager = RendererHostLifetimeScope.Resolve<IShutdownManager>();
            using IDisposable keepAliveScope = shutdownManager.BeginKeepAliveScope(nameof(EltadorRendererApp) + "." + nameof(StartRendererAndExportAsync));
            var cts = new CancellationTokenSource();
            try
            {
                window.Closed += (_, _) =>
                                 {
                                     AppLogger.LogInformation("Renderer window closed");
                                     MainWindow = null;

                                     try
                                     {
                                         // Cancelling here stops the connection in progress when
                                         // the user closes the window mid-startup. The resulting
                                         // OperationCanceledException is then not reported as an
                                         // error.
                                         cts.Cancel();
                                     }
                                     catch (SocketException) when (RendererHostLifetimeScope.Resolve<IShutdownManager>().IsShutdownRequested)
                                     {
                                         // can get thrown as a consequence of remote cancellation and normal shutdown
                                     }
                                     catch (Exception ex)
                                     {
                                         AppLogger.LogException(ex, "Failed to cancel Cad and/or renderer connection.");
                                     }
                                     finally
                                     {
                                         // Disposed in the Closed handler because it is the last
                                         // point where cts is used.
                                         cts.Dispose();
                                     }
                                 };
                window.Show();
                await window.ConnectToCadAndRendererAsync(cts.Token);
            }
            catch (InactiveLicenseException)
            {
                // This can occur here when the license acceptance window was opened and another window checked the license blocked state instead.
                AppLogger.LogWarning("No license when opening renderer window. Will not connect to Cad and Renderer.");
            }
            catch (Exception ex)
            {
                if (ex is not OperationCanceledException)
                {
                    AppLogger.LogException(ex, "Failed to open renderer window", LogLevel.Critical);
                    await MessageBox.ShowAsync(window, Localization.Feedback.StartupError_Feedback_Title, Localization.Feedback.StartupError_Feedback_Body, b => b.WithOkButton());
                }

                // Closing also clears MainWindow through the Closed handler, so the next request
                // creates a new window.
                window.Close();
            }
        }
    }

    [SupportedOSPlatform("windows")]
    private static async Task ShowDocumentsWarningAsync()
    {
        var projectSettings = RendererHostLifetimeScope.Resolve<IProjectSettings>();
        var environment = RendererHostLifetimeScope.Resolve<ICadEnvironment>();

        var contentGrid = new Grid { Width = 480 }; // note that we can't set fixed height here, as the text might be longer
        var baseText = new FlowingText { BaseText = Localization.Feedback.StartupError_DocumentsFolderAccess_Body_Windows };

        var helpLink = new HyperlinkButton
                       {
                           Content = Miscellaneous.HelpCenter_Text,
                           NavigateUri = new Uri(ExternalLinks.DocsEltadorErrorOnWindows(environment.HostCad)),
                           Margin = new(0, 0, 0, -2),
                           Padding = new(0)
                       };
        helpLink.InstallHyperlinkButtonUriNavigation(null, RendererHostLifetimeScope.Resolve<ShellExecutor>());
        baseText.Items.Add(new InlineUIContainer(helpLink));

        contentGrid.Children.Add(baseText);

        await MessageBox.CreateCadDialog(Localization.Feedback.StartupError_DocumentsFolderAccess_Title, // header
                                         contentGrid, // content
                                         builder =>
                                         {
                                             var showAgainGrid = new Grid();
                                             showAgainGrid.ColumnDefinitions.Add(new(GridLength.Star));
                                             showAgainGrid.ColumnDefinitions.Add(new(GridLength.Auto));

                                             var checkBox = new CheckBox
                                                            {
                                                                Content = Help.FirstSteps_DoNotShowAgain_Text
                                                            };

                                             // The warning stays enabled unless the box is
                                             // checked; unchecking it turns the warning back on.
                                             checkBox.IsCheckedChanged += (sender, _) => projectSettings.ShowDocumentsWarning = (sender as CheckBox)?.IsChecked != true;
                                             // This Save runs while the footer is built, before
                                             // the user can touch the checkbox. Whether a later
                                             // toggle is saved depends on code outside this
                                             // method.
                                             projectSettings.Save();
                                             showAgainGrid.Children.Add(checkBox);
                                             Grid.SetColumn(checkBox, 0);

                                             var buttonPanel = MessageBox.GetStyledButtonPanel();
                                             builder.WithPanel(buttonPanel, showAgainGrid).WithCloseButton();
                                             showAgainGrid.Children.Add(buttonPanel);
                                             Grid.SetColumn(buttonPanel, 1);
                                         }, // footer
                                         icon: MessageBox.WarningIcon)
                          .ShowAsCadDialogAsync();
    }
}
