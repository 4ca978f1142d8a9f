using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Autofac;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Chaos.NotificationManager.Client;
using Eltador.AvaloniaTheme;
using Eltador.Core;
using Eltador.FeatureFlags;
using Eltador.Hmd;
using Eltador.ProgramHost;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Model;
using Eltador.Renderer;
using Eltador.Services;
using Eltador.Settings;
using Eltador.ViewModels;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using Eltador.Views.ViewManagement;
using static Eltador.RendererHost.Model.ToolbarPanelCommands;
using Eltador.ViewModels.ExportManagement;

#if ELTADOR_CHAOS
using Eltador.CloudCollaboration.Wrapper;
using Chaos.CloudCollaboration;
#endif

namespace Eltador.RendererHost;

public partial class ToolbarPanel : UserControl
{
    private readonly IApplicationState _applicationState;
    private readonly IApiCaptureState _apiCaptureState;
    private readonly IHmdState _hmdState;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly IViewExportManager _viewExportManager;

    private readonly TabStrip[] _modeTabStrips;
    private readonly TabStripItem[] _guiModeTabStripItems;
    private readonly ImmutableDictionary<GuiMode, ChangeApplicationModeCommand> _guiModeCommands;

    private bool _validDocumentOpen;

    public static readonly AttachedProperty<bool> IsSupportedProperty =
        AvaloniaProperty.RegisterAttached<ToolbarPanel, Control, bool>("IsSupported", false);

    public static bool GetIsSupported(Control obj) => obj.GetValue(IsSupportedProperty);
    public static void SetIsSupported(Control obj, bool value) => obj.SetValue(IsSupportedProperty, value);

    public static readonly DirectProperty<ToolbarPanel, bool> ChangeProjectionEnabledProperty =
        AvaloniaProperty.RegisterDirect<ToolbarPanel, bool>(
            nameof(ChangeProjectionEnabled),
            o => o.ChangeProjectionEnabled
        );

    public static readonly DirectProperty<ToolbarPanel, bool> ChangeNavigationEnabledProperty =
        AvaloniaProperty.RegisterDirect<ToolbarPanel, bool>(
            nameof(ChangeNavigationEnabled),
            o => o.ChangeNavigationEnabled
        );
    
    public static readonly DirectProperty<ToolbarPanel, string> ChangeNavigationTooltipProperty =
        AvaloniaProperty.RegisterDirect<ToolbarPanel, string>(
            nameof(ChangeNavigationTooltip),
            o => o.ChangeNavigationTooltip,
            (o, v) => o.ChangeNavigationTooltip = v
        );

    public IEltadorUiCommand MiniMapCommand { get; }
    public IEltadorUiCommand ToggleSafeFrameCommand { get; }
    public IEltadorUiCommand TakeScreenshotCommand { get; }
    public IEltadorUiCommand AIEnhancerCommand { get; }
    public IEltadorUiCommand BatchRenderingCommand { get; }
    public IEltadorUiCommand UploadSceneCommand { get; }
    public IEltadorUiCommand EnvisionLiveLinkCommand { get; }
    public IEltadorUiCommand VrayRenderingCommand { get; }
    public IEltadorUiCommand CapturePanoramaMonoCommand { get; }
    public IEltadorUiCommand CapturePanoramaStereoCommand { get; }
    public IEltadorUiCommand OpenVerasCommand { get; }
    public IEltadorUiCommand PerspectiveProjectionCommand { get; }
    public IEltadorUiCommand TwoPointProjectionCommand { get; }
    public IEltadorUiCommand OrthographicProjectionCommand { get; }
    public IEltadorUiCommand OpenVisualSettingsCommand { get; }
    public IEltadorUiCommand OpenEltadorWindowSettingsCommand { get; }
    public IEltadorUiCommand EnableFlyModeCommand { get; }
    public IEltadorUiCommand EnableWalkModeCommand { get; }
    public IEltadorUiCommand EnableOrDisableHmdCommand { get; }
    public IEltadorUiCommand ToggleHelpCommand { get; }
    
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public IEltadorUiCommand StandaloneExportCommand { get; }
    
    public IEltadorUiCommand StandaloneWebExportCommand { get; }

    public bool IsEnvisionLiveLinkSupported { get; } =
    RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ||
    RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

    private bool _changeProjectionEnabled;

    public bool ChangeProjectionEnabled
    {
        get => _changeProjectionEnabled;
        private set => SetAndRaise(ChangeProjectionEnabledProperty, ref _changeProjectionEnabled, value);
    }

    private bool _changeNavigationEnabled;

    public bool ChangeNavigationEnabled
    {
        get => _changeNavigationEnabled;
        private set => SetAndRaise(ChangeNavigationEnabledProperty, ref _changeNavigationEnabled, value);
    }

    private string _changeNavigationTooltip;

    public string ChangeNavigationTooltip
    {
        get => _changeNavigationTooltip;
        private set => SetAndRaise(ChangeNavigationTooltipProperty, ref _changeNavigationTooltip, value);
    }
}
