/*
 * Builds the renderer host's Autofac container. Other feature modules are registered first, then
 * the static helpers add services grouped by area, and build callbacks run once the container
 * exists. Some registrations read live application state when resolved: the scene comes from the
 * current main window, and the CAD interfaces come from the finished CAD connection task.
 * Resolving them before that state exists throws InvalidOperationException. Activating the shared
 * RendererHostEltadorInstance eagerly creates settings, input and asset services. After the build,
 * callbacks set the global log level, the active language and culture constraints, the telemetry
 * default, and the HTTP loader used by ImageConverter.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using Autofac;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Configuration;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.Execution;
using Eltador.Integration;
using Eltador.Logging.Collection;
using Eltador.Logging.Collection.Mac;
using Eltador.Network;
using Eltador.FileSystem;
using Eltador.License;
using Eltador.Progress;
using Eltador.Renderer;
using Eltador.RendererHost.AIEnhancer;
using Eltador.RendererHost.ApplicationState;
using Eltador.RendererHost.ClickTracking;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Configuration;
using Eltador.RendererHost.EltadorSettings;
using Eltador.RendererHost.Feedback;
using Eltador.RendererHost.LogCollection;
using Eltador.RendererHost.LogCollection.Mac;
using Eltador.RendererHost.Progress;
using Eltador.RendererHost.RendererState;
using Eltador.RendererHost.Streaming;
using Eltador.RendererHost.SystemInfo;
using Eltador.RendererHost.SystemInfo.OSX;
using Eltador.RendererHost.SystemInfo.Windows;
using Eltador.RendererHost.Uploads;
using Eltador.RendererHost.Veras;
using Eltador.RendererHost.WorldTransfer;
using Eltador.AssetEditing.AssetConversion;
using Eltador.AvaloniaTheme;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Sounds;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Views;
using Eltador.ViewModels;
using Eltador.ViewModels.Assets;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.SiteContext;
using Eltador.ViewModels.UploadsMigration;
using Eltador.ViewModels.ViewManagement;
using Eltador.ViewModels.WebStandalone;
using Eltador.ViewModels.WorldTransfer;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Logging.Collection.Win;
using Eltador.SceneModel;
using Eltador.Screenshot;
using Eltador.SiteContext;
using Eltador.Views;
using Eltador.Views.Materials;
using Eltador.Views.RendererInput;
using Avalonia.Logging;
using Autofac.Core;
using Eltador.AssetEditing;
using Eltador.AssetEditing.Materials;
using Eltador.BasicTypes;
using Eltador.Cad.Remote;
using Eltador.License.Mac;
using Eltador.RendererApi;
using Eltador.Settings;
using Eltador.SystemInformation;
using Eltador.Versioning;
using Microsoft.Extensions.Configuration;

namespace Eltador.RendererHost
{
    /// <summary>
    /// Autofac module in order to set dependency injection for the renderer host.
    /// </summary>
    public class RendererHostModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            // Feature modules come first so that each of them adds its own registrations before
            // this module's direct registrations below.
            builder.RegisterModule<MapNavigatorModule>();
            builder.RegisterModule<SiteContextModule>();
            builder.RegisterModule<ViewsModule>();
            builder.RegisterModule<ViewThemesModule>();
            builder.RegisterModule<ViewModelsModule>();
            builder.RegisterModule<CommonModernModule>();
            builder.RegisterModule<LicenseModule>();
            builder.RegisterModule<WebServicesModule>();
            builder.RegisterModule<IntegrationModule>();

            // Process, file system and HTTP providers are registered before the CAD-backed
            // interfaces and the area helpers that follow.
            RegisterCoreInterfaces(builder);
            RegisterCadInterfaces(builder);

            RegisterAssetEditingTypes(builder);
            RegisterCore(builder);
            RegisterAIEnhancer(builder);
            RegisterVeras(builder);
            RegisterApplicationState(builder);
            RegisterClickTracking(builder);
            RegisterCommands(builder);
            RegisterConfiguration(builder);
            RegisterEltadorSettings(builder);
            RegisterFeedback(builder);
            RegisterLogFileCollectors(builder);
            RegisterProgress(builder);
            RegisterRendererState(builder);
            RegisterSystemInfo(builder);
            RegisterUploads(builder);
            RegisterWorldTransfer(builder);

            // The native API's default interface is registered as an existing object, so every
            // resolve returns that same object instead of constructing one.
            builder.RegisterInstance(EltadorNativeApi.DefaultInterface);

            // This has no SingleInstance, so every resolve reads the current main window's scene
            // again and always reflects the scene active at that moment. ExternallyOwned stops the
            // container from disposing a scene it did not create. The same object is exposed as
            // both Scene and EltadorScene.
            builder.Register(c =>
                {
                    return EltadorRendererApp.Current?.MainWindow?.ViewModel.Scene
                        ?? throw new InvalidOperationException("No active scene.");
                })
                .As<Scene>().As<EltadorScene>().ExternallyOwned();

            // Only used in EltadorSceneFactory to prevent circular dependencies with RendererHostEltadorInstance.
            object sceneConstructKey = new object();

            // The key hides this registration from a plain Resolve<EltadorScene>, which still
            // reaches the window-backed registration above. Through the keyed Func, Autofac builds
            // a new scene from the given instance, task and document, matching the arguments to
            // constructor parameters by type.
            builder.RegisterType<EltadorScene>().Keyed<EltadorScene>(sceneConstructKey)
                .ExternallyOwned();
            // The factory takes the Func rather than the scene itself, so creating the factory
            // does not construct a scene or RendererHostEltadorInstance. Scenes are built only
            // when the factory is invoked, after the instance exists.
            builder.Register(c =>
                new EltadorSceneFactory(c.ResolveKeyed<Func<IEltadorInstance, Task, ICadDocument, EltadorScene>>(sceneConstructKey)));

            // register a generic type that implements IWindowManager so it works with every implementation
            builder.RegisterGeneric(typeof(SingleInstanceWindowManager<>))
                .AsSelf().AsImplementedInterfaces().SingleInstance();

            // One shared helper serves every consumer of exchangeable material texture files.
            builder.RegisterType<ExchangeableMaterialTextureFilesHelper>().SingleInstance();

            // The nested LicenseVersionProvider needs ICadEnvironment, which is one of the
            // CAD-backed registrations. Resolving IVersionProvider before the CAD connection
            // completes therefore throws.
            builder.RegisterType<LicenseVersionProvider>().As<IVersionProvider>();

            // Build callbacks run after the container is built, in the order they are registered.
            // The log level is therefore set before SetActiveLanguage may log a warning, and the
            // telemetry default comes after the language.
            builder.RegisterBuildCallback(ConfigureLogLevel);
            builder.RegisterBuildCallback(SetActiveLanguage);

            builder.RegisterBuildCallback(SetTelemetrySettings);

            // ImageConverter.HttpImageLoader is a static member, so this hands the container's
            // IHttpLoader to code that cannot take constructor dependencies.
            builder.RegisterBuildCallback(s => ImageConverter.HttpImageLoader = s.Resolve<IHttpLoader>());

            // One toast service is shared, so every sender goes through the same notification
            // instance.
            builder.RegisterType<ToastNotificationService>().As<IToastNotificationService>().SingleInstance();
        }

        private static void RegisterCoreInterfaces(ContainerBuilder builder)
        {
            // The process and file system providers get a new instance per resolve. Only the HTTP
            // provider is shared across the container.
            builder.RegisterType<ProcessProvider>().As<IProcessProvider>();
            builder.RegisterType<NativeFileSystemProvider>().As<IFileSystemProvider>();
            builder.RegisterType<HttpProvider>().As<IHttpProvider>().SingleInstance();
        }

        /// <summary>
        /// Note: Only register the types that can be retrieved with a non-blocking
        /// GetAwaiter().GetResult() rather than truly waiting for creation. At this
        /// point it is only called in the ViewModels of a renderer window, which is
        /// shown when the connection is fully established.
        /// </summary>
        private static void RegisterCadInterfaces(ContainerBuilder builder)
        {
            // Each call registers one service whose type is the return type of the selector. The
            // delegate checks IsCompleted instead of awaiting, so resolution never blocks. A
            // faulted or canceled task also counts as completed, and GetResult then rethrows its
            // exception. A resolve that throws caches nothing, so the same SingleInstance
            // registration can succeed once the connection is established.
            void RegisterCadInterface<T>(Func<ICad, T> getInterface)
                => builder.Register(c =>
                    {
                        Task<ICad>? cad = EltadorRendererApp.Current?.CadConnectionTask;
                        if (cad?.IsCompleted != true)
                        {
                            throw new InvalidOperationException("CAD connection has not been established.");
                        }

                        return getInterface(cad.GetAwaiter().GetResult());
                    })
                    .SingleInstance();

            // Each of the seventeen ICad members becomes a shared service of its declared type.
            // All seventeen come from the same connected ICad object.
            RegisterCadInterface(c => c.Environment);
            RegisterCadInterface(c => c.Configuration);
            RegisterCadInterface(c => c.License);
            RegisterCadInterface(c => c.Assets);
            RegisterCadInterface(c => c.Sound);
            RegisterCadInterface(c => c.UploadManagement);
            RegisterCadInterface(c => c.Settings);
            RegisterCadInterface(c => c.FeedbackDialog);
            RegisterCadInterface(c => c.AboutDialog);
            RegisterCadInterface(c => c.RenderingSync);
            RegisterCadInterface(c => c.Documents);
            RegisterCadInterface(c => c.EmbeddedData);
            RegisterCadInterface(c => c.Views);
            RegisterCadInterface(c => c.StoredRenderings);
            RegisterCadInterface(c => c.Materials);
            RegisterCadInterface(c => c.SiteLocations);
            RegisterCadInterface(c => c.CustomObjects);

            // The delegate itself is shared, but every call reads the current main window again.
            // Caching it therefore never freezes a stale session.
            builder.Register<TryGetRenderingSession>(c =>
                    new TryGetRenderingSession(() => EltadorRendererApp.Current?.MainWindow?.RenderingSession))
                .SingleInstance();

            // The session type is taken from the delegate's return type. There is no
            // SingleInstance, so each resolve asks for the current session and throws if no window
            // has started one.
            builder.Register(c =>
                    c.Resolve<TryGetRenderingSession>()() ?? throw new InvalidOperationException(
                        "Cad rendering session has not been started."));
        }

        private static void RegisterAssetEditingTypes(ContainerBuilder builder)
        {
            // The converter and the material packer get a new instance on every resolve.
            builder.RegisterType<EltadorAssetConverter>().As<IEltadorAssetConverter>();
            builder.RegisterType<MaterialPacker>();
        }

        private static void RegisterCore(ContainerBuilder builder)
        {
            // The Windows and macOS helpers take a callback that adds the lifetime and service
            // settings to the registration they create.
            builder.RegisterTypeForWindows(typeof(ApiBlockedNotification), r => r.SingleInstance());

            // ApplicationDirectories is registered through both platform helpers. Only the macOS
            // registration also exposes it as ILicenseStorageDirectories.
            builder.RegisterTypeForWindows(typeof(ApplicationDirectories), r => r.As<IApplicationDirectories>());

            builder.RegisterTypeForMacos(typeof(ApplicationDirectories), r => r.As<IApplicationDirectories>()
                .As<ILicenseStorageDirectories>());

            builder.RegisterType<WarningsProvider>().As<IWarningsProvider>().SingleInstance();

            // AutoActivate makes Autofac construct one instance while the container is built, even
            // though nothing requests it. Because it is not SingleInstance, any later resolve
            // creates another instance.
            builder.RegisterType<ApplicationDirectoriesCreator>().AutoActivate();

            // AutoUpdater is reachable only through IUpdateStatusProvider, not as its own type.
            builder.RegisterType<AutoUpdater>().As<IUpdateStatusProvider>().SingleInstance();

            builder.RegisterType<AvaloniaDataValidator>().As<IDataValidator>();

            // One shared sink receives log output as ILogSink.
            builder.RegisterType<AvaloniaLogger>().As<ILogSink>().SingleInstance();

            builder.RegisterType<BatchRenderer>();

            builder.RegisterType<DocumentExportMonitor>().As<IDocumentExportMonitor>().SingleInstance();

            builder.RegisterType<EltadorRendererManager>();

            builder.RegisterType<FeedbackDataProvider>().As<IFeedbackDataProvider>();

            builder.RegisterType<ChaosNotifications>().As<IChaosNotifications>().SingleInstance();

            builder.RegisterType<EltadorViewDataManager>().As<IEltadorViewDataManager>().SingleInstance();

            builder.RegisterType<HorizonTexturesProvider>().As<IHorizonTexturesProvider>().SingleInstance();

            builder.RegisterType<LicenseLogic>().As<ILicenseLogic>().SingleInstance();

            // Registered as both the interface and its own type with SingleInstance, so both
            // requests return the same provider.
            builder.RegisterType<GpuProfileProvider>()
                .As<IGpuProfileProvider>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterTypeForWindows(typeof(LiveUpdatesLostNotification), r => r.SingleInstance());

            // Material previews come from one shared provider exposed as
            // IMaterialPreviewSceneProvider.
            builder.RegisterType<MaterialPreviewSubprocessProvider>()
                .As<IMaterialPreviewSceneProvider>()
                .SingleInstance();

            builder.RegisterType<PreInitCommandsCollector>();

            // A single instance serves both IEltadorInstance and IEltadorApiInstanceProvider. The
            // activating hook runs before the instance is handed out, and the activated hook runs
            // after it is complete, so the two hooks have a fixed order.
            builder.RegisterType<RendererHostEltadorInstance>()
                .As<IEltadorInstance>()
                .As<IEltadorApiInstanceProvider>()
                .SingleInstance()
                .OnActivating(EltadorInstanceActivating)
                .OnActivated(EltadorInstanceActivated);

            builder.RegisterType<RendererResourcesUpdater>().SingleInstance();

            // The window is registered per dependency, so every resolve builds a new
            // RendererWindow.
            builder.RegisterType<RendererWindow>();

            builder.RegisterType<ScreenshotExecutor>().As<IScreenshotExecutor>();
            // Exposed as both IShutdownManager and its own type, and both return the one shared
            // manager.
            builder.RegisterType<ShutdownManager>().As<IShutdownManager>().AsSelf().SingleInstance();

            builder.RegisterType<VersionReader>().As<IVersionReader>();

            builder.RegisterType<ViewBatchRenderer>();

            builder.RegisterType<ViewVraySceneExporter>();

            builder.RegisterType<VrsceneExporter>();

            // One streaming provider serves both the interface and direct requests for the
            // concrete type.
            builder.RegisterType<RendererStreamingProvider>()
                .As<IRendererStreamingProvider>()
                .AsSelf()
                .SingleInstance();
        }

        private static void RegisterAIEnhancer(ContainerBuilder builder)
        {
            builder.RegisterType<ExrImageGenerator>();
        }

        /// <summary>
        /// The layered image provider is not shared, and each resolve, by interface or by type,
        /// creates a new instance.
        /// </summary>
        private void RegisterVeras(ContainerBuilder builder)
        {
            builder.RegisterType<VerasLayeredImageProvider>()
                .AsSelf()
                .As<IVerasLayeredImageProvider>();
        }

        private static void RegisterApplicationState(ContainerBuilder builder)
        {
            // Both state interfaces resolve to the same ApplicationState object.
            builder.RegisterType<ApplicationState.ApplicationState>()
                .As<IApplicationState>()
                .As<IGuiApplicationState>()
                .SingleInstance();
            // Nine mode states are registered under IApplicationModeState. An
            // IEnumerable<IApplicationModeState> dependency receives all nine in this order. A
            // single IApplicationModeState dependency receives the last one registered,
            // LightManagementModeState.
            builder.RegisterType<AssetLibraryModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<BimModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<BuildingPerformanceModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<CollaborationModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<SiteContextModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<VideoEditorModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<ViewManagementModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<PaperModelCustomizationModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
            builder.RegisterType<LightManagementModeState>()
                .As<IApplicationModeState>()
                .SingleInstance();
        }

        private static void RegisterClickTracking(ContainerBuilder builder)
        {
            // The startup action creator is per dependency. The user action collector and the
            // window action reporter are each shared.
            builder.RegisterType<StartupActionCreator>();
            builder.RegisterType<UserActionCollector>().SingleInstance();
            builder.RegisterType<WindowActionReporter>().SingleInstance();
        }

        private static void RegisterCommands(ContainerBuilder builder)
        {
            // CommandState has no SingleInstance, so a request for CommandState and a request for
            // ICommandState each get a separate new object.
            builder.RegisterType<CommandState>()
                .AsSelf()
                .As<ICommandState>();

            // Commands are registered per dependency, and each resolve creates a new command
            // object.
            builder.RegisterType<AIEnhancerCommand>();
            builder.RegisterType<BatchRenderingCommand>();
            builder.RegisterType<CapturePanoramaMonoCommand>();
            builder.RegisterType<CapturePanoramaStereoCommand>();
            builder.RegisterType<ChangeNavigationModeCommand>();
            builder.RegisterType<ChangeProjectionModeCommand>();
            builder.RegisterType<ChangeApplicationModeCommand>();
            builder.RegisterType<EnableOrDisableHmdCommand>();
            builder.RegisterType<EnvisionLiveLinkCommand>();
            builder.RegisterType<MiniMapCommand>();
            builder.RegisterType<OpenEltadorWindowSettingsCommand>();
            builder.RegisterType<OpenNotificationsCommand>();
            builder.RegisterType<OpenVisualSettingsCommand>();
            builder.RegisterType<SoundSourcePlacementCommand>();
            // Unlike the commands around it, the standalone export command goes through the
            // Windows registration helper.
            builder.RegisterTypeForWindows(typeof(StandaloneExportCommand));
            builder.RegisterType<StandaloneWebExportCommand>();
            builder.RegisterType<TakeScreenshotCommand>();
            builder.RegisterType<TakeScreenshotIntoDocumentCommand>();
            builder.RegisterType<ToggleHelpCommand>();
            builder.RegisterType<ToggleSafeFrameCommand>();
            builder.RegisterType<UploadSceneCommand>();
            builder.RegisterType<VraySceneExportCommand>();
            builder.RegisterType<OpenVerasCommand>();
        }

        private static void RegisterConfiguration(ContainerBuilder builder)
        {
            // Each platform helper registers its own IDeploymentSettingsProvider. The language and
            // telemetry callbacks later read installer defaults from it.
            builder.RegisterTypeForMacos(typeof(DeploymentSettingsMacProvider),
                r => r.As<IDeploymentSettingsProvider>().SingleInstance());

            builder.RegisterTypeForWindows(typeof(DeploymentSettingsWindowsProvider),
                r => r.As<IDeploymentSettingsProvider>().SingleInstance());

            // The configuration provider gets a new instance per resolve.
            builder.RegisterType<EltadorConfigurationProvider>().As<IEltadorConfigurationProvider>();

            // The shared project settings supply the log level in ConfigureLogLevel when debug
            // logging is not forced.
            builder.RegisterType<XmlProjectSettings>().As<IProjectSettings>().SingleInstance();
        }

        private static void RegisterEltadorSettings(ContainerBuilder builder)
        {
            builder.RegisterType<LanguagesProvider>().As<ILanguagesProvider>().SingleInstance();
            // The settings updater is shared under its base class and its interface.
            // EltadorInstanceActivated resolves it through the interface.
            builder.RegisterType<RendererSettingsUpdater>()
                .As<RendererSettingsUpdaterBase>()
                .As<IRendererSettingsUpdater>()
                .SingleInstance();
        }

        private static void RegisterFeedback(ContainerBuilder builder)
        {
            // One trial survey handler is shared across the container.
            builder.RegisterType<TrialSurveyHandler>().SingleInstance();
        }

        private static void RegisterLogFileCollectors(ContainerBuilder builder)
        {
            // Resgister common ILogFileCollector implementations
            builder.RegisterType<ChaosUlaLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            // Every collector is added under the same ILogFileCollector service. A consumer taking
            // IEnumerable<ILogFileCollector> receives the common ones plus those of the current
            // platform branch.
            builder.RegisterType<ChaosCosmosBrowserLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            builder.RegisterType<ChaosCloudClientLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            builder.RegisterType<ChaosNotificationManagerLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            builder.RegisterType<CustomAssetEditorLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            builder.RegisterType<InstallerLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            builder.RegisterType<RendererHostLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            builder.RegisterType<RendererLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            builder.RegisterType<StandaloneHostLogFileCollector>().As<ILogFileCollector>().SingleInstance();

            // Linux takes the macOS collectors; any other OS throws here, during module load, so
            // the container can never be built there.
            if (OperatingSystem.IsWindows())
            {
                // Register Windows-specific ILogFileCollector implementations
                builder.RegisterType<LegacyBootErrorLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<ArchicadWinPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<RevitWinPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<RhinoWinPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<SketchupWinPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<VectorworksWinPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<WindowsEventLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            }
            else if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux())
            {
                // Register MacOS-specific ILogFileCollector implementations
                builder.RegisterType<ArchicadMacPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<RhinoMacPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<SketchupMacPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                builder.RegisterType<VectorworksMacPluginLogFileCollector>().As<ILogFileCollector>().SingleInstance();
                // The crash report parser is registered only as its own type, not as a collector,
                // so it is absent from the collector list.
                builder.RegisterType<MacCrashReportParser>().SingleInstance();
                builder.RegisterType<RendererHostMacLogFileCollector>().As<ILogFileCollector>().SingleInstance();
            }
            else
            {
                // This throw happens while the module loads, so no container is produced on that
                // platform.
                throw new PlatformNotSupportedException();
            }
        }

        private static void RegisterProgress(ContainerBuilder builder)
        {
            // The progress window is per dependency. The overlay is shared under
            // IRendererProgressOverlay.
            builder.RegisterType<ProgressWindow>();
            builder.RegisterType<RendererProgressOverlay>().As<IRendererProgressOverlay>().SingleInstance();
        }

        private static void RegisterRendererState(ContainerBuilder builder)
        {
            // The capture, camera and selection states registered here are mostly shared
            // singletons. The file system provider, the copier and the configuration parser are
            // created per resolve.
            builder.RegisterType<ApiCaptureState>().As<IApiCaptureState>().SingleInstance();
            builder.RegisterType<BatchRenderingCaptureState>().SingleInstance();
            builder.RegisterType<CameraParamsBuilder>().SingleInstance();
            // Property injection with circular dependencies allowed sets CameraSyncState's
            // properties after construction. This lets a cycle through those properties resolve,
            // but the constructor cannot use them yet.
            builder.RegisterType<CameraSyncState>()
                .As<ICameraSyncState>()
                .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies)
                .SingleInstance();
            builder.RegisterType<EltadorCameraProjectionState>().As<IEltadorCameraProjectionState>().SingleInstance();
            builder.RegisterType<EltadorFileSystemProvider>().As<IEltadorFileSystemProvider>();
            builder.RegisterType<EltadorWindowCaptionManager>().As<IEltadorWindowCaptionManager>().SingleInstance();
            builder.RegisterType<FileToRendererCopier>();
            builder.RegisterType<MiniMapState>().SingleInstance();
            builder.RegisterType<NavigationState>().As<INavigationState>().SingleInstance();
            builder.RegisterType<RendererActiveDocumentObserver>().As<IRendererActiveDocumentObserver>().SingleInstance();
            builder.RegisterType<RendererCameraObserver>().As<IRendererCameraObserver>().SingleInstance();
            // AsImplementedInterfaces maps every interface the camera setter implements to the
            // same shared instance.
            builder.RegisterType<RendererCameraSetter>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<RendererConfigurationParser>();
            builder.RegisterType<RendererRayTracedArtificialLightsState>().As<IRendererRayTracedArtificialLightsState>().SingleInstance();
            builder.RegisterType<RendererRayTracedSunShadowsState>().As<IRendererRayTracedSunShadowsState>().SingleInstance();
            builder.RegisterType<RendererSunAndLocationObserver>().As<IRendererSunAndLocationObserver>().SingleInstance();
            builder.RegisterType<SelectionState>().As<ISelectionState>().SingleInstance();
            builder.RegisterType<SunSettingsUpdater>().As<ISunSettingsUpdater>().SingleInstance();
            builder.RegisterType<ThumbnailCreator>().As<IThumbnailCreator>().SingleInstance();
            builder.RegisterType<ViewExportManager>().As<IViewExportManager>().SingleInstance();
            builder.RegisterType<ViewportSnapshotProvider>().As<IViewportSnapshotProvider>().SingleInstance();
            builder.RegisterType<VraySceneExportState>().SingleInstance();
        }

        private static void RegisterSystemInfo(ContainerBuilder builder)
        {
            // Every interface implemented by the stats inquirer resolves to one shared instance.
            builder.RegisterType<ComputerStatsInquirer>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterTypeForMacos(typeof(MacOsSystemInformationProvider),
                r => r.As<ISystemInformationProvider>().SingleInstance());

            // Only the Windows provider adds AutoActivate, so it is created during container
            // build. The macOS provider is created on its first resolve.
            builder.RegisterTypeForWindows(typeof(WindowsSystemInformationProvider),
                r => r.As<ISystemInformationProvider>().SingleInstance().AutoActivate());
        }

        private static void RegisterUploads(ContainerBuilder builder)
        {
            // The cloud account providers and the migration controller and data provider are
            // shared. The local panorama provider and the online web standalone provider are
            // created per resolve.
            builder.RegisterType<CloudAccountPanoramaProvider>().As<IAccountPanoramaProvider>().SingleInstance();
            builder.RegisterType<CloudAccountWebStandaloneProvider>().As<IAccountWebStandaloneProvider>().SingleInstance();
            builder.RegisterType<LocalPanoramaProvider>().As<ILocalPanoramaProvider>();
            builder.RegisterType<OnlineWebStandaloneProvider>().As<IOnlineWebStandaloneProvider>();
            builder.RegisterType<UploadsMigrationController>().As<IUploadsMigrationController>().SingleInstance();
            builder.RegisterType<UploadsMigrationDataProvider>().As<IUploadsMigrationDataProvider>().SingleInstance();
        }

        private static void RegisterWorldTransfer(ContainerBuilder builder)
        {
            // Live update state is one shared object for every consumer.
            builder.RegisterType<LiveUpdatesState>().As<ILiveUpdatesState>().SingleInstance();
        }

        /// <summary>
        /// The instance is a SingleInstance, so this hook runs on its first successful activation.
        /// The resolved provider is discarded, because only its construction matters here.
        /// </summary>
        private static void EltadorInstanceActivating(IActivatingEventArgs<RendererHostEltadorInstance> activatingEventArgs)
        {
            // Instantiate the settings data provider as soon as the first EltadorInstance is activated
            activatingEventArgs.Context.Resolve<SettingsDataProvider>();
        }

        /// <summary>
        /// These services are resolved after the instance is fully activated. If they depend on
        /// IEltadorInstance, they receive the already built shared instance, and the results are
        /// discarded.
        /// </summary>
        private static void EltadorInstanceActivated(IActivatedEventArgs<RendererHostEltadorInstance> activatedEventArgs)
        {
            IComponentContext context = activatedEventArgs.Context;

            // Instantiate these when an EltadorInstance is activated so that the corresponding native changes are applied
            context.Resolve<VisualSettingsManager>();
            context.Resolve<IRendererSettingsUpdater>();
            context.Resolve<ISiteContextController>();
            context.Resolve<KeyInputHandler>();
            context.Resolve<InputDeviceHandler>();
            context.Resolve<EltadorAssetManager>();
        }

        /// <summary>
        /// Runs as a build callback, before the language and telemetry callbacks.
        /// </summary>
        private static void ConfigureLogLevel(ILifetimeScope scope)
        {
            ILoggerFactory loggerFactory = scope.Resolve<ILoggerFactory>();

            // Any value of ELTADOR_DEBUG_LOGGING forces Debug. Project settings are only resolved
            // when the variable is absent.
            loggerFactory.GlobalLogLevel =  Environment.GetEnvironmentVariable("ELTADOR_DEBUG_LOGGING") != null
                ? LogLevel.Debug
                : scope.Resolve<IProjectSettings>().LogLevel;
        }

        private static void SetActiveLanguage(ILifetimeScope lifetimeScope)
        {
            // The settings object and its language entry are changed in place, so the chosen value
            // is stored into the current settings data.
            ObservableSettingsData settings = lifetimeScope.Resolve<ISettingsDataProvider>().CurrentSettingsData;
            Setting.Language language = settings.GetSetting<Setting.Language>().Value;
            // Use installer language if none has been explicitly chosen
            if (!settings.HasExplicitValue<Setting.Language>() || (language != null && language.Value == null))
            {
                language.Value = lifetimeScope.Resolve<IDeploymentSettingsProvider>().InstallerLanguage ?? language.DefaultValue;
            }

            ILanguagesProvider languagesProvider = lifetimeScope.Resolve<ILanguagesProvider>();
            try
            {
                // An ArgumentException from the provider is logged as a warning, and startup
                // continues instead of failing the build callback.
                languagesProvider.SetActiveLanguage(language.Value);
            }
            catch (ArgumentException exception)
            {
                lifetimeScope.ResolveLogger("RendererHostModule").LogException(
                    exception, "Failed to set active language, continuing with en-US.", LogLevel.Warning);
            }

            try
            {
                // The constraints use the provider's ActiveLanguage, which reflects whatever the
                // call above left in place. An InvalidOperationException is logged under the
                // constraints' name, while other exceptions propagate out of the callback.
                CultureSpecificPropertyConstraints.Apply(languagesProvider.ActiveLanguage);
            }
            catch (InvalidOperationException exception)
            {
                lifetimeScope.Resolve<ILoggerFactory>().CreateLogger(nameof(CultureSpecificPropertyConstraints))
                    .LogException(exception);
            }
        }

        /// <summary>
        /// Runs after the language callback and fills the telemetry setting from deployment
        /// settings when the user has not chosen one.
        /// </summary>
        private static void SetTelemetrySettings(ILifetimeScope lifetimeScope)
        {
            ObservableSettingsData settings = lifetimeScope.Resolve<ISettingsDataProvider>().CurrentSettingsData;
            Setting.Telemetry telemetry = settings.GetSetting<Setting.Telemetry>().Value;
            // Use the deployment setting too if none has been explicitly chosen.
            if (!settings.HasExplicitValue<Setting.Telemetry>())
            {
                // Unlike the language case, a null Value on an explicitly set telemetry setting is
                // kept as it is.
                telemetry.Value = lifetimeScope.Resolve<IDeploymentSettingsProvider>().Telemetry;
            }
        }

        /// <summary>
        /// Supplies IVersionProvider from the host CAD's stable name and this assembly's version.
        /// </summary>
        private class LicenseVersionProvider : IVersionProvider
        {
            /// <summary>
            /// Both values are computed once in the constructor. The registration is per
            /// dependency, so each resolve reads them again.
            /// </summary>
            public LicenseVersionProvider(ICadEnvironment cadEnvironment)
            {
                // The host CAD comes from the CAD environment, which is only available once the
                // CAD connection task has completed.
                HostName = cadEnvironment.HostCad.ToStableHostName();
                // GetExecutingAssembly returns the assembly containing this module, so the
                // reported version is the renderer host's assembly version.
                EltadorVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            public string HostName { get; }

            public string EltadorVersion { get; }
        }
    }
}
