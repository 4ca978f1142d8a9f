/*
 * Prepares the app's folders at startup and fails fast when the user's profile or documents folder
 * can't be used. CreateDirectories first checks that the profile and documents paths resolve (and,
 * on macOS, that Documents is readable). It then creates every folder path exposed by
 * IApplicationDirectories, plus the license machine folder on macOS. Finally it proves write
 * access with probe files in Documents, Documents/Settings and Documents/Panoramas.
 */
using System;
using System.IO;
using System.Linq;
using Eltador.FileSystem;
using Eltador.License.Mac;
using Eltador.MacInterop.Foundation;
using Eltador.ViewModels;
using Eltador.Views;

namespace Eltador.RendererHost;

public class ApplicationDirectoriesCreator
{
    private readonly IApplicationDirectories _applicationDirectories;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IWarningsProvider _warningsProvider;
    private readonly ILogger _logger;

    public void CreateDirectories()
    {
        _logger.LogInformation("Application Directories Creator Started");

        if (string.IsNullOrEmpty(_applicationDirectories.UserFolder))
        {
            throw new DocumentsDirectoryAccessException(
                "Unable to determine path for UserProfile. The operating system may have denied access.");
        }

        if (string.IsNullOrEmpty(_applicationDirectories.UserDocuments))
        {
            throw new DocumentsDirectoryAccessException(
                "Unable to determine path for MyDocuments. The operating system may have denied access.");
        }

        if (OperatingSystem.IsMacOS())
        {
            if (FileManager.Default.DocumentsUrl?.IsReadable != true)
            {
                throw new DocumentsDirectoryAccessException(
                    "Documents folder is not readable. The operating system may have denied access.");
            }
        }

        // Reflection picks every property of the interface except names ending in exe or json
        // (case-insensitive), which are treated as file paths rather than folders; non-string
        // values become null through as and are skipped.
        foreach (var property in typeof(IApplicationDirectories).GetProperties()
                     .Where(property => !property.Name.EndsWith("exe", StringComparison.OrdinalIgnoreCase)
                                        && !property.Name.EndsWith("json", StringComparison.OrdinalIgnoreCase)))
        {
            var directory = property.GetValue(_applicationDirectories) as string;

            CreateDirectory(directory, property.Name);
        }

        if (OperatingSystem.IsMacOS())
        {
            // The cast requires the object to also implement ILicenseStorageDirectories on macOS,
            // otherwise it throws InvalidCastException.
            CreateDirectory(((ILicenseStorageDirectories)_applicationDirectories).MachineDirectory,
                nameof(ILicenseStorageDirectories.MachineDirectory));
        }

        // A fresh GUID name means this probe file never exists beforehand, so it is always created
        // and then deleted.
        ProbeFileForWriteAccess(Path.Combine(_applicationDirectories.UserDocuments, GetRandomFileName()));

        CreateDirectory(Path.Combine(_applicationDirectories.UserDocuments, "Settings"));
        // Probes the real settings file, which is opened and left in place if it already exists.
        ProbeFileForWriteAccess(Path.Combine(_applicationDirectories.UserDocuments, "Settings", "settings.json"));
        
        CreateDirectory(Path.Combine(_applicationDirectories.UserDocuments, "Panoramas"));
        ProbeFileForWriteAccess(Path.Combine(_applicationDirectories.UserDocuments, "Panoramas", GetRandomFileName()));
    }

    /// <summary>
    /// Failures here carry the path in ApplicationDirectoryException, labelled with the interface
    /// property name.
    /// </summary>
    private void CreateDirectory(string? directory, string directoryName)
    {
        if (directory is null)
        {
            return;
        }

        try
        {
            _fileSystemProvider.CreateDirectory(directory);
        }
        catch (Exception exception)
        {
            throw new ApplicationDirectoryException(directory,
                $"Failed to create Eltador directory '{directoryName}'.", exception);
        }
    }

    private void CreateDirectory(string? directory)
    {
        if (directory is null)
        {
            return;
        }

        try
        {
            _fileSystemProvider.CreateDirectory(directory);
        }
        catch (Exception exception)
        {
            throw new DocumentsDirectoryAccessException($"Failed to create directory '{directory}'.", exception);
        }
    }
    
    /// <summary>
    /// Opens the file for writing and closes it at once. A file that was absent beforehand is
    /// deleted again, while an existing one is kept. Any failure, including the delete, is rethrown
    /// naming the containing folder.
    /// </summary>
    private void ProbeFileForWriteAccess(string filename)
    {
        try
        {
            var fileExists = _fileSystemProvider.Exists(filename);

            using (_fileSystemProvider.OpenWrite(filename))
            {
            }

            if (!fileExists)
            {
                _fileSystemProvider.Delete(filename);
            }
        }
        catch (Exception exception)
        {
            throw new DocumentsDirectoryAccessException(
                $"Eltador can't write to directory '{Path.GetDirectoryName(filename)}'.", exception);
        }
    }

    private void DeleteLegacyAssetsCache()
    {
        try
        {
            _fileSystemProvider.DeleteDirectoryIfExists(Path.Combine(_applicationDirectories.Cache, "Assets"));
        }
        catch (Exception exception)
        {
            _logger.LogException(exception, "Failed to delete legacy assets cache.");
        }
    }

    private static string GetRandomFileName() => $"{Guid.NewGuid():D}.png";
}
