using Autofac;
using Autofac.Core;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.Integration;
using Eltador.License;
using Eltador.RendererApi;
using Eltador.RendererHost.ApplicationState;
using Eltador.RendererHost.EltadorSettings;
using Eltador.RendererHost.RendererState;
using Eltador.RendererHost.WorldTransfer;
using Eltador.Settings;
using Eltador.VideoRecording;
using Eltador.ViewModels;
using Eltador.ViewModels.Auralization;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.PaperModel;
using Eltador.ViewModels.Renderer;
using Eltador.Views.Collaboration;
using Eltador.Views.PaperModel;
using Eltador.Views.VideoRecording;
using Eltador.Views.ViewManagement;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// The renderer-side classes registered as RendererHostModule registers them, around a renderer
/// session, with the CAD host's side from <see cref="TestCad"/>.
/// </summary>
internal static class RendererContainer
{
    /// <summary>
    /// Builds the container, makes the services that must see the renderer's start, then starts it.
    /// </summary>
    public static async Task<(RendererSession Session, IContainer Container)> StartAsync(TestCad cad, TestDirectories directories,
        Action<ContainerBuilder>? configure = null, Action<IContainer>? beforeStart = null)
    {
        var session = new RendererSession();
        var container = Build(session, cad, directories, configure);
        container.Resolve<IRendererSettingsUpdater>();
        beforeStart?.Invoke(container);
        await session.StartRendererAsync();
        return (session, container);
    }

    public static IContainer Build(RendererSession session, TestCad cad, TestDirectories directories,
        Action<ContainerBuilder>? configure = null)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule(new NamedLoggerFactoryModule(session.Logs));
        builder.RegisterInstance(session.Instance).As<IEltadorInstance>().As<IEltadorApiInstanceProvider>();
        builder.RegisterInstance(directories).As<IApplicationDirectories>();
        builder.RegisterType<NativeFileSystemProvider>().As<IFileSystemProvider>();
        builder.RegisterType<Eltador.Core.DeletionQueue>().As<IDeletionQueue>().AsSelf().SingleInstance();
        builder.RegisterType<ShutdownManager>().As<IShutdownManager>().SingleInstance();
        builder.RegisterInstance(cad).As<ICadDocuments>().As<ICadRenderingSync>().As<ICadEnvironment>().As<IEltadorViewDataManager>();
        builder.Register<Func<ICadRenderingSession>>(_ => () => cad);

        // The maker's libraries.
        builder.RegisterType<SettingsDataProvider>().AsSelf().As<ISettingsDataProvider>().SingleInstance();
        builder.RegisterType<RendererSettingsSetter>().AsSelf().As<IRendererSettings>().SingleInstance();
        builder.RegisterType<PanoramaCaptureState>().SingleInstance();
        builder.RegisterType<ScreenshotCaptureState>().SingleInstance();
        builder.RegisterType<VideoCaptureState>().SingleInstance();
        builder.RegisterType<ViewportContextProvider>().AsSelf().As<IViewportContextProvider>().SingleInstance();
        builder.RegisterType<HmdState>().AsSelf().As<IHmdState>().SingleInstance();
        builder.RegisterType<AuralizationLogic>().As<IAuralizationLogic>().SingleInstance();
        builder.RegisterType<VideoEditor>().As<IVideoEditor>().SingleInstance();
        builder.RegisterType<LightManagement>().AsSelf().As<ILightManagement>().SingleInstance();
        builder.RegisterType<AutoQaPerformanceLogger>().As<IAutoQaPerformanceLogger>().SingleInstance();
        builder.RegisterType<VisualSettingsManager>().SingleInstance();
        builder.RegisterType<PaperModelCustomizationState>().SingleInstance();
        builder.RegisterType<EltadorLicense>().As<IEltadorLicense>().SingleInstance();
        builder.RegisterType<VideoEditPanel>();
        builder.RegisterType<VideoTimelinePanel>();
        builder.RegisterType<CollaborationPanel>();
        builder.RegisterType<PaperModelCustomizationContextualPanel>();
        builder.RegisterType<ViewManagementPanel>();

        // As RendererHostModule registers them.
        builder.RegisterType<HorizonTexturesProvider>().As<IHorizonTexturesProvider>().SingleInstance();
        builder.RegisterType<GpuProfileProvider>().As<IGpuProfileProvider>().AsSelf().SingleInstance();
        builder.RegisterType<LicenseLogic>().As<ILicenseLogic>().SingleInstance();
        builder.RegisterType<ScreenshotExecutor>().As<Eltador.Screenshot.IScreenshotExecutor>();
        builder.RegisterType<AIEnhancer.ExrImageGenerator>();
        builder.RegisterType<Veras.VerasLayeredImageProvider>().As<Veras.IVerasLayeredImageProvider>();
        builder.RegisterType<Eltador.Time.DateTimeProvider>().As<Eltador.Time.IDateTimeProvider>();
        builder.Register(_ => new EltadorScene(new Dictionary<ModelEntityId, Eltador.SceneModel.SceneItem>()));
        builder.RegisterType<RendererSettingsUpdater>().As<RendererSettingsUpdaterBase>().As<IRendererSettingsUpdater>().SingleInstance();
        builder.RegisterType<ApplicationState.ApplicationState>().As<IApplicationState>().As<IGuiApplicationState>().SingleInstance();
        builder.RegisterType<CollaborationModeState>().As<IApplicationModeState>().SingleInstance();
        builder.RegisterType<VideoEditorModeState>().As<IApplicationModeState>().SingleInstance();
        builder.RegisterType<ViewManagementModeState>().As<IApplicationModeState>().SingleInstance();
        builder.RegisterType<PaperModelCustomizationModeState>().As<IApplicationModeState>().SingleInstance();
        builder.RegisterType<ApiCaptureState>().As<IApiCaptureState>().SingleInstance();
        builder.RegisterType<CameraParamsBuilder>().SingleInstance();
        builder.RegisterType<CameraSyncState>().As<ICameraSyncState>()
            .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies).SingleInstance();
        builder.RegisterType<EltadorCameraProjectionState>().As<IEltadorCameraProjectionState>().SingleInstance();
        builder.RegisterType<EltadorFileSystemProvider>().As<IEltadorFileSystemProvider>();
        builder.RegisterType<EltadorWindowCaptionManager>().As<IEltadorWindowCaptionManager>().SingleInstance();
        builder.RegisterType<FileToRendererCopier>();
        builder.RegisterType<MiniMapState>().SingleInstance();
        builder.RegisterType<NavigationState>().As<INavigationState>().SingleInstance();
        builder.RegisterType<RendererActiveDocumentObserver>().As<Eltador.Renderer.IRendererActiveDocumentObserver>().SingleInstance();
        builder.RegisterType<RendererCameraObserver>().As<IRendererCameraObserver>().SingleInstance();
        builder.RegisterType<RendererCameraSetter>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<RendererSunAndLocationObserver>().As<IRendererSunAndLocationObserver>().SingleInstance();
        builder.RegisterType<SelectionState>().As<ISelectionState>().SingleInstance();
        builder.RegisterType<SunSettingsUpdater>().As<ISunSettingsUpdater>().SingleInstance();
        builder.RegisterType<ViewExportManager>().As<Eltador.ViewModels.ViewManagement.IViewExportManager>().SingleInstance();
        builder.RegisterType<LiveUpdatesState>().As<Eltador.ViewModels.WorldTransfer.ILiveUpdatesState>().SingleInstance();
        configure?.Invoke(builder);
        return builder.Build();
    }
}
