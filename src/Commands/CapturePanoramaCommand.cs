/*
 * Captures the renderer's current view as a mono or stereo panorama; derived classes choose which
 * through the isStereo argument. The command is enabled only when the command state allows it and
 * the camera is in perspective mode, and it recomputes this whenever either of them changes. On
 * execution it reads the camera in one API scope, then opens a second scope to configure and start
 * capturing into a temporary PNG. It awaits a TaskCompletionSource that the renderer's result
 * callback completes, then builds the panorama from the file bytes and the earlier camera. Cleanup
 * removes the live-update block, stops the capture state and deletes the temporary file, ignoring
 * errors from the last two steps.
 */
using Eltador.AvaloniaTheme;
using Eltador.Core;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.License;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.ViewModels.ClickTracking;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.WorldTransfer;
using Eltador.ViewModels;
using System.IO;
using Eltador.RendererApi.EltadorAPI;
using BasicTypes = Eltador.BasicTypes;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

public abstract class CapturePanoramaCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly IEltadorInstance _eltadorInstance;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly PanoramaCaptureState _panoramaCaptureState;
    private readonly IEltadorCameraProjectionState _cameraProjectionState;
    /// <summary>
    /// Chooses the title, help text, command name used in errors, and the capture mode passed to
    /// the renderer.
    /// </summary>
    private readonly bool _isStereo;
    private readonly Func<IProgressInfo> _progressInfoFactory;
    private readonly IRendererProgressOverlay _progressOverlay;
    private readonly ILiveUpdatesState _liveUpdatesState;
    private readonly ObservableSettingsData _currentSettingsData;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IPanoramaCreator _creator;
    private readonly IApplicationDirectories _applicationDirectories;

    protected CapturePanoramaCommand(Avalonia.Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        IEltadorInstance eltadorInstance, IRendererActiveDocumentObserver rendererActiveDocumentObserver, PanoramaCaptureState panoramaCaptureState,
        IEltadorCameraProjectionState cameraProjectionState, bool isStereo, Func<IProgressInfo> progressInfoFactory, IRendererProgressOverlay progressOverlay,
        ILiveUpdatesState liveUpdatesState, ISettingsDataProvider settingsDataProvider, IFileSystemProvider fileSystemProvider, IPanoramaCreator creator,
        IApplicationDirectories applicationDirectories, ViewModels.AutoQaPerformance.IAutoQaPerformanceLogger autoQaPerformanceLogger)
        : base(owner, logger, autoQaPerformanceLogger)
    {
        // Set first because the license requirement below takes Title as its label.
        Title = isStereo ? Commands.CapturePanorama_Stereo_Title : Commands.CapturePanorama_Mono_Title;
        _commandState = commandStateFactory(this).RequiresRenderer().RequiresApiCaptureState()
            .RequiresLicense(licenseLogic => licenseLogic.IsFeaturePanoramaAvailable, Title)
            .IsLockedInGuiModes(GuiMode.Vr).IsLockedInVR().IsLockedWhileEditingSiteContext();
        _commandState.CommandStateChanged += OnSetAvailability;
        (_eltadorInstance, _rendererActiveDocumentObserver, _panoramaCaptureState, _cameraProjectionState, _isStereo) =
            (eltadorInstance, rendererActiveDocumentObserver, panoramaCaptureState, cameraProjectionState, isStereo);
        (_progressInfoFactory, _progressOverlay, _liveUpdatesState, _currentSettingsData) =
            (progressInfoFactory, progressOverlay, liveUpdatesState, settingsDataProvider.CurrentSettingsData);
        (_fileSystemProvider, _creator, _applicationDirectories) = (fileSystemProvider, creator, applicationDirectories);
        // Projection changes re-evaluate availability alongside command-state changes.
        _cameraProjectionState.PropertyChanged += (_, _) => SetAvailability();
        SetAvailability();
    }

    private void OnSetAvailability(object sender, EventArgs args)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        string GetHelpText()
        {
            // The perspective requirement message takes precedence over the mono or stereo help
            // text.
            if (!_cameraProjectionState.IsInPerspectiveMode)
            {
                return string.Format(Commands.Shared_Error_ProjectionMode_NotInPerspective, Title);
            }

            return _isStereo ? Commands.CapturePanorama_Stereo_HelpText : Commands.CapturePanorama_Mono_HelpText;
        }

        IsActive = false;
        IsEnabled = _commandState.IsEnabled && _cameraProjectionState.IsInPerspectiveMode;
        // GetHelpText is used only when the command state gives no reason of its own.
        ToolTip = _commandState.ToolTip ?? GetHelpText();
    }

    private string CommandName
    {
        get
        {
            // These names identify the command in the exceptions it raises.
            return _isStereo ? nameof(CapturePanoramaStereoCommand) : nameof(CapturePanoramaMonoCommand);
        }
    }

    // ncrunch: no coverage start
    protected override async Task OnExecuteAsync(object parameter)
    {
        _commandState.VerifyCanExecute();

        // Don't allow panorama exports in an orthographic camera mode
        if (_cameraProjectionState.IsInOrthographicMode)
        {
            // Checked again at execution, as the enabled flag may be stale.
            throw new CommandExecutionException(CommandName, string.Format(Commands.Shared_Error_ProjectionMode, Title));
        }

        // A new GUID per run keeps each capture's file distinct; the cleanup in
        // ExecutePanoramaCaptureAsync deletes it.
        var fileName = Path.Combine(_applicationDirectories.Temporary, $"{Guid.NewGuid():D}.png");

        // Read before the capture starts, in its own API scope that is disposed right away, and
        // used later to build the panorama camera parameters.
        EltadorAPI.CameraParams camera = default;
        using (var apiScope = _eltadorInstance.BeginApiScope())
        {
            if (!apiScope.TryGetCameraApi(out var cameraApi))
            {
                throw new EltadorRendererException(EltadorResult.FAILURE, "Could not acquire camera API");
            }

            cameraApi.GetCamera(ref camera);
        }

        IProgressInfo progressInfo = _progressInfoFactory();
        try
        {
            _progressOverlay.ShowProgress(progressInfo);

            await ExecutePanoramaCaptureAsync(fileName, camera, progressInfo);
        }
        catch (OperationCanceledException)
        {
            // Rethrown as is, so the general catch below does not wrap it.
            throw;
        }
        catch (CaptureStateCouldNotOccupyException ex)
        {
            throw new CommandExecutionException(CommandName,
                string.Format(Commands.Shared_Error_CaptureInProgress_Body, CommandName, ex.Message));
        }
        catch (Exception ex)
        {
            // ncrunch: no coverage
            throw new CommandExecutionException("CapturePanoramaCommand", ex.Message, ex);
        }
        finally
        {
            // Covers failures before ExecutePanoramaCaptureAsync reaches its own finally, such as
            // ShowProgress throwing.
            progressInfo.Complete();
        }
    }
    // ncrunch: no coverage end

    private async Task ExecutePanoramaCaptureAsync(string fileName, CameraParams camera, IProgressInfo progressInfo)
    {
        // The token source goes to the progress info so cancelling there reaches the token; the
        // TaskCompletionSource is completed only by the render callback.
        var cancellationTokenSource = new CancellationTokenSource();
        var tcs = new TaskCompletionSource<string>();

        progressInfo.SetCancellationTokenSource(cancellationTokenSource);

        // Disposed manually in the outermost finally, after all other cleanup.
        var apiScope = _eltadorInstance.BeginApiScope();
        try
        {
            if (!apiScope.TryGetCaptureApi(out var captureApi))
            {
                throw new EltadorRendererException(EltadorResult.FAILURE, "Could not acquire capture API");
            }

            // The renderer calls this with its result code; if the instance has stopped, the task
            // is cancelled at once.
            void VerifyRenderResult(int code)
            {
                if (!_eltadorInstance.IsRunning)
                {
                    tcs.SetCanceled(); // Let the calling task know that user cancelled
                    return;
                }

                var result = (EltadorResult)code;
                // Completes the task on the thread pool, so continuations that run inline when the
                // result is set do not run on the callback's thread.
                _ = Task.Run(() =>
                {
                    if (result == EltadorResult.OK)
                    {
                        tcs.SetResult(fileName);
                    }
                    else if (result == EltadorResult.CANCELED)
                    {
                        tcs.SetCanceled();
                    }
                    else
                    {
                        tcs.SetException(new EltadorRendererException(
                            result, "Panorama rendering failed"));
                    }
                });
            }

            // The live-update block goes on before Start, and is removed right away if Start
            // throws, since the finally below only covers a started capture.
            _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.PanoramaCapture);
            _panoramaCaptureState.IsStereo = _isStereo;
            try
            {
                _panoramaCaptureState.Start();
            }
            catch
            {
                _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.PanoramaCapture);
                throw;
            }
            try
            {
                captureApi.ConfigurePanorama(_isStereo);

                _logger.LogInformation($"Capturing panorama -> '{fileName}'");
                
                // While this currently doesn't seem to work, we call this now to prevent visual glitches on our progress bar when the callback is first invoked
                progressInfo.SetProgress(0, Localization.Panorama.Export_Title);

                var currentScene = _rendererActiveDocumentObserver.Source;
                var currentSceneName = currentScene.Name;
                // Read now for the export report sent after the panorama is created.
                BasicTypes.PanoramaResolution resolution = _currentSettingsData.GetSetting<PanoramaResolution>().Value.Value;
                BasicTypes.RenderQuality renderQuality = _currentSettingsData.GetSetting<RenderQuality>().Value.Value;

                IDisposable startSubscription = null;
                // The renderer fills startSubscription through ref; the finally below disposes it.
                var result = captureApi.StartPanoramaCapturing(
                    fileName,
                    VerifyRenderResult,
                    p => progressInfo.SetProgress((int)(p * 100), progressInfo.Title),
                    ref startSubscription);
                try
                {
                    CancellationTokenRegistration registration;
                    // Only OK wires cancellation to StopCapturing; other codes throw, and the
                    // subscription is still disposed.
                    switch (result)
                    {
                        case EltadorResult.OK:
                            registration = cancellationTokenSource.Token.Register(() => captureApi.StopCapturing());
                            break;
                        case EltadorResult.INVALID_OPERATION:
                            throw new CommandExecutionException(CommandName, string.Format(Commands.Shared_Error_InvalidOperation_Body, CommandName));
                        default:
                            throw new CommandExecutionException(CommandName, Commands.CapturePanorama_Error_Generic_Body);
                    }

                    try
                    {
                        // Waits for VerifyRenderResult; the registration is disposed on success,
                        // cancel or failure, so a later cancel no longer calls StopCapturing.
                        await tcs.Task;
                    }
                    finally
                    {
                        registration.Dispose();
                    }

                    _logger.LogInformation($"Creating panorama for -> '{fileName}'");
                    progressInfo.SetIndeterminate(progressInfo.Title);

                    // Reads the file through fileName, the same path the task result carries.
                    var imageData = _fileSystemProvider.ReadAllBytes(fileName);
                    var cameraParams = PanoramaCameraParamsCreator.Create(camera);

                    _creator.CreatePanorama(
                        imageData,
                        currentSceneName,
                        _isStereo,
                        cameraParams);

                    // Reached only after the panorama was created without error.
                    ExportObserver.OnExportComplete(new PanoramaExportUserAction(new RenderingPanoramaData(_isStereo, resolution, renderQuality)));
                }
                finally
                {
                    startSubscription.Dispose();
                }
            }
            finally
            {
                progressInfo.Complete();

                cancellationTokenSource.Dispose();

                _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.PanoramaCapture);

                // Each step runs in its own try, so a failed Stop still lets the temporary file be
                // deleted.
                var listOfCleanupActions = new List<Action>
                {
                    _panoramaCaptureState.Stop,
                    () =>
                    {
                        if (_fileSystemProvider.Exists(fileName))
                        {
                            _fileSystemProvider.Delete(fileName);
                        }
                    }
                };

                foreach (var action in listOfCleanupActions)
                {
                    try
                    {
                        action();
                    }
                    catch
                    {
                        // These actions are not important enough that exceptions should be propagated
                    }
                }
            }
        }
        finally
        {
            // Released last, after the capture state has been stopped and the file deleted.
            apiScope.Dispose();
        }
    }
}
