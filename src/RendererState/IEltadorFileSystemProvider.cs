using Eltador.EltadorSettings;

namespace Eltador.RendererHost.RendererState;

/// <summary>
/// Interface for providing access to the Eltador user configuration folder and other system paths.
/// </summary>
public interface IEltadorFileSystemProvider
{

    /// <summary>
    /// Copies a file from the source path to a specified Eltador-managed location based on the file type.
    /// Returns the full destination path of the copied file.
    /// </summary>
    /// <param name="filePath">The source file path to copy.</param>
    /// <param name="fileType">The type of settings file, used to determine the destination folder.</param>
    /// <returns>The full destination file path where the file was copied.</returns>
    string CopyFileToEltador(string filePath, SettingsFileType fileType);
}
