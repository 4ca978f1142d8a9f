/*
 * Runs an AI enhancement flow: it checks login and image-size limits, renders an EXR file under a
 * cancellable progress overlay, then passes the file to a cloud collaboration export dialog. Size
 * limits are fetched once and cached. The size is checked twice, first from the screenshot
 * settings before rendering and then against the size of the rendered EXR. One dialog instance and
 * the current EXR path persist between executions, so running again re-shows a pending dialog
 * instead of rendering again. A failed upload re-feeds the same file, and closing the dialog
 * clears both fields.
 */
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Chaos.CloudIntegration.Adapter.Client;
using Chaos.CloudIntegration.Adapter.Dto;
using Eltador.AvaloniaTheme;
using Eltador.Core.Util;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Converter;
using Eltador.EltadorSettings.Setting;
using Eltador.Integration;
using Eltador.License;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererHost.AIEnhancer;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Renderer;
using Eltador.Views.CloudCollaboration;
using log4net;
using Eltador.Accounts.Services;
using Eltador.BasicTypes;
using SkiaSharp;

using Image = Avalonia.Controls.Image;

namespace Eltador.RendererHost.Commands
{
    using Commands = Eltador.Localization.Commands;
    using AIEnhancer = Eltador.Localization.AIEnhancer;

    public sealed class AIEnhancerCommand : AuthenticatedEltadorUiCommand
    {
        private readonly ICommandState _commandState;
        private readonly Func<IProgressInfo> _progressInfoFactory;
        private readonly IRendererProgressOverlay _progressOverlay;
        private readonly ExrImageGenerator _aiEnhancerExecutor;
        private readonly IShutdownManager _shutdownManager;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IAiLimitsApiClient _aiLimitsApiClient;
        private readonly IViewportContextProvider _viewportContextProvider;
        /// <summary>
        /// Cached enhancer limits, fetched on the first execution and never refreshed. While this
        /// is null, IsResolutionWithinBounds accepts every size.
        /// </summary>
        private AiEnhancerLimitsResponse _aiEnhancerLimits;

        /// <summary>
        /// Holds the dialog open across executions. It is set only by ShowCloudCollaborationDialog
        /// and cleared only by OnCloudCollaborationDialogClosed.
        /// </summary>
        private CloudCollaborationExportDialog _cloudCollaborationDialog;
        /// <summary>
        /// Owns the weak UploadFinished and Closed handlers, so disposing it detaches both of them
        /// together.
        /// </summary>
        private WeakSubscriptionLifetime _cloudCollaborationDialogSubscription;
        /// <summary>
        /// Path of the last rendered EXR. It is cleared when the size is rejected, when an upload
        /// completes or when the dialog closes, and each of these makes the next execution render
        /// again.
        /// </summary>
        private string _exrFile;

        public AIEnhancerCommand(
            Visual owner,
            ILogger logger,
            Func<IEltadorUiCommand, ICommandState> commandStateFactory,
            Func<IProgressInfo> progressInfoFactory,
            IRendererProgressOverlay progressOverlay,
            ExrImageGenerator aiEnhancerExecutor,
            IChaosAccountManager accountManager,
            IAutoQaPerformanceLogger autoQaPerformanceLogger,
            IShutdownManager shutdownManager,
            ISettingsDataProvider settingsDataProvider,
            IAiLimitsApiClient aiLimitsApiClient,
            IViewportContextProvider viewportContextProvider)
            : base(owner, logger, autoQaPerformanceLogger, accountManager)
        {
            // Enablement and tooltip both come from this chained state. The constructor subscribes
            // to its change event and then applies the current state once at the end.
            _commandState = commandStateFactory(this)
                .RequiresRenderer()
                .RequiresApiCaptureState()
                .RequiresRendererDocument()
                .RequiresLicense(license => license.IsFeatureAiEnhancerAvailable)
                .IsLockedInVR()
                .IsLockedInGuiModes(GuiMode.DisplayOnlyMode)
                .IsLockedWhileEditingSiteContext()
                .IsLockedWhenChaosGenAiIsDisabled();
            _commandState.CommandStateChanged += OnSetAvailability;
            _progressInfoFactory = progressInfoFactory;
            _progressOverlay = progressOverlay;
            _aiEnhancerExecutor = aiEnhancerExecutor;
            _shutdownManager = shutdownManager;
            _settingsDataProvider = settingsDataProvider;
            _aiLimitsApiClient = aiLimitsApiClient;
            _viewportContextProvider = viewportContextProvider;

            Title = Commands.AIEnhancer_Title;
            ToolTip = Commands.AIEnhancer_HelpText;
            Tag = Miscellaneous.Beta_Text;

            SetAvailability();
        }

        private void OnSetAvailability(object sender, EventArgs eventArgs)
        {
            SetAvailability();
        }

        private void SetAvailability()
        {
            IsEnabled = _commandState.IsEnabled;
            // Falls back to the normal help text when the state supplies no tooltip of its own.
            ToolTip = _commandState.ToolTip ?? Commands.AIEnhancer_HelpText;
        }

        protected override async Task OnExecuteAsync(object parameter)
        {
            _commandState.VerifyCanExecute();

            // A failed or abandoned login ends the command silently, because
            // EnsureAuthenticatedAsync reports it as false rather than throwing.
            if (!await EnsureAuthenticatedAsync())
            {
                return;
            }

            // This fetch sits outside the try block, so an error here propagates unwrapped and
            // does not close an existing dialog.
            if (_aiEnhancerLimits == null)
            {
                var limitsResponse = await _aiLimitsApiClient.GetLimitsAsync();
                _aiEnhancerLimits = limitsResponse.Enhancer;
            }

            // Pre-checks the configured size so that nothing is rendered when the settings already
            // exceed the limits.
            var exportSize = GetResolutionSetting(_settingsDataProvider.CurrentSettingsData, EltadorApp.Current?.MainWindow, _viewportContextProvider);
            if (!IsResolutionWithinBounds(exportSize))
            {
                return;
            }

            var progressInfo = _progressInfoFactory();
            // The token source is scoped to this execution and handed to the progress info, which
            // lets the overlay cancel the render.
            using var cancellationTokenSource = new CancellationTokenSource();
            progressInfo.SetCancellationTokenSource(cancellationTokenSource);
            try
            {
                // Both the dialog and the file exist only after a successful render whose dialog
                // has not been closed or whose upload has not finished.
                if (_cloudCollaborationDialog != null && _exrFile != null)
                {
                    // If the dialog is not closed and we already have an EXR file, show the dialog and
                    // return without generating a new EXR image.

                    ShowCloudCollaborationDialog();
                    return;
                }

                if (_cloudCollaborationDialog != null)
                {
                    // The dialog is present but without an EXR file, which means that the previous generation did not succeed.
                    // To avoid showing multiple modals, we need to close the currently opened dialog, re-generate
                    // a new EXR, refresh the new dialog and show it again.

                    _cloudCollaborationDialog.HideAndDeactivate();
                    await _cloudCollaborationDialog.RefreshAsync();
                }

                // Keeps the application alive for the rest of the try block, covering both the
                // render and the hand-off to the dialog.
                using var _ = _shutdownManager.BeginKeepAliveScope($"{nameof(AIEnhancerCommand)}.{nameof(OnExecuteAsync)}");

                progressInfo.SetProgress(0, AIEnhancer.Rendering_Progress_Title);
                _progressOverlay.ShowProgress(progressInfo);
                (_exrFile, var exrResolution) = await _aiEnhancerExecutor.GenerateExrImageAsync(progressInfo, cancellationTokenSource.Token);
                progressInfo.Complete();

                // The rendered image is checked against the limits again. A rejected file is
                // forgotten so that it is never offered for upload.
                if (!IsResolutionWithinBounds(exrResolution))
                {
                    _exrFile = null;
                    return;
                }

                // If the user logged out during the render, the path is kept but no dialog is
                // shown. Because the dialog is null, the next execution renders again anyway.
                if (IsAuthenticated)
                {
                    ShowCloudCollaborationDialog();
                    await _cloudCollaborationDialog.SetInputAsync(_exrFile);
                }
            }
            catch (CaptureStateCouldNotOccupyException captureStateCouldNotOccupyException)
            {
                // Wraps the failure in a localized message that names this command and includes
                // the original message.
                var commandName = Commands.AIEnhancer_Title;
                var errorMessage = string.Format(Commands.Shared_Error_CaptureInProgress_Body, commandName, captureStateCouldNotOccupyException.Message);
                throw new CommandExecutionException(this.GetType().Name, errorMessage, captureStateCouldNotOccupyException);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the dialog is closed, which also resets the cached path, and the
                // cancellation is rethrown unchanged.
                _cloudCollaborationDialog?.Close();
                throw;
            }
            catch (Exception e)
            {
                _cloudCollaborationDialog?.Close();

                throw new CommandExecutionException(this.GetType().Name, e.Message, e);
            }
            finally
            {
                // Completing the progress in finally covers every exit path, including the early
                // returns inside the try block.
                progressInfo.Complete();
            }
        }

        /// <summary>
        /// The longer side is tested against the maximum and the shorter side against the minimum.
        /// For example, with a minimum of 512 and a maximum of 4096, 5000x3000 fails on the maximum
        /// and 3000x400 fails on the minimum. The message box is not awaited, so false is returned
        /// while the message is still on screen.
        /// </summary>
        private bool IsResolutionWithinBounds(SKSizeI resolution)
        {
            if (_aiEnhancerLimits == null)
            {
                return true;
            }

            if (Math.Max(resolution.Width, resolution.Height) > _aiEnhancerLimits.MaxImageResolution)
            {
                _logger.LogWarning($"EXR resolution {resolution} is out of range");
                MessageBox.ShowAsync(Window, Commands.Shared_GenericError_Title, AIEnhancer.Error_ImageTooBig_Body,
                    builder => builder.WithOkButton(), MessageBox.ErrorIcon);
                return false;
            }

            if (Math.Min(resolution.Width, resolution.Height) < _aiEnhancerLimits.MinImageResolution)
            {
                _logger.LogWarning($"EXR resolution {resolution} is out of range");
                MessageBox.ShowAsync(Window, Commands.Shared_GenericError_Title, AIEnhancer.Error_ImageTooSmall_Body,
                    builder => builder.WithOkButton(), MessageBox.ErrorIcon);
                return false;
            }

            return true;
        }

        /// <summary>
        /// For WYSIWYG with a known window, the client size is used directly. Convert.ToInt32
        /// rounds a double to the nearest integer and sends halves to the even value, so 1280.5
        /// becomes 1280. All other cases go through SettingsResolutionConverter.
        /// </summary>
        private static SKSizeI GetResolutionSetting(ObservableSettingsData settingsData, TopLevel window, IViewportContextProvider viewportContextProvider)
        {
            var screenshotResolution = settingsData.GetValue<Setting.ScreenshotResolution, Eltador.BasicTypes.ScreenshotResolution>();
            // When the window is null, WYSIWYG falls through to the converter path.
            if (screenshotResolution == Eltador.BasicTypes.ScreenshotResolution.WYSIWYG && window?.ClientSize is Avalonia.Size wysiwygRes)
            {
                return new SKSizeI(Convert.ToInt32(wysiwygRes.Width), Convert.ToInt32(wysiwygRes.Height));
            }

            var customX = settingsData.GetValue<ScreenshotResolutionX, uint>();
            var customY = settingsData.GetValue<ScreenshotResolutionY, uint>();
            // The viewport aspect ratio is passed only for a custom resolution that has the
            // viewport-ratio option set. Otherwise the default value is passed.
            var aspectRatio = screenshotResolution == Eltador.BasicTypes.ScreenshotResolution.CustomResolution && settingsData.GetValue<ScreenshotViewportAspectRatio, bool>()
                ? viewportContextProvider.AspectRatio
                : default;
            var (resolutionWidth, resolutionHeight) = SettingsResolutionConverter.ConvertResolution(screenshotResolution, customX, customY, aspectRatio);

            return new SKSizeI(Convert.ToInt32(resolutionWidth), Convert.ToInt32(resolutionHeight));
        }

        /// <summary>
        /// The first call creates the dialog, subscribes weakly to it and shows it centred on its
        /// owner. Later calls only re-show and activate the existing instance.
        /// </summary>
        private void ShowCloudCollaborationDialog()
        {
            if (_cloudCollaborationDialog == null)
            {
                _cloudCollaborationDialog = EltadorRendererApp.Current.ResolveWindow<CloudCollaborationExportDialog>();
                // Disposes any leftover subscription before creating a new one, so handlers from
                // an earlier dialog cannot stay attached.
                _cloudCollaborationDialogSubscription?.Dispose();
                _cloudCollaborationDialogSubscription = new WeakSubscriptionLifetime();
                _cloudCollaborationDialog.UploadFinished += WeakEventHandler.Build<CloudCollaborationExportCompleteEventArgs>(OnCloudCollaborationDialogUploadFinished, _cloudCollaborationDialogSubscription, h => _cloudCollaborationDialog.UploadFinished -= h);
                _cloudCollaborationDialog.Closed += WeakEventHandler.Build(OnCloudCollaborationDialogClosed, _cloudCollaborationDialogSubscription, h => _cloudCollaborationDialog.Closed -= h);
                _cloudCollaborationDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _cloudCollaborationDialog.Show();
                _cloudCollaborationDialog.ShowInTaskbar = true;
            }
            else
            {
                _cloudCollaborationDialog.ShowAndActivate();
            }
        }

        /// <summary>
        /// An async void handler, so any exception from RefreshAsync or SetInputAsync is not
        /// observed here. A completed upload drops the path so the next execution renders anew.
        /// Otherwise the dialog is refreshed and given the same EXR again for a retry.
        /// </summary>
        private async void OnCloudCollaborationDialogUploadFinished(object sender, CloudCollaborationExportCompleteEventArgs e)
        {
            if (e.IsUploadCompleted)
            {
                _exrFile = null;
            }
            else
            {
                await _cloudCollaborationDialog.RefreshAsync();
                await _cloudCollaborationDialog.SetInputAsync(_exrFile);
            }
        }

        /// <summary>
        /// Resetting every shared field here means the next execution creates a fresh dialog and
        /// renders a new EXR.
        /// </summary>
        private void OnCloudCollaborationDialogClosed(object sender, EventArgs e)
        {
            _cloudCollaborationDialogSubscription?.Dispose();
            _cloudCollaborationDialogSubscription = null;
            _cloudCollaborationDialog = null;
            _exrFile = null;
        }
    }
}
