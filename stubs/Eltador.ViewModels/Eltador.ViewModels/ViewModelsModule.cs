// Stand-in for the maker's view-model library: its registrations.
using Autofac;
using Eltador.EltadorSettings;
using Eltador.Hmd;
using Eltador.Progress;
using Eltador.Screenshot;
using Eltador.Settings;
using Eltador.Time;
using Eltador.VideoRecording;
using Eltador.ViewModels.Auralization;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.PaperModel;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Renderer.Help;
using Eltador.ViewModels.UploadsMigration;
using Eltador.ViewModels.ViewManagement;

namespace Eltador.ViewModels;

public class ViewModelsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<SettingsDataProvider>().AsSelf().As<ISettingsDataProvider>().SingleInstance();
        builder.RegisterType<RendererSettingsSetter>().AsSelf().As<IRendererSettings>().SingleInstance();
        builder.RegisterType<VisualSettingsManager>().SingleInstance();
        builder.RegisterType<SettingsSerializer>();
        builder.RegisterType<PanoramaCaptureState>().SingleInstance();
        builder.RegisterType<ScreenshotCaptureState>().SingleInstance();
        builder.RegisterType<VideoCaptureState>().SingleInstance();
        builder.RegisterType<HmdState>().AsSelf().As<IHmdState>().SingleInstance();
        builder.RegisterType<AuralizationLogic>().As<IAuralizationLogic>().SingleInstance();
        builder.RegisterType<VideoEditor>().As<IVideoEditor>().SingleInstance();
        builder.RegisterType<LightManagement.LightManagement>().AsSelf().As<ILightManagement>().SingleInstance();
        builder.RegisterType<AutoQaPerformanceLogger>().As<IAutoQaPerformanceLogger>().SingleInstance();
        builder.RegisterType<PaperModelCustomizationState>().SingleInstance();
        builder.RegisterType<ProgressInfo>().As<IProgressInfo>();
        builder.RegisterType<HelpPanelState>().SingleInstance();
        builder.RegisterType<SafeFrameManager>().SingleInstance();
        builder.RegisterType<UploadsMigrationState>().SingleInstance();
        builder.RegisterType<FavoriteViewNavigationHandler>().SingleInstance();
        builder.RegisterType<FavoriteViewProvider>().As<IFavoriteViewProvider>().SingleInstance();
        builder.RegisterType<PanoramaCreator>().As<IPanoramaCreator>();
        builder.RegisterType<DateTimeProvider>().As<IDateTimeProvider>().SingleInstance();
        builder.RegisterType<Materials.SkyboxProvider>().SingleInstance();
        builder.RegisterType<AssetEditing.EltadorAssetManager>().SingleInstance();
        builder.RegisterType<BuildingPerformance.BuildingPerformanceState>().SingleInstance();
        builder.RegisterType<LoadingPanelViewModel>();
        builder.RegisterType<StandaloneExportState>().SingleInstance();
        builder.RegisterType<Standalone.StandaloneExporter>().As<Standalone.IStandaloneExporter>();
        builder.RegisterType<Standalone.StandaloneGenerator>().As<Standalone.IStandaloneGenerator>();
        builder.Register<WebStandalone.IWebStandaloneProvider>(c => c.Resolve<WebStandalone.IAccountWebStandaloneProvider>());
        builder.Register(c =>
        {
            var renderingSync = c.Resolve<Cad.RenderingSync.ICadRenderingSync>();
            return new RendererWindowViewModel(renderingSync.StartRenderingSessionAsync);
        });
        builder.RegisterType<CadViewsProvider>().SingleInstance();
        builder.RegisterType<PerspectiveViewsProvider>();
        builder.RegisterType<WorldExport.WorldInfoProvider>().As<WorldExport.IWorldInfoProvider>();
        builder.RegisterType<Assets.AssetNameProvider>().As<Assets.IAssetNameProvider>();
        builder.RegisterType<SiteContext.SiteContextStorage>().As<SiteContext.ISiteContextStorage>();
        builder.RegisterType<EltadorViews.EmbeddedEltadorViewsProviderFactory>().As<EltadorViews.IEmbeddedEltadorViewsProviderFactory>();
        builder.RegisterType<EmbeddedLightPresetsProviderFactory>().As<IEmbeddedLightPresetsProviderFactory>();
    }
}
