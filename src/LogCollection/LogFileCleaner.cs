using Eltador.ViewModels.Feedback;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// Removes log files that are too old to go into a feedback report.
/// </summary>
public static class LogFileCleaner
{
    /// <summary>
    /// Deletes "*.log" files in the folder last written more than <see cref="SmartLogFileFilter.MaxFileAge"/>
    /// ago; a file that can't be deleted (still open, no access) is left behind.
    /// </summary>
    public static void DeleteOldFiles(string directory)
    {
        if (!Directory.Exists(directory))
        {
            return;
        }

        foreach (var file in Directory.EnumerateFiles(directory, "*.log"))
        {
            if (DateTime.UtcNow - File.GetLastWriteTimeUtc(file) <= SmartLogFileFilter.MaxFileAge)
            {
                continue;
            }

            try
            {
                File.Delete(file);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }
    }
}
