/*
 * Implements the paper model customization mode. It shows one bottom panel and hands enabling and
 * disabling to a shared customization state object, whose result decides whether the mode switch
 * happens.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Avalonia.Controls;
using Eltador.RendererHost;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.PaperModel;
using Eltador.Views.PaperModel;

namespace Eltador.RendererHost.ApplicationState;

public class PaperModelCustomizationModeState : BaseApplicationModeState
{
    private readonly PaperModelCustomizationState _customizationState;

    public PaperModelCustomizationModeState(
        PaperModelCustomizationState customizationState,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver) : base(rendererActiveDocumentObserver)
    {
        _customizationState = customizationState;
    }

    public override GuiMode GuiMode => GuiMode.PaperModelCustomization;

    protected override IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(
        ILifetimeScope modeLifetimeScope)
    {
        // Bottom orientation, unlike the left-side panels of the other modes.
        yield return ((UserControl)modeLifetimeScope.Resolve<PaperModelCustomizationContextualPanel>(),
            RendererWindowHostPanelOrientation.Bottom);
    }

    protected override Task<bool> OnTryEnableAsync()
    {
        // A false result from the customization state makes TrySetEnabledAsync leave IsEnabled
        // unchanged.
        return Task.FromResult(_customizationState.TryEnable());
    }

    protected override Task<bool> OnTryDisableAsync()
    {
        // Disabling can also be refused here, in which case the panel stays open.
        return Task.FromResult(_customizationState.TryDisable());
    }
}
