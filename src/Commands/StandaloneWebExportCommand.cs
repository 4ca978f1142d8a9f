/*
 * Exports the active renderer scene as a web standalone package, zips it in memory, uploads it and
 * then opens the returned location in the browser. OnExecuteAsync runs the steps in order: a
 * license or login check, occupying the shared capture state, a login prompt, switching to default
 * lighting, exporting on a worker thread through ExportData and CreateZipFromDirectory, a size
 * confirmation, and UploadAsync. Progress covers 0 to 50 percent for export and packaging and 50
 * to 100 for the upload. Once the main try block is entered, its finally block restores the
 * lighting preset, releases the capture state and completes progress on every exit.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Avalonia;
using Avalonia.Controls;
using Eltador.AvaloniaTheme;
using Eltador.Commands;
using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.Accounts.Services;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.Progress;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.Standalone;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.ClickTracking;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.WebStandalone;
using Eltador.Views.UploadsMigration;
using Eltador.WebStandalone.Dto;
using Eltador.Localization;
using log4net;

namespace Eltador.RendererHost.Commands;

using Commands = global::Eltador.Localization.Commands;
using WebStandalone = global::Eltador.Localization.WebStandalone;

public sealed class StandaloneWebExportCommand : AuthenticatedEltadorUiCommand
{
    private const string CommandIconName = "export_web.png";
    /// <summary>
    /// Converts bytes to decimal megabytes for the size dialog; for example, 600_000_000 bytes
    /// times this factor gives 600.
    /// </summary>
    private const float ByteToMByteFactor = 1 / 1_000_000f;

    private readonly ICommandState _commandState;
    private readonly IUploadMigrationDialogs _uploadMigrationDialogs;
    private readonly StandaloneExportState _standaloneCaptureState;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly Func<IProgressInfo> _progressInfoFactory;
    private readonly IStandaloneExporter _standaloneExporter;
    private readonly IEltadorInstance _eltadorInstance;
    private readonly IProcessProvider _processProvider;
    private readonly IRendererProgressOverlay _progressOverlay;
    private readonly IWebStandaloneProvider _webstandaloneProvider;
    private readonly IEltadorLicense _eltadorLicense;
    private readonly Func<EltadorScene> _getScene;
    private const int SafeUploadSizeLimit = 500_000_000; // 500 MBytes

    /// <summary>
    /// Set through object initialization rather than the constructor; OnExecuteAsync reads the
    /// active preset before exporting and applies it again afterwards.
    /// </summary>
    public required ILightManagement LightManagement { private get; init; }

    public StandaloneWebExportCommand(
        Visual owner,
        ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        IUploadMigrationDialogs uploadMigrationDialogs,
        StandaloneExportState standaloneCaptureState,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IFileSystemProvider fileSystemProvider,
        Func<IProgressInfo> progressInfoFactory,
        IStandaloneExporter standaloneExporter,
        IVersionReader versionReader,
        IProcessProvider processProvider,
        IRendererProgressOverlay progressOverlay,
        IWebStandaloneProvider webstandaloneProvider,
        IChaosAccountManager accountManager,
        IEltadorLicense eltadorLicense,
        IAutoQaPerformanceLogger autoQaPerformanceLogger,
        Func<EltadorScene> getScene,
        IEltadorInstance eltadorInstance)
        : base(owner, logger, autoQaPerformanceLogger, accountManager)
    {
        // Each chained call adds a requirement or a lock; the resulting state drives IsEnabled and
        // the tooltip, and it is checked again at the start of OnExecuteAsync.
        _commandState = commandStateFactory(this)
            .RequiresRenderer()
            .RequiresApiCaptureState()
            .RequiresRendererDocument()
            .RequiresLicense(licenseLogic => licenseLogic.IsFeatureWebStandaloneAvailable)
            .IsLockedInGuiModes(GuiMode.Vr)
            .IsLockedWhileEditingSiteContext()
            .IsLockedDuringWorldUpdate()
            .IsLockedDuringUploadsMigration()
            .IsLockedInArtisticMode();

        // Re-evaluates availability whenever any of these conditions changes.
        _commandState.CommandStateChanged += OnSetAvailability;

        _uploadMigrationDialogs = uploadMigrationDialogs;
        _standaloneCaptureState = standaloneCaptureState;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _fileSystemProvider = fileSystemProvider;
        _progressInfoFactory = progressInfoFactory;
        _standaloneExporter = standaloneExporter;
        _processProvider = processProvider;
        _progressOverlay = progressOverlay;
        _webstandaloneProvider = webstandaloneProvider;
        _eltadorLicense = eltadorLicense;
        _getScene = getScene;
        Title = WebStandalone.WebExport_Title;
        ToolTip = WebStandalone.WebExport_HelpText;
        // Runs before _eltadorInstance is assigned, so SetAvailability must not depend on that
        // field.
        SetAvailability();
        _eltadorInstance = eltadorInstance;
    }

    private void OnSetAvailability(object sender, EventArgs args)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        // Mirrors the command state onto the button; when the state gives no tooltip, the plain
        // help text is shown instead.
        IsEnabled = _commandState.IsEnabled;
        ToolTip = _commandState.ToolTip ?? WebStandalone.WebExport_HelpText;
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // Throws CommandExecutionException
        _commandState.VerifyCanExecute();

        // Only an unauthenticated user gets the license check, and login is requested when no
        // license is selected, the selected one reports an error, or its id is empty. A failure
        // here is logged and the command ends without an error dialog: InvalidOperationException
        // logs only its message, and anything else logs the full exception.
        if (!IsAuthenticated)
        {
            try
            {
                await _eltadorLicense.EnsureInitializedAsync();
                if (_eltadorLicense.SelectedLicense is null
                    || _eltadorLicense.SelectedLicense.LicenseStatus.Error != LicenseError.NoError
                    || string.IsNullOrEmpty(_eltadorLicense.SelectedLicense.LicenseId))
                {
                    await RequestLoginAsync();
                }
            }
            catch (InvalidOperationException ioe)
            {
                _logger.LogError(ioe.Message);
                return;
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                return;
            }
        }

        try
        {
            // IsWebExport is set before Start is called; if another capture already occupies the
            // state, Start throws and the conflict is reported as a command error that names this
            // export.
            _standaloneCaptureState.IsWebExport = true;
            _standaloneCaptureState.Start();
        }
        catch (CaptureStateCouldNotOccupyException e)
        {
            throw new CommandExecutionException(nameof(StandaloneWebExportCommand), string.Format(Commands.Shared_Error_CaptureInProgress_Body, WebStandalone.WebExport_Title, e.Message), null);
        }

        // One cancellation source serves the login prompt, the wait for scene suppression and the
        // upload; it is disposed when the method returns.
        using var cancellationTokenSource = new CancellationTokenSource();

        IProgressInfo? progressInfo = null;
        // Read before the try block so that the finally block can restore it on any exit,
        // including the early returns.
        var initialLightPreset = LightManagement.ActivePreset;
        try
        {
            progressInfo = _progressInfoFactory();
            progressInfo.SetCancellationTokenSource(cancellationTokenSource);
            progressInfo.SetProgress(0, WebStandalone.Export_Progress_Title, WebStandalone.WebExport_Progess_Preparing_Name);

            _progressOverlay.ShowProgress(progressInfo);

            // Declining the login prompt ends the command, and the finally block still restores
            // lighting and releases the capture state.
            if (!await _uploadMigrationDialogs.ShowPromptToLoginDialogAsync(Window, cancellationTokenSource.Token))
                return;

            // Only a non-null active preset is swapped for the defaults, and only in that case is
            // it applied again in finally.
            if (initialLightPreset is not null)
            {
                LightManagement.ApplyDefaults();
            }

            // Scene updates are suppressed during the export; ExportData disposes this scope as
            // soon as ExportScene returns or throws.
            var updateSuppressionScope =
                await _getScene().BeginUpdateSuppressionAsync(cancellationTokenSource.Token);
            // Export and packaging get no token, so the progress UI is detached from the
            // cancellation source until the upload starts.
            progressInfo.SetCancellationTokenSource(null);

            // Treat progress as percent but only use half the range
            int estimatedMemorySize = 0;
            // ExportData runs on a thread-pool thread; the local receives the out value before the
            // awaited task completes, so it is set by the time it is read below.
            byte[] zipContent = await Task.Run(() => ExportData(progressInfo, updateSuppressionScope, out estimatedMemorySize));

            // The estimate, not the zip length, decides whether the user is asked; answering No
            // ends the command without an upload.
            if (!await ConfirmUploadSizeAsync(estimatedMemorySize))
                return;

            // The export is reported with the length of the compressed package, before any upload
            // happens.
            ExportObserver.OnExportComplete(new WebStandaloneExportUserAction(zipContent.Length));

            // Cancellation is offered again for the upload phase.
            progressInfo.SetCancellationTokenSource(cancellationTokenSource);

            // Treat progress as percent but only use half the range
            var upload = await UploadAsync(zipContent, progressInfo, cancellationTokenSource.Token);

            // Runs only after a successful upload, because upload failures have already been
            // turned into command errors.
            OpenInBrowser(upload);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Cancelling the login prompt, the suppression wait or the upload lands in the empty
            // catch, so the command ends quietly; this cleanup runs on that path and on every
            // other exit from the try.
            if (initialLightPreset is not null)
            {
                // Reset the lighting preset
                LightManagement.ApplyPreset(initialLightPreset.Value);
            }

            // Released after lighting is restored, on every path that got past Start.
            _standaloneCaptureState.Stop();

            // progressInfo is still null here only if the factory itself threw.
            progressInfo?.Complete();
        }
    }

    /// <summary>
    /// Exports the scene into the exporter's temp directory, reports 25 percent, then zips that
    /// directory in memory and returns the bytes. Cleanup runs whether zipping succeeds or fails.
    /// </summary>
    private byte[] ExportData(IProgressInfo progress, IDisposable updateSuppressionScope, out int estimatedMemorySize)
    {
        try
        {
            try
            {
                _standaloneExporter.ExportScene("model", StandaloneMode.WebExport);
            }
            finally
            {
                // Disposed right after ExportScene, even when it fails, so scene updates resume
                // before the slower zipping step.
                updateSuppressionScope.Dispose();
            }

            progress.SetProgress(25, WebStandalone.Export_Progress_Title, WebStandalone.WebExport_Progess_Packaging_Name);
            // The zip is built completely in memory before the outer finally calls Cleanup, so
            // TargetTempDir is read while it still holds the export.
            return CreateZipFromDirectory(_standaloneExporter.TargetTempDir, out estimatedMemorySize);
        }
        catch (EltadorRendererException e)
        {
            // Renderer failures become a command error carrying the message, the error code and
            // the exception. This CommandExecutionException is not caught by the general handler
            // below, because sibling catch clauses do not catch each other's exceptions.
            throw new CommandExecutionException(nameof(StandaloneWebExportCommand), string.Format(Commands.StandaloneExport_Error_Renderer_Body, ExceptionFormatter.SplitLongWords(e.Message), e.ErrorCode, e), null);
        }
        catch (Exception e)
        {
            // Any other failure, including one from zipping, is rethrown as a plain Exception
            // whose message embeds the full exception text.
            throw new Exception(string.Format(Commands.StandaloneExport_Error_UnknownException_Body, ExceptionFormatter.SplitLongWords(e.ToString())));
        }
        finally
        {
            _standaloneExporter.Cleanup();
        }
    }

    /// <summary>
    /// Walks every file under path recursively, writes each one as a zip entry named by its path
    /// relative to path, and sums an estimate of the unpacked size. Example: a 100 MB .ewf file and
    /// a 50 MB other file give 100×2 + 50×1 = 250 MB.
    /// </summary>
    private byte[] CreateZipFromDirectory(string path, out int estimatedMemorySize)
    {
        estimatedMemorySize = 0;
        using var memoryStream = new MemoryStream();
        // leaveOpen is true so the memory stream survives disposal of the archive. The archive
        // must be disposed first, at the end of this block, so that the finished zip is written
        // before ToArray is called.
        using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
        {
            foreach (string file in _fileSystemProvider.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                // Strips path and one separator from the front and switches to forward slashes, so
                // file base\data\a.bin under path base becomes data/a.bin. This expects each
                // enumerated file to start with path followed by a separator.
                var entryName = file.Substring(path.Length + 1).Replace('\\', '/');
                using var entryStream = archive.CreateEntry(entryName).Open();
                using var entryFileStream = _fileSystemProvider.OpenRead(file);
                entryFileStream.CopyTo(entryStream);

                // A .ewf extension, compared case-insensitively, counts twice its stored length,
                // and all other files count once; Length is read after the copy while the file
                // stream is still open.
                bool isFileCompressed = StringComparer.InvariantCultureIgnoreCase.Equals(Path.GetExtension(file), ".ewf");
                int worstCaseDecompressedScalar = isFileCompressed ? 2 : 1;
                // The int sum is capped at about 2.1 GB.
                estimatedMemorySize = (int)Math.Min(int.MaxValue, estimatedMemorySize + entryFileStream.Length * worstCaseDecompressedScalar);
            }
        }

        return memoryStream.ToArray();
    }

    /// <summary>
    /// Asks only when the estimate is above the limit, and only a Yes answer lets the upload go
    /// ahead. For example, 600_000_000 bytes is shown as 600 against a limit of 500. Estimates at
    /// or below the limit pass without a dialog.
    /// </summary>
    private async Task<bool> ConfirmUploadSizeAsync(int estimatedMemorySize)
    {
        if (estimatedMemorySize > SafeUploadSizeLimit)
        {
            string message = string.Format(WebStandalone.Upload_TooBig_Body, Math.Round(estimatedMemorySize * ByteToMByteFactor, digits: 2), SafeUploadSizeLimit * ByteToMByteFactor);
            var dialogResult = await MessageBox.ShowAsync(Window, WebStandalone.WebExport_Title, message, footer => footer.WithYesButton().WithNoButton());
            return dialogResult == DialogResult.Yes;
        }

        return true;
    }

    private async Task<UploadResult> UploadAsync(byte[] zipContent, IProgressInfo progress, CancellationToken cancellationToken)
    {
        // The version and document name are read before progress moves, and they travel with the
        // zip bytes as one package.
        string version = _eltadorInstance.GetVersion();
        string documentName = _rendererActiveDocumentObserver.Source.Name;

        progress.SetProgress(50, progress.Title, WebStandalone.Upload_Progress_Name);

        var uploadPackage = new UploadPackageData(zipContent, documentName, version);

        // Maps uploaded bytes onto 50 to 100 percent; with 30 of 60 bytes done, 50 + 30 × 50 / 60
        // gives 75.
        var progressReporter = new Progress<ByteCountProgress>(bytes =>
        {
            progress.SetProgress(50 + (int)(bytes.CompletedLength * 50 / bytes.TotalLength), progress.Title, WebStandalone.Upload_Progress_Name);
        });

        try
        {
            return await _webstandaloneProvider.UploadAsync(uploadPackage, progressReporter, cancellationToken);
        }
        catch (Exception e) when (e is not TaskCanceledException)
        {
            // Every failure other than TaskCanceledException is reported with the generic upload
            // message and the inner exception. TaskCanceledException passes through and, being an
            // OperationCanceledException, ends the command quietly in OnExecuteAsync.
            throw new CommandExecutionException(nameof(StandaloneWebExportCommand), WebStandalone.Upload_GenericError_Body, e);
        }
    }

    private void OpenInBrowser(UploadResult upload)
    {
        // UseShellExecute lets the operating system open the absolute URI with its default
        // handler.
        _processProvider.Start(new ProcessStartInfo
        {
            FileName = upload.Location.AbsoluteUri,
            UseShellExecute = true
        });
    }
}
