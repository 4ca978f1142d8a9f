/*
 * Finds an application's install log through a platform-specific lookup, copies it into a fresh
 * temporary directory and yields it as a single LogFileData. On Windows the path comes from the
 * quoted -uninstall argument of the application's UninstallString in the local-machine Uninstall
 * registry key. On macOS it comes from the quoted -log argument of the application's "[UN]" line
 * in /var/log/chaos_installs. Subclasses supply ApplicationName, which drives both lookups and the
 * temp file name, and yield their own logs after this one.
 */
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.Registry;

namespace Eltador.RendererHost.LogCollection;

public abstract partial class ChaosAppLogFileCollector(
    IFileSystemProvider fileSystemProvider,
    IDeletionQueue deletionQueue,
    ILogger logger) : ILogFileCollector
{
    private readonly IFileSystemProvider _fileSystemProvider = fileSystemProvider;
    private readonly IDeletionQueue _deletionQueue = deletionQueue;
    private readonly ILogger _logger = logger;

    public abstract string ApplicationName { get; }

    [GeneratedRegex("-uninstall=\"([^\"]+)\"", RegexOptions.Compiled)]
    [SupportedOSPlatform("windows")]
    private static partial Regex InstallLogFilePathRegexWindows();

    [GeneratedRegex("-log=\"([^\"]+)\"", RegexOptions.Compiled)]
    [SupportedOSPlatform("macos")]
    private static partial Regex InstallLogFilePathRegexMacOS();

    /// <summary>
    /// Spaces are removed, so "Chaos Cloud Client" gives the prefix "ChaosCloudClient".
    /// </summary>
    public string LogFileNamePrefix => ApplicationName.Replace(" ", "") ?? "";

    public virtual IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        // InstallLogFile is recomputed on every read, so each use here repeats the registry or
        // file lookup.
        if (string.IsNullOrEmpty(InstallLogFile) || !_fileSystemProvider.Exists(InstallLogFile))
            yield break;

        string? tempInstallLogFile;

        // C# forbids yield return inside a try block that has a catch, so the try only prepares
        // the copy and the yield follows it.
        try
        {
            // A random subdirectory keeps this copy apart from other collections. Registering it
            // with the deletion queue hands its removal to that queue.
            string uniqueTempDir = Path.Combine(ApplicationDirectories.Temporary, Path.GetRandomFileName());

            _fileSystemProvider.DeleteDirectoryIfExists(uniqueTempDir);
            _fileSystemProvider.CreateDirectory(uniqueTempDir);
            _deletionQueue.AddDirectoryDeletion(uniqueTempDir);

            tempInstallLogFile = Path.Combine(uniqueTempDir, LogFileNamePrefix + "_install.log");

            // Copy the install log to a temp file, so potential write locks held by the installer
            // do not prevent us from reading the log while the installer is still running.
            File.Copy(InstallLogFile, tempInstallLogFile, true);
        }
        catch (Exception e)
        {
            // Any failure while preparing or copying is logged and ends the enumeration with no
            // install log.
            _logger.LogException(e);
            yield break;
        }

        if (!string.IsNullOrEmpty(tempInstallLogFile) && _fileSystemProvider.Exists(tempInstallLogFile))
        {
            yield return new LogFileData(_fileSystemProvider.GetFileInfo(tempInstallLogFile))
            {
                Application = ApplicationName,
                Description = "Install Log File",
                Category = LogFileCategory.Log,
            };
        }
    }

    private string? InstallLogFile
    {
        get
        {
            try
            {
                // Exceptions from either lookup are logged and turned into null; other platforms
                // also get null.
                if (OperatingSystem.IsWindows()) return GetInstallLogFileWindows();
                if (OperatingSystem.IsMacOS()) return GetInstallLogFileMacOS();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                return null;
            }

            return null;
        }
    }

    [SupportedOSPlatform("windows")]
    private string? GetInstallLogFileWindows()
    {
        // Get log file path from Uninstall registry key
        var registry = new NativeRegistryProvider();

        if (!registry.GetLocalMachine().TryOpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ApplicationName,
                out IRegistryKey? uninstallRegistryKey))
        {
            return null;
        }

        // A missing, non-string or empty UninstallString means there is no install log path.
        if (uninstallRegistryKey.GetValue("UninstallString") is not string uninstallString ||
            string.IsNullOrEmpty(uninstallString))
        {
            return null;
        }

        // Group 1 is the text between the quotes after -uninstall=. For
        // -uninstall="logs\setup.log" it is logs\setup.log, which GetFullPath turns into an
        // absolute path.
        Match match = InstallLogFilePathRegexWindows().Match(uninstallString);
        if (match.Success) return Path.GetFullPath(match.Groups[1].Value);

        return null;
    }

    [SupportedOSPlatform("macos")]
    private string? GetInstallLogFileMacOS()
    {
        // Get install log file path from the chaos_installs log file

        if (!_fileSystemProvider.Exists("/var/log/chaos_installs")) return null;

        // Checks until there is a line that is uninstall to this product.
        // Example: Eltador Studio=[UN] use "/Library/Chaos/Eltador/Studio/6.0.0.1400/Uninstall/Eltador_EltadorStudio_Installer.pkg" to remove the package Eltador_EltadorStudio_Installer.pkg.
        string? uninstallLine = File.ReadLines("/var/log/chaos_installs")
            .FirstOrDefault(l => l.StartsWith(ApplicationName + "=[UN]"));

        // Only the first line beginning with "<ApplicationName>=[UN]" is used; if there is none,
        // the lookup ends here.
        if (string.IsNullOrEmpty(uninstallLine)) return null;

        // The line must contain -log="..." for the quoted path to be captured; otherwise no
        // install log is reported.
        Match match = InstallLogFilePathRegexMacOS().Match(uninstallLine);
        if (match.Success) return Path.GetFullPath(match.Groups[1].Value);

        return null;
    }
}
