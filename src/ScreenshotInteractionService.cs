using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost
{
    /// <summary>
    /// Provides functionality to access the file system for providing Screenshot-related functionality.
    /// UI might be shown in order to prompt the user for access.
    /// </summary>
    public class ScreenshotInteractionService
    {
        /// <summary>
        /// Prepares the save dialog and queries the user for a write path.
        /// </summary>
        public async Task<string> RequestScreenshotFileWritePathAsync(string targetDirectory, string filename, string extension)
        {
            // Puts the file type whose pattern matches the requested extension first
            // (case-insensitive), so the dialog preselects it; types without patterns sort last.
            IEnumerable<FilePickerFileType> fileTypes = FileFormat.ScreenshotFilePickerFileTypes
                .OrderByDescending(f => f.Patterns?.Any(p => string.Equals(p, $"*.{extension}", StringComparison.OrdinalIgnoreCase)));

            // Assumes the main window exists; a null top level throws here.
            var topLevel = TopLevel.GetTopLevel(EltadorRendererApp.Current.MainWindow);
            IStorageProvider storageProvider = topLevel!.StorageProvider;

            FilePickerSaveOptions saveOptions = new()
            {
                Title = Localization.Commands.TakeScreenshot_Save_Title,
                SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(targetDirectory),
                SuggestedFileName = filename,
                DefaultExtension = extension.Trim('.'),
                FileTypeChoices = fileTypes.ToList(),
            };

            // The picker must open on the UI thread; this method can be awaited from other
            // threads.
            IStorageFile? file = await Dispatcher.UIThread.InvokeAsync(() => storageProvider.SaveFilePickerAsync(saveOptions));
            // Null when the user cancels or the chosen file has no local path.
            return file?.TryGetLocalPath();
        }
    }
}
