/*
 * Toggles the help panel and keeps the command's active state in step with the panel's IsExpanded,
 * whether the panel changes through this command or elsewhere.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Eltador.AvaloniaTheme;
using Eltador.Commands;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer.Help;
using log4net;
using Eltador.Localization;

namespace Eltador.RendererHost.Commands;

using Commands = global::Eltador.Localization.Commands;

public sealed class ToggleHelpCommand : EltadorUiCommand
{
    private readonly HelpPanelState _helpPanelState;

    public ToggleHelpCommand(Visual owner, ILogger logger, HelpPanelState helpPanelState, IAutoQaPerformanceLogger autoQaPerformanceLogger)
        : base(owner, logger, autoQaPerformanceLogger)
    {
        _helpPanelState = helpPanelState;

        // The title adds the label for the physical H key in brackets.
        Title = $"{Commands.ToggleHelp_Title} [{ PhysicalKeyToStringConverter.Convert(PhysicalKey.H)}]";
        ToolTip = Commands.ToggleHelp_HelpText;
        SetActive();

        // A weak subscription, so the panel state does not keep this command alive; only
        // IsExpanded changes refresh IsActive.
        PropertyChangedWeakEventManager.AddHandler(_helpPanelState, OnSetActive, this, nameof(HelpPanelState.IsExpanded));
    }

    private void SetActive()
    {
        IsActive = _helpPanelState.IsExpanded;
    }

    private void OnSetActive(object sender, PropertyChangedEventArgs e)
    {
        SetActive();
    }

    protected override Task OnExecuteAsync(object parameter)
    {
        _helpPanelState.IsExpanded = !_helpPanelState.IsExpanded;
        return Task.CompletedTask;
    }
}
