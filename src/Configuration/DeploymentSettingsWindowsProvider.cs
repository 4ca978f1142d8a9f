using System;
using System.IO;
using System.Runtime.Versioning;
using Eltador.BasicTypes;
using Eltador.IO;
using Eltador.Registry;

namespace Eltador.RendererHost.Configuration;

/// <summary>
/// Reads deployment policies from the registry, one value per property, reread on every access.
/// </summary>
[SupportedOSPlatform("windows")]
public class DeploymentSettingsWindowsProvider : IDeploymentSettingsProvider
{
    private readonly IRegistryProvider _registryProvider;

    public DeploymentSettingsWindowsProvider(IRegistryProvider registryProvider)
    {
        _registryProvider = registryProvider;
    }

    /// <summary>
    /// Only the exact string "1" enables a flag; a missing value, "true" or a non-string value
    /// counts as false.
    /// </summary>
    public bool SuppressFirstStepsWindow => ReadCompanyRegistryValue(nameof(SuppressFirstStepsWindow)) == "1";

    public bool SuppressGraphicsDriverWarning => ReadCompanyRegistryValue(nameof(SuppressGraphicsDriverWarning)) == "1";

    public bool SuppressTaskbarIconGrouping => ReadCompanyRegistryValue(nameof(SuppressTaskbarIconGrouping)) == "1";

    public bool SuppressUpdateNotifications => ReadCompanyRegistryValue(nameof(SuppressUpdateNotifications)) == "1";

    /// <summary>
    /// Passes null as the default so that an absent value stays null rather than becoming an empty
    /// string.
    /// </summary>
    public string? InstallerLanguage => ReadCompanyRegistryValue(nameof(InstallerLanguage), null);

    public TelemetryMode Telemetry
    {
        get
        {
            var value = ReadCompanyRegistryValue(nameof(Telemetry));
            // An absent or unparsable value, including the empty-string default, falls back to
            // AnonymousUsage.
            return Enum.TryParse(value, out TelemetryMode result) ? result : TelemetryMode.AnonymousUsage;
        }
    }

    private string? ReadCompanyRegistryValue(string key, string defaultValue = "")
    {
        // Read policies from the registry.
        // Normally, we use HKLM to ensure a central configuration for all users on the device. However, due to past
        // oversights, we had not used a separate deployment policy registry folder, but added this to the normal
        // registry hive in HKLM\SOFTWARE. To also support these legacy installations, we check both registry roots
        // for values and prioritize values set under HKCU\SOFTWARE according to the registry enumeration standard.
        return ReadCompanyRegistryValue(_registryProvider.GetCurrentUser(), key)
               ?? ReadCompanyRegistryValue(_registryProvider.GetLocalMachine(), key)
               ?? defaultValue;
    }

    /// <summary>
    /// Returns null when the key cannot be opened or the value cannot be read, which lets the
    /// caller fall through to the next root.
    /// </summary>
    private string? ReadCompanyRegistryValue(IRegistryKey registryRoot, string key)
    {
        var policiesPath = Path.Combine("SOFTWARE", CompanyDirectoryConstants.CompanyPathCurrent);
        if (!registryRoot.TryOpenSubKey(policiesPath, out var registryPolicyKey))
        {
            return null;
        }

        using (registryPolicyKey)
        {
            try
            {
                // A value stored as a non-string type fails this cast and is treated as absent.
                return (string?) registryPolicyKey!.GetValue(key);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
