/*
 * Implements the Light Management mode. Enabling and disabling turn scene interaction on or off
 * and update the light icon visibility before the base hooks, which always succeed. Availability
 * comes from the base document checks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Avalonia.Controls;
using Eltador.EltadorSettings;
using Eltador.RendererHost;
using Eltador.Renderer;
using Eltador.RendererHost.ApplicationState;
using Eltador.ViewModels;
using Eltador.ViewModels.LightManagement;
using Eltador.Views.LightManagement;
using Eltador.SceneModel;

namespace Eltador.RendererHost.ApplicationState;

public sealed class LightManagementModeState : BaseApplicationModeState
{
    private readonly ISettingsDataProvider _settingsDataProvider;

    public LightManagementModeState(
        IRendererActiveDocumentObserver activeDocumentObserver,
        ISettingsDataProvider settingsDataProvider) : base(activeDocumentObserver)
    {
        _settingsDataProvider = settingsDataProvider;
    }

    public override GuiMode GuiMode => GuiMode.LightManagement;

    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        yield return ((UserControl)modeLifetimeScope.Resolve<LightManagementPanel>(), RendererWindowHostPanelOrientation.Left);
    }

    public override void RegisterModeServices(ContainerBuilder builder)
    {
        // The view model is a singleton in the mode container, so the panel shares its state
        // across resolves.
        builder.RegisterType<LightManagementViewModel>().SingleInstance();
        builder.RegisterType<LightManagementPanel>();
    }

    protected override Task<bool> OnTryEnableAsync()
    {
        // The scene is updated first; the base hook then returns true, so enabling always
        // succeeds.
        SetInteractive(true);
        return base.OnTryEnableAsync();
    }

    protected override Task<bool> OnTryDisableAsync()
    {
        SetInteractive(false);
        return base.OnTryDisableAsync();
    }

    private void SetInteractive(bool interactive)
    {
        if (EltadorRendererApp.Current?.MainWindow?.ViewModel.Scene is { } scene)
        {
            scene.IsInteractionEnabled = interactive;
            // Light icons show only while the mode is interactive and the user setting is on. For
            // example, enabling with the setting off leaves ShowLightIcons false.
            scene.CadWorld.ShowLightIcons = interactive && _settingsDataProvider.CurrentSettingsData.GetValue<Setting.ShowLightIcons, bool>();
        }
    }
}
