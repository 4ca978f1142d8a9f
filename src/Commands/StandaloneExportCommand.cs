/*
 * Exports the active renderer document as a standalone Windows executable. Before the save picker
 * it checks three custom files from the settings and, if any is missing, asks the user whether to
 * continue; the missing paths are kept in errorsList and later excluded from generation. Execution
 * then occupies a capture state, shows a progress overlay, resets lights and hides sound sources,
 * and suppresses scene updates. The scene is exported on a worker thread, and the executable is
 * then compiled while the growing file size is polled. A finally block undoes the setting changes,
 * cleans up the exporter, completes progress and releases the capture state.
 */
#region

using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Eltador.AvaloniaTheme;
using Eltador.Commands;
using Eltador.Cad;
using Eltador.EltadorSettings;
using Eltador.ExtensionMethods;
using Eltador.License;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.FileSystem;
using Eltador.RendererApi;
using Eltador.Standalone;
using Eltador.ViewModels;
using Eltador.ViewModels.ClickTracking;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Renderer;
using Eltador.Views.Settings;
using log4net.Core;
using Eltador.SceneModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Threading;
using Eltador.Renderer;
using Eltador.ViewModels.AutoQaPerformance;

#endregion

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

[SupportedOSPlatform("windows")]
public sealed class StandaloneExportCommand : EltadorUiCommand
{
    
    private readonly ICommandState _commandState;
    private readonly StandaloneExportState _standaloneCaptureState;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly RendererSettingsSetter _rendererSettingsSetter;
    private readonly IStandaloneGenerator _standaloneGenerator;
    private readonly IStandaloneExporter _standaloneExporter;
    private readonly Func<IProgressInfo> _progressInfoFactory;
    private readonly IRendererProgressOverlay _progressOverlay;
    /// <summary>
    /// Lazy, so the storage provider is created only when the save picker first needs it.
    /// </summary>
    private readonly Lazy<IStorageProvider> _storageProvider;
    private readonly ISettingsDataProvider _settingsDataProvider;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly Func<SettingsExportFailedView> _settingsExportFailedFactory;
    private readonly Func<EltadorScene> _getScene;
    /// <summary>
    /// Filter in description|pattern form, turned into picker file types by GetFilePickerTypesList.
    /// </summary>
    private static readonly string StandaloneFileTypeFilter = Commands.StandaloneExport_FileType_Name + " (*.exe)|*.exe";
    /// <summary>
    /// Recreated by DoMissingIconsPathsExist on each execution. It is read by the missing-files
    /// dialog, by the exclusion list passed to the generator and by the FileNotFoundException
    /// handler.
    /// </summary>
    private List<ExportSettingsError> errorsList;

    /// <summary>
    /// Required init property, used to reset the active light preset before export and reapply it
    /// afterwards.
    /// </summary>
    public required ILightManagement LightManagement { private get; init; }

    public StandaloneExportCommand(Visual owner,
                                   ILogger logger,
                                   Func<IEltadorUiCommand, ICommandState> commandStateFactory,
                                   StandaloneExportState standaloneCaptureState,
                                   IRendererActiveDocumentObserver rendererActiveDocumentObserver,
                                   RendererSettingsSetter rendererSettingsSetter,
                                   IStandaloneGenerator standaloneGenerator,
                                   IStandaloneExporter standaloneExporter,
                                   Func<IProgressInfo> progressInfoFactory,
                                   IRendererProgressOverlay progressOverlay,
                                   Lazy<IStorageProvider> storageProvider,
                                   ISettingsDataProvider settingsDataProvider,
                                   IFileSystemProvider fileSystemProvider,
                                   IAutoQaPerformanceLogger autoQaPerformanceLogger,
                                   Func<SettingsExportFailedView> settingsExportFailedFactory,
                                   Func<EltadorScene> getScene) :
        base(owner, logger, autoQaPerformanceLogger)
    {
        // The requirements chained here decide IsEnabled and ToolTip in SetAvailability;
        // VerifyCanExecute checks the same state again during execution.
        _commandState = commandStateFactory(this)
                        .RequiresRenderer()
                        .RequiresApiCaptureState()
                        .RequiresRendererDocument()
                        .RequiresLicense(l => l.IsFeatureExeExportAvailable)
                        .IsLockedInGuiModes(GuiMode.Walkthrough)
                        .IsLockedWhileEditingSiteContext()
                        .IsLockedDuringWorldUpdate()
                        .IsLockedInArtisticMode();
        _commandState.CommandStateChanged += OnSetAvailability;
        _standaloneCaptureState           = standaloneCaptureState;
        _rendererActiveDocumentObserver   = rendererActiveDocumentObserver;
        _rendererSettingsSetter           = rendererSettingsSetter;
        _standaloneGenerator              = standaloneGenerator;
        _standaloneExporter               = standaloneExporter;
        _progressInfoFactory              = progressInfoFactory;
        _progressOverlay                  = progressOverlay;
        _storageProvider                  = storageProvider;
        _settingsDataProvider             = settingsDataProvider;
        _fileSystemProvider               = fileSystemProvider;
        _settingsExportFailedFactory      = settingsExportFailedFactory;
        _getScene                         = getScene;
        Title                             = Commands.StandaloneExport_Title;
        ToolTip                           = Commands.StandaloneExport_HelpText;
        SetAvailability();
    }

    private void OnSetAvailability(object sender,
                                   EventArgs args)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        IsEnabled = _commandState.IsEnabled;
        ToolTip   = _commandState.ToolTip ?? Commands.StandaloneExport_HelpText;
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // The check runs first and also fills errorsList. When nothing is missing no dialog
        // appears; if the user declines, the command ends before any picker or state change.
        if (DoMissingIconsPathsExist() && await IsUserOkWithMissingIconsAsync() == false)
        {
            return;
        }

        // Checks the command state again after the awaited dialog and before the save picker
        // opens.
        _commandState.VerifyCanExecute();

        // The base name is kept if the document source is null or its name cannot be read;
        // otherwise it becomes, for example, "Eltador__House.exe".
        var suggestedFileName = "Eltador_";
        try
        {
            suggestedFileName = $"{suggestedFileName}_{_rendererActiveDocumentObserver.Source!.Name}.exe";
        }
        catch
        {
            // Ignored
        }

        var dialogResult = await _storageProvider.Value.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            DefaultExtension = ".exe",
            FileTypeChoices = StandaloneFileTypeFilter.GetFilePickerTypesList(),
            ShowOverwritePrompt = true,
            SuggestedFileName = suggestedFileName,
            Title = Commands.StandaloneExport_Title
        });
        // On cancel nothing has been started yet, so there is nothing to undo.
        if (dialogResult == null)
        {
            // Dialog cancelled
            return;
        }

        // IsWebExport is cleared before Start so this run is an executable export. Start sits
        // outside the main try, so if the state cannot be occupied the error is rethrown without
        // reaching the Stop in the finally block.
        try
        {
            _standaloneCaptureState.IsWebExport = false;
            _standaloneCaptureState.Start();
        }
        catch (CaptureStateCouldNotOccupyException exx)
        {
            throw new CommandExecutionException(nameof(StandaloneExportCommand),
                                                string.Format(Commands.Shared_Error_CaptureInProgress_Body, nameof(StandaloneExportCommand), exx.Message));
        }

        var progressInfo = _progressInfoFactory();
        progressInfo.SetProgress(0, Commands.StandaloneExport_Progress_Title, Commands.StandaloneExport_Progress_Preparing_Name);

        // The token lets the user cancel only while waiting for update suppression; it is detached
        // from the progress info once suppression is held.
        using var cts = new CancellationTokenSource();
        progressInfo.SetCancellationTokenSource(cts);
        _progressOverlay.ShowProgress(progressInfo);

        // Records whether sound sources were switched off here, so the finally block turns them
        // back on only in that case.
        var _setShowSoundSourceOnExportCompleted = false;
        // Null means no active preset, so lights are neither reset nor restored.
        var initialLightPreset = LightManagement.ActivePreset;
        try
        {
            if (initialLightPreset != null)
            {
                LightManagement
                    .ApplyDefaults(); // Reset lights to default on export to cancel any "ambient lighting at night" effects
            }

            // Updates stay suppressed until the end of the try block. A cancellation from the
            // overlay surfaces here and is caught below without an error.
            using var _ = await _getScene().BeginUpdateSuppressionAsync(cts.Token);
            progressInfo.SetCancellationTokenSource(null);
            var standaloneName = Path.GetFileNameWithoutExtension(dialogResult.Name);
            standaloneName = RandomizeStandaloneName(standaloneName);

            // render sound sources should be deactivated in standalone because it will have it own sound model
            if (_settingsDataProvider.CurrentSettingsData.GetValue<Setting.RenderSoundSources, bool>())
            {
                _setShowSoundSourceOnExportCompleted = true;
                SetShowRenderSoundSources(false);
            }

            progressInfo.SetProgress(progressInfo.Value, progressInfo.Title, Commands.StandaloneExport_Progress_Exporting_Name);
            // Runs on a thread-pool thread; the exporter's TargetTempDir is then passed to the
            // generator.
            await Task.Run(() => { _standaloneExporter.ExportScene(standaloneName, StandaloneMode.Default); });
            var filePath      = dialogResult.Path.LocalPath;
            // A file at the chosen path is deleted first, since the picker already confirmed the
            // overwrite. The size shown while compiling then comes only from the new file.
            if (_fileSystemProvider.Exists(filePath))
            {
                _fileSystemProvider.Delete(filePath);
            }

            // Paths of the missing custom files with nulls dropped, or an empty list when
            // errorsList is null.
            var missingFilesThatHasToBeExcluded = new List<string>(errorsList?.Select(s => s.FilePath)
                                                                              .Where(filePathToExclude => filePathToExclude != null) ??
                                                                   Enumerable.Empty<string>());
            var generateTask = Task.Run(() =>
            {
                _standaloneGenerator.Generate(dialogResult.Path.LocalPath, _standaloneExporter.TargetTempDir,
                                              excludeDebugInfo: false, replaceDefaultWebpageStyle: true,
                                              pathsToExclude: missingFilesThatHasToBeExcluded);
            });
            // Polls every 100 ms until generation ends and shows the size in whole megabytes. For
            // example, 52,428,800 bytes / 1024 / 1024 = 50 MB; integer division makes files under
            // 1 MB show 0 MB.
            while (!generateTask.IsCompleted)
            {
                var msg = Commands.StandaloneExport_Progress_Compiling_Name;
                if (_fileSystemProvider.Exists(filePath))
                {
                    var fi = _fileSystemProvider.GetFileInfo(filePath);
                    msg += $" ({fi.Length / 1024 / 1024} MB)";
                }

                progressInfo.SetIndeterminate(progressInfo.Title, msg);
                await Task.WhenAny(generateTask, Task.Delay(100));
            }

            // Awaiting the finished task rethrows any generator exception into the catch blocks
            // below.
            await generateTask;
            
            // Reports the final executable size in bytes.
            ExportObserver.OnExportComplete(new ExeStandaloneExportUserAction(_fileSystemProvider.GetFileInfo(filePath).Length));
        }
        catch (EltadorRendererException ex)
        {
            throw new CommandExecutionException(nameof(StandaloneExportCommand),
                                                string.Format(Commands.StandaloneExport_Error_Renderer_Body, ex.Message, ex.ErrorCode), ex);
        }
        catch (FileNotFoundException fileNotFoundEx)
        {
            // A missing file that matches none of the recorded custom-file paths becomes a command
            // error. If it matches one, or errorsList is null, the command returns without
            // reporting completion.
            if (errorsList != null && !errorsList.Any(x => x.FilePath != null && x.FilePath.Equals(fileNotFoundEx.FileName)))
            {
                throw new CommandExecutionException(nameof(StandaloneExportCommand),
                                             string.Format(Commands.StandaloneExport_Error_UnknownException_Body, fileNotFoundEx.Message), fileNotFoundEx);
            }

            // Error is only because of the icons files, the export will finish succussfully
            return;
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // Cancelled by the user while waiting for update suppression
            return;
        }
        catch (Exception ex)
        {
            // Every other failure is wrapped, including an OperationCanceledException raised
            // without the token being cancelled.
            throw new CommandExecutionException(nameof(StandaloneExportCommand),
                                                string.Format(Commands.StandaloneExport_Error_UnknownException_Body, ex.Message), ex);
        }
        finally
        {
            // Restoration runs on success, failure and cancellation alike. The capture state is
            // released last, after cleanup and progress completion.
            if (_setShowSoundSourceOnExportCompleted)
            {
                SetShowRenderSoundSources(true);
            }

            if (initialLightPreset != null)
            {
                LightManagement
                    .ApplyPreset(initialLightPreset
                                     .Value);
            }

            _standaloneExporter.Cleanup();
            progressInfo.Complete();
            _standaloneCaptureState.Stop();
        }
    }

    /// <summary>
    /// Checks the custom icon, loading screen and UI overlay settings. A setting counts as missing
    /// when it exists and has a non-empty path but no file is found at that path.
    /// </summary>
    private bool DoMissingIconsPathsExist()
    {
        var customIconFileSetting = _settingsDataProvider.CurrentSettingsData.GetSetting<Setting.CustomIconFile>();
        var customLoadingScreenFileSetting = _settingsDataProvider.CurrentSettingsData.GetSetting<Setting.CustomLoadingScreenFile>();
        var customUiOverlayFileSetting = _settingsDataProvider.CurrentSettingsData.GetSetting<Setting.CustomUiOverlayFile>();

        // Recreated on every call, so entries from an earlier export do not carry over.
        errorsList = new List<ExportSettingsError>();
        if (customIconFileSetting != null && !string.IsNullOrEmpty(customIconFileSetting.Value.Value) &&
            !File.Exists(customIconFileSetting.Value.Value))
        {
            errorsList.Add(new ExportSettingsError
            {
                Setting = RendererWindowSettings.Customisation_Icon,
                FilePath = customIconFileSetting.Value.Value
            });
        }

        if (customLoadingScreenFileSetting != null && !string.IsNullOrEmpty(customLoadingScreenFileSetting.Value.Value) &&
            !File.Exists(customLoadingScreenFileSetting.Value.Value))
        {
            errorsList.Add(new ExportSettingsError
            {
                Setting = RendererWindowSettings.Customisation_LoadingScreen,
                FilePath = customLoadingScreenFileSetting.Value.Value
            });
        }

        if (customUiOverlayFileSetting != null && !string.IsNullOrEmpty(customUiOverlayFileSetting.Value.Value) &&
            !File.Exists(customUiOverlayFileSetting.Value.Value))
        {
            errorsList.Add(new ExportSettingsError
            {
                Setting = RendererWindowSettings.Customisation_Overlay,
                FilePath = customUiOverlayFileSetting.Value.Value
            });
        }

        return errorsList.Count > 0;
    }

    /// <summary>
    /// Shows the missing files in a modal dialog with a fixed width and a height sized to its
    /// content. Only the Continue result returns true, so any other way of closing the dialog
    /// cancels the export.
    /// </summary>
    private async Task<bool> IsUserOkWithMissingIconsAsync()
    {
        var settingsExportFailedView = _settingsExportFailedFactory();
        settingsExportFailedView.ErrorsList = errorsList;
        var acceptDialog = MessageBox.Create(Window, Eltador.Localization.Miscellaneous.Error_ExportFailed, settingsExportFailedView,
                                             builder => builder.WithContinueButton()
                                                               .WithCancelButton());
        acceptDialog.SizeToContent = SizeToContent.Height;
        acceptDialog.Width         = 745.0d;
        var result = await acceptDialog.ShowDialog<DialogResult>(Window);
        return result == DialogResult.Continue;
    }

    private void SetShowRenderSoundSources(bool showSoundSource)
    {
        // Writes the renderer's sound-source visibility setting directly by its name.
        _rendererSettingsSetter.Set("s_renderSoundSources", showSoundSource);
    }

    /// <summary>
    /// Keeps at most the first eight characters of the name and appends the first eight characters
    /// of a new GUID's string. For example, "HouseProject" gives "HousePro" plus eight characters
    /// such as "1b4e28ba"; a name under eight characters is kept whole.
    /// </summary>
    private static string RandomizeStandaloneName(string standaloneName)
    {
        var standaloneNameSnippet = Math.Min(standaloneName.Length, 8);
        var guid = Guid.NewGuid();
        var guidSnippet = Math.Min(guid.ToString().Length, 8);

        // The first GUID only sets the snippet length; the appended characters come from a second,
        // freshly created GUID.
        return standaloneName.Substring(0, standaloneNameSnippet) + Guid.NewGuid().ToString().Substring(0, guidSnippet);
    }
}
