/*
 * Handles the sound-source placement request raised by the CAD sound object. The constructor
 * subscribes to that event and attaches the asynchronous handler's task to the event args. The
 * handler asks for a sound file through a picker shown on the UI thread from a temporary parking
 * window. It then stores the chosen folder in project settings, passes the path to the request's
 * placement strategy and reports the command as executed. After the picker closes, the CAD host
 * window is brought to the front on Windows or macOS.
 */
#region

using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.Cad;
using Eltador.Cad.Sounds;
using Eltador.Commands;
using Eltador.ExtensionMethods;
using Eltador.Localization;
using Eltador.Renderer.Interop;
using Eltador.ViewModels;
using Microsoft.Extensions.Configuration;

#endregion

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

public sealed class SoundSourcePlacementCommand
{
    private const string SettingName = "SoundFileSelector";
    private const string FileTypes = "*.wav;*.mp3;*.ogg;*.flac;*.raw";
    private readonly ICadEnvironment _cadEnvironment;
    private readonly IProjectSettings _projectSettings;

    public SoundSourcePlacementCommand(ICadEnvironment cadEnvironment,
                                       IProjectSettings projectSettings,
                                       ICadSound sound)
    {
        _cadEnvironment = cadEnvironment;
        _projectSettings = projectSettings;
        sound.SoundSourcePlacementRequested += (_, e) =>
        {
            // The handler's task is handed to the event args through AddAwaitedTask instead of
            // being awaited inside the lambda.
            e.AddAwaitedTask(OnSoundSourcePlacementRequestedAsync(e));
        };
    }

    private async Task OnSoundSourcePlacementRequestedAsync(SoundSourcePlacementRequestedEventArgs e)
    {
        // The picker is shown on the UI thread, and its result is awaited from the thread that
        // raised the event.
        var soundFile = await Dispatcher.UIThread.InvokeAsync(OpenSoundFileDialogAsync);
        // A null or empty path means the picker was cancelled or the file has no local path;
        // nothing is placed and the command is not reported.
        if (string.IsNullOrEmpty(soundFile))
        {
            // Dialog cancelled
            return;
        }

        // Storing the folder makes the next picker open there.
        _projectSettings.SetLastUsedPath(SettingName, Path.GetDirectoryName(soundFile));

        await e.PlacementStrategy.PlaceSoundSourceAsync(soundFile);

        CommandObserver.OnCommandExecuted(this);
    }

    private async Task<string> OpenSoundFileDialogAsync()
    {
        EltadorWindow emptyWindow = null;
        try
        {
            // The temporary window supplies the storage provider. The finally block closes it
            // whether the picker succeeds, is cancelled or throws.
            emptyWindow = EltadorRendererApp.CreateParkingWindow();
            var storageProvider = emptyWindow.StorageProvider;
            
            // Falls back to the Data/Sounds folder under the application directory when no path
            // has been stored yet.
            var lastUsedLocation = _projectSettings.GetLastUsedPath(SettingName) ??
                                   Path.Combine(AppContext.BaseDirectory, "Data", "Sounds");
            var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                FileTypeFilter = FileTypes.GetFilePickerTypesList(Commands.Auralization_SoundFiles_Name),
                AllowMultiple = false,
                SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(lastUsedLocation),
            });
            // Runs before the result is checked, so the host window is reactivated even when
            // nothing was chosen.
            ActivateCadWindow();
            // Multiple selection is off, so only the first entry is used; an empty result gives
            // null.
            return files.Count == 0 ? null : files[0].TryGetLocalPath();
        }
        finally
        {
            emptyWindow?.Close();
        }
    }

    /// <summary>
    /// On other platforms nothing happens. On macOS the handle is wrapped as a native window
    /// pointer, and a null wrapper is skipped.
    /// </summary>
    private void ActivateCadWindow()
    {
        var hWnd = _cadEnvironment.GetHostWindowHandle();
        if (OperatingSystem.IsWindows())
        {
            WindowsInterop.User32.SetForegroundWindow(hWnd);
        }
        else if (OperatingSystem.IsMacOS())
        {
            var cadWindow = MacInterop.AppKit.Window.FromPointer(hWnd);
            cadWindow?.OrderFrontRegardless();
        }
    }
}
