/*
 * Implements the Building Performance mode. It is available on Windows only, regardless of the
 * active document. Enabling it shows a left panel and a section tool overlay bound to the host
 * renderer. RegisterModeServices supplies the views, view models and the PDF/XLSX export modules
 * those resolve from. A successful disable turns off the visualization and scene interaction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Avalonia.Controls;
using Eltador.Renderer;
using Eltador.RendererHost;
using Eltador.ViewModels;
using Eltador.ViewModels.BuildingPerformance;
using Eltador.Views;
using Eltador.Views.BuildingPerformance;
using Eltador.Export.Pdf;
using Eltador.Export.Xlsx;
using Eltador.SceneModel;

namespace Eltador.RendererHost.ApplicationState;

public sealed class BuildingPerformanceModeState : BaseApplicationModeState
{
    private readonly BuildingPerformanceState _state;

    public BuildingPerformanceModeState(
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        BuildingPerformanceState state) : base(rendererActiveDocumentObserver)
    {
        _state = state;
    }

    public override GuiMode GuiMode => GuiMode.BuildingPerformance;

    /// <summary>
    /// This replaces the base checks instead of extending them, so no accessible source is
    /// required.
    /// </summary>
    public override bool IsAvailable => OperatingSystem.IsWindows();

    protected override IEnumerable<FloatingOverlayWindow> CreateModeSpecificOverLays(
        ILifetimeScope modeLifetimeScope,
        IRendererWindow renderer)
    {
        // The renderer is passed as a typed parameter, so the window is bound to the calling
        // host's renderer.
        yield return modeLifetimeScope.Resolve<SectionToolWindow>(TypedParameter.From(renderer));
    }

    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        yield return ((UserControl)modeLifetimeScope.Resolve<BuildingPerformancePanel>(), RendererWindowHostPanelOrientation.Left);
    }

    public override void RegisterModeServices(ContainerBuilder builder)
    {
        // SingleInstance types are shared by every resolve from the container built here. The
        // plain RegisterType views are created new on each resolve.
        builder.RegisterType<BuildingPerformanceRoomVisualizator>().As<IBuildingPerformanceRoomVisualizator>()
            .SingleInstance();

        // Views
        builder.RegisterType<ImpactOnboardingPanel>();
        builder.RegisterType<BuildingPerformanceSettings>();
        builder.RegisterType<DashboardView>();
        builder.RegisterType<ThermalComfortPanel>();
        builder.RegisterType<RoomComfortReportPanel>();
        builder.RegisterType<BuildingPerformancePanel>();
        builder.RegisterType<RoomListWindow>();
        builder.RegisterType<ReportExportDialog>();
        builder.RegisterType<ReportExportSnapshotProvider>().As<IReportExportSnapshotProvider>()
            .SingleInstance();
        builder.RegisterType<ReportExportService>().As<IReportExportService>()
            .SingleInstance();
        builder.RegisterModule<ExportPdfModule>();
        builder.RegisterModule<ExportXlsxModule>();
        builder.RegisterType<SectionToolWindow>();

        // ViewModels
        builder.RegisterType<BuildingPerformanceStorage>().AsImplementedInterfaces();
        builder.RegisterType<BuildingPerformanceSettingsViewModel>().AsSelfAndImplementedInterfaces().SingleInstance();
        builder.RegisterType<BuildingPerformanceViewModel>().AsSelfAndImplementedInterfaces();
        builder.RegisterType<DashboardViewModel>().SingleInstance();
        builder.RegisterType<RoomDetectionHandler>().SingleInstance();
        builder.RegisterType<ThermalComfortPanelViewModel>().SingleInstance();
        builder.RegisterType<SectionToolWindowViewModel>().SingleInstance();
        builder.RegisterType<ReportExportDialogViewModel>().SingleInstance();
    }

    protected override async Task<bool> OnTryDisableAsync()
    {
        // The base hook always returns true, so the cleanup below runs on every disable that
        // reaches this point.
        bool result = await base.OnTryDisableAsync();

        if (result)
        {
            _state.IsVisualizationEnabled = false;
            // There is no enable override, so this mode never turns interaction back on.
            SetInteractive(false);
        }

        return result;
    }

    private static void SetInteractive(bool interactive)
    {
        if (EltadorRendererApp.Current?.MainWindow?.ViewModel.Scene is { } scene)
            scene.IsInteractionEnabled = interactive;
    }
}
