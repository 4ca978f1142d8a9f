/*
 * Takes renderer screenshots into a chosen file or a throwaway temporary file, and works out
 * target paths from settings or file dialogs. TryGetFileNameAsync resolves a path of the kind
 * TakeScreenshotAsync expects, while TakeScreenshotToTempFileAsync builds its own path and queues
 * it for deletion. Both capture entry points check engine state and license first. They then share
 * ExecuteTakeScreenshotAsync, which starts the native capture, waits for its completion callback
 * and reports the export. The last used directory and a dialog-pending flag are instance state
 * shared by the dialog and capture calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.License;
using Eltador.Localization;
using Eltador.RendererApi;
using Eltador.ViewModels.ClickTracking;
using Eltador.ViewModels.Renderer;
using System.Runtime.InteropServices;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.Views;
using Eltador.Renderer;
using Eltador.Screenshot;
using SkiaSharp;

namespace Eltador.RendererHost;

public class ScreenshotExecutor : IScreenshotExecutor
{
    private readonly ObservableSettingsData _settingsData;
    private readonly IEltadorInstance _eltadorInstance;
    private readonly ScreenshotCaptureState _screenshotCaptureState;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILicenseLogic _licenseLogic;
    private readonly IApplicationDirectories _applicationDirectories;
    private readonly Func<IStorageProvider> _storageProviderFactory;
    private readonly IAutoQaPerformanceLogger _autoQaPerformanceLogger;
    private readonly IDeletionQueue _deletionQueue;

    /// <summary>
    /// Start folder for later dialogs and the fallback when no auto-folder is set. It starts as the
    /// user's Pictures folder and is updated whenever a path is chosen or used.
    /// </summary>
    private string _lastTargetDirectory;
    /// <summary>
    /// True while TryGetFileNameAsync runs. While it is set, both that method and
    /// TakeScreenshotAsync refuse to go on and throw OperationCanceledException.
    /// </summary>
    private bool _fileDialogConfirmationPending;

    public ScreenshotExecutor(ISettingsDataProvider settingsProvider, IEltadorInstance eltadorInstance, ScreenshotCaptureState screenshotCaptureState, IFileSystemProvider fileSystemProvider,
        ILicenseLogic licenseLogic, IApplicationDirectories applicationDirectories,  Func<IStorageProvider> storageProviderFactory,
        IAutoQaPerformanceLogger autoQaPerformanceLogger, IDeletionQueue deletionQueue)
    {
        _eltadorInstance = eltadorInstance;
        _screenshotCaptureState = screenshotCaptureState;
        _fileSystemProvider = fileSystemProvider;
        _licenseLogic = licenseLogic;
        _applicationDirectories = applicationDirectories;
        // The settings object is read once here, and every later setting lookup goes to this same
        // instance.
        _settingsData = settingsProvider.CurrentSettingsData;
        _storageProviderFactory = storageProviderFactory;
        _autoQaPerformanceLogger = autoQaPerformanceLogger;
        _deletionQueue = deletionQueue;
        _lastTargetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
    }

    /// <summary>
    /// An empty file name or an open file dialog counts as cancellation rather than as an error.
    /// </summary>
    public Task<string> TakeScreenshotAsync(string fileName, EltadorAPI.EltadorCallbackProcProgress onProgressChanged = null, CancellationToken cancellationToken = default)
    {
        ThrowIfNotAvailable();

        if (_fileDialogConfirmationPending || string.IsNullOrEmpty(fileName))
        {
            throw new OperationCanceledException(cancellationToken);
        }

        var task = ExecuteTakeScreenshotAsync(fileName, onProgressChanged, cancellationToken);
        // Runs as soon as the capture task is created, so the directory is remembered even if the
        // capture later fails or is cancelled.
        _lastTargetDirectory = Path.GetDirectoryName(fileName)!;

        return task;
    }

    public Task<string> TakeScreenshotToTempFileAsync(EltadorAPI.EltadorCallbackProcProgress onProgressChanged = null, CancellationToken cancellationToken = default)
    {
        ThrowIfNotAvailable();

        // Each call gets its own GUID-named subfolder under the temporary directory, and that
        // whole folder is queued for deletion, not just the file.
        var tempPath = Path.Combine(_applicationDirectories.Temporary, "Screenshot", Guid.NewGuid().ToString());
        _fileSystemProvider.CreateDirectory(tempPath);
        _deletionQueue.AddDirectoryDeletion(tempPath);

        // GetRandomFileName gives a random name with a random extension. The extension is dropped,
        // so the file name always ends in .png.
        var filePath = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".png");

        return ExecuteTakeScreenshotAsync(filePath, onProgressChanged, cancellationToken);
    }

    /// <exception cref="EltadorNotStartedException"/>
    /// <exception cref="EltadorLicenseInvalidException"/>
    private void ThrowIfNotAvailable()
    {
        // The engine check comes before the license check, so a stopped engine is reported even
        // when the license would also fail.
        if (!_eltadorInstance.IsRunning)
        {
            throw new EltadorNotStartedException();
        }

        if (!_licenseLogic.IsFeatureScreenshotAvailable)
        {
            throw new EltadorLicenseInvalidException(Localization.Commands.TakeScreenshot_Title);
        }
    }

    private async Task<string> ExecuteTakeScreenshotAsync(string fileName, EltadorAPI.EltadorCallbackProcProgress onProgressChanged, CancellationToken cancellationToken)
    {
        // The API scope stays open for the whole capture, including the wait for the completion
        // callback, and is released on every exit path.
        using var engineScope = _eltadorInstance.BeginApiScope();

        if (!engineScope.TryGetCaptureApi(out var captureApi))
        {
            throw new EltadorRendererException(EltadorResult.Failure, "Could not acquire capture API", null);
        }

        // Captured before any await so the native callback, which may arrive on another thread,
        // settles the task on the scheduler that was current when the call was made.
        var scheduler = TaskScheduler.Current;
        // Completed once by the capture callback: with the file name on success, as cancelled, or
        // faulted with the result code.
        var tcs = new TaskCompletionSource<string>();

        using var eventScope = _autoQaPerformanceLogger.StartEvent("Screenshot");

        // Marks a capture as active. The outer finally clears this on every path, including a
        // failed start and cancellation.
        _screenshotCaptureState.Start();
        try
        {
            var result = captureApi.StartScreenshotCapturing(fileName, code =>
            {
                // The native code is cast to EltadorResult. Any value other than Success or
                // Cancelled becomes an EltadorRendererException that carries that code.
                var enResult = (EltadorResult) code;
                new Task(() =>
                {
                    switch (enResult)
                    {
                        case EltadorResult.Success:
                            // Progress is reported as complete (1) before the result is set, so
                            // listeners see 1 before the awaiting caller resumes.
                            onProgressChanged?.Invoke(1);
                            tcs.SetResult(fileName);
                            break;

                        case EltadorResult.Cancelled:
                            tcs.SetCanceled();
                            break;

                        default:
                            tcs.SetException(new EltadorRendererException(enResult, "Screenshot rendering failed"));
                            break;
                    }
                }).Start(scheduler);
            }, onProgressChanged, out var captureStopWaitHandle);

            // The wait handle returned by the start call is only disposed here when the try block
            // exits.
            using var _ = captureStopWaitHandle;

            // This throws inside the try, so a failed start still stops the capture state in the
            // finally.
            if (result != EltadorResult.Success)
                throw new EltadorRendererException(result, "Could not start screenshot render");

            // Registered only after a successful start, so cancelling asks the native side to
            // stop. The callback then reports Cancelled, and awaiting the task throws a
            // TaskCanceledException. The registration is disposed once the task ends, so a late
            // cancel no longer calls StopCapturing.
            var cancellationRegistration = cancellationToken.Register(() => captureApi.StopCapturing());
            try
            {
                await tcs.Task;
            }
            finally
            {
                cancellationRegistration.Dispose();
            }

            // File size and pixel size are only extra data for the export report. If reading them
            // fails, they stay 0 and default and the screenshot still counts as a success.
            long screenshotFileSize = 0;
            SKSizeI imageSize = default;
            try
            {
                screenshotFileSize = _fileSystemProvider.GetFileInfo(fileName).Length;
                imageSize = BitmapTools.GetPixelSize(fileName);
            }
            catch
            {
                // Ignored
            }

            // Reports the extension in lower case with its dot, for example ".png", together with
            // the current render quality and background mask settings.
            ExportObserver.OnExportComplete(new SingleRenderingExportUserAction(new RenderingImageData(Path.GetExtension(fileName).ToLowerInvariant(), screenshotFileSize, imageSize,
                _settingsData.GetSetting<Setting.RenderQuality>().Value.Value, _settingsData.GetSetting<Setting.ExportBackgroundMask>().Value.Value)));

            return fileName;
        }
        finally
        {
            _screenshotCaptureState.Stop();
        }
    }

    /// <summary>
    /// Uses the standard screenshot formats.
    /// </summary>
    public Task<string> TryGetFileNameAsync(EltadorWindow window, CancellationToken cancellationToken = default) =>
        TryGetFileNameAsync(window, FileFormat.ScreenshotFormats, cancellationToken);

    /// <summary>
    /// Returns a full target path, or throws OperationCanceledException when there is no usable
    /// path. That covers dismissed dialogs, an empty picker result, a non-local storage item, or a
    /// dialog that is already open.
    /// </summary>
    public async Task<string> TryGetFileNameAsync(EltadorWindow window, IEnumerable<FileFormat> fileFormats, CancellationToken cancellationToken = default)
    {
        try
        {
            if (_fileDialogConfirmationPending)
            {
                throw new OperationCanceledException(cancellationToken);
            }

            _fileDialogConfirmationPending = true;

            // Timestamp gives names such as "Eltador_2024-05-01-13-07-09"; second resolution
            // means two shots in one second share a name.
            var fileNameDefault = "Eltador_" + GetCurrentTimestamp();

            // If the auto-folder setting is empty, the last used directory is used instead.
            var targetDirectory = _settingsData.GetValue<Setting.ScreenshotAutoFolder, string>();

            if (string.IsNullOrEmpty(targetDirectory))
            {
                targetDirectory = _lastTargetDirectory;
            }

            // Worked out once and used for the automatic name, the dialog's suggested name and
            // default extension, and the macOS extension fix-up.
            var extension = GetExtension(fileFormats);

            string? fileName;
            // With automatic file names no save dialog is shown. The file goes into the target
            // folder, and a folder picker appears only when that folder does not exist.
            if (_settingsData.GetValue<Setting.ScreenshotAutoFileNameEnabled, bool>())
            {
                if (!_fileSystemProvider.DirectoryExists(targetDirectory))
                {
                    // The message box and the folder picker run on the UI thread. The whole
                    // sequence is sent there and returns the picker's result.
                    var folderCollection = await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await MessageBox.ShowAsync(window,
                            Localization.Commands.TakeScreenshot_Title,
                            string.Format(Localization.Commands.RenderImage_DefaultFolderMissing_Body,
                                VisualSettings.VisualSettings_Title,
                                VisualSettings.VisualSettings_Capture_Name),
                            footer: b => b.WithOkButton());

                        var storageProvider = _storageProviderFactory();
                        var folderOptions = new FolderPickerOpenOptions
                        {
                            Title =  Localization.Commands.ImageRendering_OutputDir_Title,
                            SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(_lastTargetDirectory),
                            AllowMultiple = false
                        };
                        return await storageProvider.OpenFolderPickerAsync(folderOptions);
                    });

                    // Closing the picker, or picking no folder, cancels the operation.
                    if (folderCollection == null || folderCollection.Count == 0)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }

                    // TryGetLocalPath can return null for a non-local folder. fileName then
                    // becomes null and is rejected below as cancellation.
                    targetDirectory = folderCollection[0].TryGetLocalPath();
                }
                fileName = string.IsNullOrEmpty(targetDirectory) ? null : Path.Combine(targetDirectory, fileNameDefault + "." + extension);
            }
            else
            {
                var storageProvider = _storageProviderFactory();
                // Puts the format that contains the preferred extension first in the dialog.
                // OrderByDescending on a bool places true before false, and LINQ ordering is
                // stable, so the other formats keep their given order.
                var fileTypes = fileFormats
                    .OrderByDescending((fileFormat) => fileFormat.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                    .Select(fileFormat => fileFormat.ToFileType())
                    .ToArray();

                var saveOptions = new FilePickerSaveOptions()
                {
                    Title = Localization.Commands.TakeScreenshot_Save_Title,
                    SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(targetDirectory),
                    SuggestedFileName = fileNameDefault + "." + extension,
                    DefaultExtension = extension,
                    FileTypeChoices = fileTypes.ToList()
                };

                // A dismissed dialog gives a null result, so fileName becomes null.
                var fileCollection = await Dispatcher.UIThread.InvokeAsync(() => storageProvider.SaveFilePickerAsync(saveOptions));
                fileName = fileCollection?.TryGetLocalPath();
            }

            // Every path that ends without a usable file name arrives here and becomes
            // cancellation.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new OperationCanceledException(cancellationToken);
            }

            // On macOS a path without an extension gets the chosen one, so "/tmp/shot" becomes
            // "/tmp/shot.png".
            if (OperatingSystem.IsMacOS() && !Path.HasExtension(fileName))
            {
                fileName = Path.ChangeExtension(fileName, extension);
            }

            // The remembered directory becomes the next fallback folder and the next picker's
            // start location.
            _lastTargetDirectory = Path.GetDirectoryName(fileName)!;

            return fileName;
        }
        finally
        {
            // Cleared on every exit, so a failed or cancelled dialog does not block later
            // screenshots or dialogs.
            _fileDialogConfirmationPending = false;
        }
    }

    /// <summary>
    /// Local time formatted with the invariant culture, so the digits and separators do not depend
    /// on the user's locale.
    /// </summary>
    private static string GetCurrentTimestamp() => DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);

    private string GetExtension(IEnumerable<FileFormat> fileFormats)
    {
        // The preferred extension is kept only if some given format lists it, compared
        // case-insensitively. Otherwise the first format's main extension is used; a preference of
        // "tiff" with only PNG and JPEG formats yields the PNG one. An empty format list makes
        // First throw.
        var extension = _settingsData.GetValue<Setting.ScreenshotDefaultExtension, string>();
        if (string.IsNullOrEmpty(extension) || !fileFormats.Any((fileFormat) => fileFormat.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase)))
        {
            extension = fileFormats.First().Extension;
        }

        return extension;
    }
}
