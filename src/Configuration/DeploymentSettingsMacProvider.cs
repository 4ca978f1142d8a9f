/*
 * Reads machine-wide deployment settings for macOS from a JSON file in the license storage machine
 * directory. Every property getter calls ReadJsonFile again, so each access reads and deserializes
 * the file anew and changes on disk show up on the next read. Nothing is cached between calls.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using Eltador.BasicTypes;
using Eltador.FileSystem;
using Eltador.License.Mac;
using Newtonsoft.Json;

namespace Eltador.RendererHost.Configuration;

[SupportedOSPlatform("macos")]
public class DeploymentSettingsMacProvider : IDeploymentSettingsProvider
{
    private readonly ILicenseStorageDirectories _licenseStorageDirectories;
    private readonly IFileSystemProvider _fileSystemProvider;

    public DeploymentSettingsMacProvider(
        ILicenseStorageDirectories licenseStorageDirectories,
        IFileSystemProvider fileSystemProvider
    )
    {
        _licenseStorageDirectories = licenseStorageDirectories;
        _fileSystemProvider = fileSystemProvider;
    }

    public string? InstallerLanguage => ReadJsonFile().InstallerLanguage;

    public bool SuppressFirstStepsWindow => ReadJsonFile().SuppressFirstStepsWindow;

    public bool SuppressGraphicsDriverWarning => ReadJsonFile().SuppressGraphicsDriverWarning;

    public bool SuppressTaskbarIconGrouping => ReadJsonFile().SuppressTaskbarIconGrouping;

    public bool SuppressUpdateNotifications => ReadJsonFile().SuppressUpdateNotifications;

    public TelemetryMode Telemetry => ReadJsonFile().Telemetry;

    /// <summary>
    /// Any failure, such as a missing directory, a missing file or malformed JSON, yields a
    /// SettingsJson with defaults: null language, false flags and the default TelemetryMode. A file
    /// holding only the JSON literal null also falls back to defaults through the ?? operator.
    /// </summary>
    private SettingsJson ReadJsonFile()
    {
        try
        {
            var jsonFileName = Path.Combine(_licenseStorageDirectories.MachineDirectory, "deploymentSettings.json");
            var jsonText = _fileSystemProvider.ReadAllText(jsonFileName);
            return JsonConvert.DeserializeObject<SettingsJson>(jsonText) ?? new SettingsJson();
        }
        catch
        {
            // Ignore errors and just use defaults
            return new SettingsJson();
        }
    }

    /// <summary>
    /// Implements the same interface, so its property names match the provider's. Newtonsoft.Json
    /// binds JSON keys to them case-insensitively and leaves absent keys at their defaults.
    /// </summary>
    [Serializable]
    private class SettingsJson : IDeploymentSettingsProvider
    {
        public string? InstallerLanguage { get; set; }
        public bool SuppressFirstStepsWindow { get; set; }

        public bool SuppressGraphicsDriverWarning { get; set; }

        public bool SuppressTaskbarIconGrouping { get; set; }
        public bool SuppressUpdateNotifications { get; set; }
        public TelemetryMode  Telemetry { get; set; }
    }
}
