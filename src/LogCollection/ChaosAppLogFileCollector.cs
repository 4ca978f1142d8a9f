/*
 * Finds a companion app's install log and reports a copy of it. The path comes from the platform's
 * install records: on Windows from the app's Uninstall registry entry, and on macOS from a shared
 * installs log; a regex pulls the quoted path out. GetAvailableLogFiles copies that file into a
 * fresh temporary directory registered with the deletion queue, then yields at most one entry.
 * Derived classes supply ApplicationName and extend GetAvailableLogFiles with their own logs,
 * yielding this entry first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.Registry;

namespace Eltador.RendererHost.LogCollection;

/// <summary>
/// Base class for log file collectors that can provide an (optional) log file for the associated
/// Chaos app's installation.
/// </summary>
public abstract partial class ChaosAppLogFileCollector : ILogFileCollector
{
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IDeletionQueue _deletionQueue;
    private readonly ILogger _logger;

    /// <summary>
    /// The name of the application's registry key for locating the install log file
    /// </summary>
    public abstract string ApplicationName { get; }

    /// <summary>
    /// Captures the text between the quotes after -uninstall=; group 1 holds the path without the
    /// quotes and stops at the next quote.
    /// </summary>
    [SupportedOSPlatform("windows")]
    [GeneratedRegex("-uninstall=\"([^\"]+)\"", RegexOptions.Compiled)]
    private static partial Regex InstallLogFilePathRegexWindows();

    [SupportedOSPlatform("macos")]
    [GeneratedRegex("-log=\"([^\"]+)\"", RegexOptions.Compiled)]
    private static partial Regex InstallLogFilePathRegexMacOS();

    /// <summary>
    /// Application name with spaces removed, so "Chaos Cloud Client" becomes "ChaosCloudClient"; it
    /// names the temporary copies and the merged files.
    /// </summary>
    public string LogFileNamePrefix => ApplicationName.Replace(" ", "") ?? "";

    protected ChaosAppLogFileCollector(IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue,
        ILogger logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _deletionQueue = deletionQueue;
        _logger = logger;
    }

    public virtual IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        // InstallLogFile is a computed property, so each access repeats the platform lookup; a
        // null, empty or missing path ends the sequence with no entries.
        if (string.IsNullOrEmpty(InstallLogFile) || !_fileSystemProvider.Exists(InstallLogFile!))
        {
            yield break;
        }

        // Declared outside the try because C# does not allow yield return inside a try block that
        // has a catch clause, so the entry is produced after the copy succeeds.
        string? tempCopyPath;
        try
        {
            // A random subdirectory keeps copies from separate calls apart, and it is queued for
            // deletion before the copy so it is removed even if copying fails.
            var tempDir = Path.Combine(ApplicationDirectories.Temporary, Path.GetRandomFileName());
            _fileSystemProvider.DeleteDirectoryIfExists(tempDir);
            _fileSystemProvider.CreateDirectory(tempDir);
            _deletionQueue.AddDirectoryDeletion(tempDir);
            tempCopyPath = Path.Combine(tempDir, LogFileNamePrefix + "_install.log");
            // Copying gives the report a uniform name, "<prefix>_install.log"; an existing file at
            // that path is overwritten.
            File.Copy(InstallLogFile!, tempCopyPath, true);
        }
        catch (Exception e)
        {
            _logger.LogException(e);
            yield break;
        }


        if (!string.IsNullOrEmpty(tempCopyPath) && _fileSystemProvider.Exists(tempCopyPath))
        {
            yield return new LogFileData(_fileSystemProvider.GetFileInfo(tempCopyPath))
            {
                Application = ApplicationName,
                Description = "Install Log File",
                Category = LogFileCategory.Basic,
            };
        }
    }

    /// <summary>
    /// Null on platforms other than Windows and macOS, and also when the lookup throws; the
    /// exception is logged rather than passed to the enumerating caller.
    /// </summary>
    private string? InstallLogFile
    {
        get
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    return GetInstallLogFileWindows();
                }

                if (OperatingSystem.IsMacOS())
                {
                    return GetInstallLogFileMacOS();
                }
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
        var localMachine = new NativeRegistryProvider().GetLocalMachine();
        if (!localMachine.TryOpenSubKey(
            $"Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{ApplicationName}", out var subKey))
        {
            return null;
        }

        var uninstallString = subKey.GetValue("UninstallString") as string;
        if (string.IsNullOrEmpty(uninstallString))
        {
            return null;
        }

        var match = InstallLogFilePathRegexWindows().Match(uninstallString);

        // GetFullPath normalizes the captured path; an uninstall string without the -uninstall
        // argument gives null and therefore no install entry.
        return match.Success ? Path.GetFullPath(match.Groups[1].Value) : null;
    }

    [SupportedOSPlatform("macos")]
    private string? GetInstallLogFileMacOS()
    {
        var chaosInstallsLog = "/var/log/chaos_installs";
        if (!_fileSystemProvider.Exists(chaosInstallsLog))
        {
            return null;
        }

        // Only the first line that starts with the name followed by "=[UN]" is used; later
        // matching lines are ignored.
        var relevantLine = File.ReadLines(chaosInstallsLog)!.FirstOrDefault(l =>
            l.StartsWith($"{ApplicationName}=[UN]"));
        if (string.IsNullOrEmpty(relevantLine))
        {
            return null;
        }

        var matchMac = InstallLogFilePathRegexMacOS().Match(relevantLine);

        return matchMac.Success ? Path.GetFullPath(matchMac.Groups[1].Value) : null;
    }
}
