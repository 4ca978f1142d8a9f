/*
 * Opens one visual settings window for the renderer and keeps the command's enabled state and
 * tooltip in step with a shared command state. The constructor builds that state from a factory
 * and subscribes to its change event, so availability is recomputed whenever the state reports a
 * change. Executing creates the window and shows it centred on its owner, or brings back the
 * window that is already open. Closing the window clears the reference and the active flag, so the
 * next execution creates a new window.
 */
#region

using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Eltador.AvaloniaTheme;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.Views.Settings.Visual;
using log4net.Core;

#endregion

namespace Eltador.RendererHost.Commands
{
    using Commands = Eltador.Localization.Commands;

    public sealed class OpenVisualSettingsCommand : EltadorUiCommand
    {
        private readonly ICommandState _commandState;
        private readonly Func<VisualSettingsWindow> _visualSettingsWindowFactory;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private VisualSettingsWindow _visualSettingsWindow;

        public OpenVisualSettingsCommand(
            Visual owner,
            ILogger logger,
            Func<IEltadorUiCommand, ICommandState> commandStateFactory,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            Func<VisualSettingsWindow> visualSettingsWindowFactory,
            IAutoQaPerformanceLogger autoQaPerformanceLogger)
            : base(owner,
                   logger,
                   autoQaPerformanceLogger)
        {
            // The requirements chained here configure the command state; its IsEnabled and ToolTip
            // then drive SetAvailability.
            _commandState = commandStateFactory(this)
                            .RequiresApiCaptureState()
                            .RequiresRendererDocument(true, true)
                            .IsLockedInGuiModes(GuiMode.Standard);
            _commandState.CommandStateChanged += OnSetAvailability;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _visualSettingsWindowFactory = visualSettingsWindowFactory;
            Title = Commands.VisualSettings_Title;
            // Sets the initial enabled state and tooltip, because the handler above runs only when
            // the state raises its change event.
            SetAvailability();
        }

        private void OnSetAvailability(object sender,
                                       EventArgs args)
        {
            SetAvailability();
        }

        /// <summary>
        /// IsEnabled comes only from the command state. The document checks run after the tooltip
        /// is set and override it: with no source the no-document text is shown, and with an
        /// inaccessible source the inaccessible-project text is shown. Otherwise the state's
        /// tooltip is kept, or the default help text if the state gives none.
        /// </summary>
        private void SetAvailability()
        {
            IsEnabled = _commandState.IsEnabled;
            ToolTip   = _commandState.ToolTip ?? Commands.VisualSettings_HelpText;

            if (_rendererActiveDocumentObserver.Source == null)
            {
                ToolTip = VisualSettings.VisualSettings_Locked_NoDocument_Body;
            }
            else if (_rendererActiveDocumentObserver.IsSourceAccessible == false)
            {
                ToolTip = VisualSettings.VisualSettings_Locked_ProjectInaccessible_Body;
            }
        }

        protected override Task OnExecuteAsync(object parameter)
        {
            IsActive = true;

            // Only one window is kept; a second execution restores and activates it instead of
            // opening another.
            if (_visualSettingsWindow == null)
            {
                _visualSettingsWindow = _visualSettingsWindowFactory();
                _visualSettingsWindow.Closed += OnVisualSettingsWindowClosed;
                _visualSettingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _visualSettingsWindow.Show(Window);
            }
            else
            {
                _visualSettingsWindow.ActivateAndRestore();
            }

            return Task.CompletedTask;
        }

        private void OnVisualSettingsWindowClosed(object sender, EventArgs e)
        {
            // Detaches the handler from the closed window and clears the reference, so the null
            // check in OnExecuteAsync creates a fresh window next time.
            _visualSettingsWindow.Closed -= OnVisualSettingsWindowClosed;
            _visualSettingsWindow = null;
            IsActive              = false;
        }
    }
}
