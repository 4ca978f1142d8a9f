/*
 * Checks and prepares the file system at startup. It first checks that the user profile and
 * Documents paths resolved, and on macOS that Documents is readable. It then creates every
 * directory exposed by IApplicationDirectories and probes write access in Documents and two of its
 * subfolders. The first failure stops all later steps. Documents problems raise
 * DocumentsDirectoryAccessException, which the constructor turns into a warning only on Windows.
 * Failures on application directories raise ApplicationDirectoryException and always escape. Once
 * the checks pass or are caught, the legacy assets cache is deleted, and a failure there is only
 * logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Eltador.Core;
using Eltador.FileSystem;
using Eltador.License.Mac;
using Eltador.MacInterop.Foundation;
using Eltador.ViewModels;

namespace Eltador.RendererHost;

public class ApplicationDirectoriesCreator
{
    private readonly IApplicationDirectories _applicationDirectories;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IWarningsProvider _warningsProvider;
    private readonly ILogger _logger;

    /// <summary>
    /// Runs once at container build (the registration auto-activates it). On Windows a Documents
    /// folder that can't be used only raises the documents warning; elsewhere it stops the start.
    /// </summary>
    public ApplicationDirectoriesCreator(IApplicationDirectories applicationDirectories,
        IFileSystemProvider fileSystemProvider, IWarningsProvider warningsProvider, ILogger logger)
    {
        _applicationDirectories = applicationDirectories;
        _fileSystemProvider = fileSystemProvider;
        _warningsProvider = warningsProvider;
        _logger = logger;

        try
        {
            CreateDirectories();
        }
        catch (DocumentsDirectoryAccessException exception) when (OperatingSystem.IsWindows())
        {
            _logger.LogException(exception, "Documents folder is not usable.", LogLevel.Warning);
            _warningsProvider.ShowDocumentsWarning = true;
        }

        DeleteLegacyAssetsCache();
    }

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
                throw new DocumentsDirectoryAccessException("Documents folder is not readable. The operating system may have denied access.");
            }
        }

        // Properties are picked by name suffix. Names ending in exe or json, such as
        // AssetConverterGltfExe or UserSettingsJson, are files and are skipped, and every other
        // property is created as a directory. A new file-path property must follow this suffix
        // rule or it becomes a folder.
        foreach (PropertyInfo property in typeof(IApplicationDirectories).GetProperties().Where(
                     property => !property.Name.EndsWith("exe", StringComparison.OrdinalIgnoreCase) &&
                                 !property.Name.EndsWith("json", StringComparison.OrdinalIgnoreCase)))
        {
            // A property that isn't a string yields null here, and CreateDirectory skips null
            // values.
            string? value = property.GetValue(_applicationDirectories) as string;

            CreateDirectory(value, property.Name);
        }

        if (OperatingSystem.IsMacOS())
        {
            // The cast needs the injected instance to implement both interfaces. The license
            // machine folder is only created on macOS.
            CreateDirectory(((ILicenseStorageDirectories) _applicationDirectories).MachineDirectory, nameof(ILicenseStorageDirectories.MachineDirectory));
        }

        // Probe write access of UserDocuments/whatever.png before actually using this location later for assets.
        ProbeFileForWriteAccess(Path.Combine(_applicationDirectories.UserDocuments, GetRandomFileName()));

        // Probe write access of UserDocuments/Settings/settings.json before loading settings from this location.
        CreateDirectory(Path.Combine(_applicationDirectories.UserDocuments, "Settings"));
        // Settings uses a fixed file name. If settings.json already exists it is opened but kept,
        // because the probe deletes only files it created.
        ProbeFileForWriteAccess(Path.Combine(_applicationDirectories.UserDocuments, "Settings", "settings.json"));

        // Probe write access of UserDocuments/Panoramas/whatever.png before actually using this location later for assets.
        CreateDirectory(Path.Combine(_applicationDirectories.UserDocuments, "Panoramas"));
        // A random name is used so that probing Panoramas never touches an existing image.
        ProbeFileForWriteAccess(Path.Combine(_applicationDirectories.UserDocuments, "Panoramas", GetRandomFileName()));
    }

    /// <summary>
    /// This overload is for named application directories. Its ApplicationDirectoryException isn't
    /// caught by the constructor, so the start fails.
    /// </summary>
    private void CreateDirectory(string? directory, string directoryName)
    {
        if (directory == null)
        {
            return;
        }

        try
        {
            _fileSystemProvider.CreateDirectory(directory);
        }
        catch (Exception exception)
        {
            throw new ApplicationDirectoryException(directory, "Failed to create Eltador directory '" + directoryName + "'.", exception);
        }
    }

    /// <summary>
    /// This overload is for Documents subfolders. It raises DocumentsDirectoryAccessException,
    /// which on Windows only shows the documents warning.
    /// </summary>
    private void CreateDirectory(string? directory)
    {
        if (directory == null)
        {
            return;
        }

        try
        {
            _fileSystemProvider.CreateDirectory(directory);
        }
        catch (Exception exception)
        {
            throw new DocumentsDirectoryAccessException("Failed to create directory '" + directory + "'.", exception);
        }
    }

    private void ProbeFileForWriteAccess(string filename)
    {
        try
        {
            // Existence is read before opening, so a file the user already had is never deleted by
            // the probe.
            bool fileAlreadyExisted = _fileSystemProvider.Exists(filename);

            // The empty using block opens and closes the file at once; succeeding in opening for
            // write is the whole test.
            using (_fileSystemProvider.OpenWrite(filename))
            {
            }

            if (!fileAlreadyExisted)
            {
                _fileSystemProvider.Delete(filename);
            }
        }
        catch (Exception exception)
        {
            // Any failure, including the cleanup delete, is reported as lack of write access to
            // the file's folder.
            throw new DocumentsDirectoryAccessException("Eltador can't write to directory '" + Path.GetDirectoryName(filename) + "'.", exception);
        }
    }

    private void DeleteLegacyAssetsCache()
    {
        try
        {
            // On Windows, Cache equals Temporary, so this removes the Assets folder directly under
            // the temp Eltador folder.
            _fileSystemProvider.DeleteDirectoryIfExists(Path.Combine(_applicationDirectories.Cache, "Assets"));
        }
        catch (Exception exception)
        {
            _logger.LogException(exception, "Failed to delete legacy assets cache.");
        }
    }

    private static string GetRandomFileName()
    {
        // The D format gives 32 hex digits in hyphenated 8-4-4-4-12 groups, and .png is appended
        // to that.
        return Guid.NewGuid().ToString("D") + ".png";
    }
}
