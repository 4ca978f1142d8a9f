/*
 * Builds, once at construction, a lookup from adapter driver description to the memory size stored
 * in the registry, as a second source for video adapter RAM. It walks the subkeys of one display
 * class key and skips two named ones. From each remaining subkey it reads a description and a
 * QWORD memory size. Later lookups only read the cached dictionary and never touch the registry
 * again.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Security;
using Eltador.Registry;

namespace Eltador.RendererHost.SystemInfo.Windows;

[SupportedOSPlatform("windows")]
internal sealed class WindowsRegistryInformationProvider
{
    private readonly Dictionary<string, ulong> _adapterRamRegistryInformation;
    
    private const string DisplayClassKeyName = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
    private const string AdapterDescriptionValueName = "DriverDesc";
    private const string MemorySizeQWordValueName = "HardwareInformation.qwMemorySize";
    
    /// <summary>
    /// Mutable holder filled by TryGetAdapterRamInfo. Its placeholder values never reach the
    /// dictionary, because that method returns false whenever it fails.
    /// </summary>
    private class AdapterRamInfo
    {
        public string AdapterDescription { get; set; }
        public ulong AdapterRam { get; set; }

        public AdapterRamInfo(string description, ulong ram)
        {
            AdapterDescription = description;
            AdapterRam = ram;
        }
    }
    
    public WindowsRegistryInformationProvider(IRegistryProvider registryProvider)
    {
        _adapterRamRegistryInformation = GetVideoProcessorsAdapterRamRegistryInformation(registryProvider);
    }
    
    public bool TryGetAdapterRam(string adapterDescription, out ulong adapterRamInBytes)
    {
        // Matches on the exact description string; an adapter missing from the registry returns
        // false with 0.
        return _adapterRamRegistryInformation.TryGetValue(adapterDescription, out adapterRamInBytes);
    }
    
    /// <summary>
    /// Contains the video adapter RAM information from Windows registry including short
    /// descriptions. By using Windows registry we get a second opinion and can correct possible
    /// wrong information, especially for HDR and 4+ GB cards.
    /// </summary>
    /// <param name="registryProvider">Registry provider</param>
    private static Dictionary<string, ulong> GetVideoProcessorsAdapterRamRegistryInformation(IRegistryProvider registryProvider)
    {
        var registryInformation = new Dictionary<string, ulong>();

        try
        {
            if (!registryProvider.GetLocalMachine().TryOpenSubKey(DisplayClassKeyName, out var displayClassKey))
            {
                // A missing display class key yields an empty dictionary, so every lookup returns
                // false.
                return registryInformation;
            }

            using (displayClassKey)
            {
                foreach (var adapterRegistryKeyName in displayClassKey.GetSubKeyNames())
                {
                    // Open the key in which the information are retrieved.
                    // 'Configuration' contain video card with wrong amount of ram
                    // 'Properties' contain video card with only 4Gb max amount of ram
                    if (adapterRegistryKeyName == "Configuration" || adapterRegistryKeyName == @"Properties")
                    {
                        continue;
                    }

                    if (TryGetAdapterRamInfo(adapterRegistryKeyName, displayClassKey, out var info))
                    {
                        // Indexer assignment means that when two adapters share a description,
                        // only the later one's size is kept.
                        registryInformation[info.AdapterDescription] = info.AdapterRam;
                    }
                }
            }
            return registryInformation;
        }
        catch (SecurityException)
        {
            // On a permission failure, whatever was collected before it is returned, so the result
            // can be partial.
            return registryInformation;
        }
    }

    [SuppressMessage("ReSharper", "RedundantIfElseBlock")]
    private static bool TryGetAdapterRamInfo(string adapterRegistryKeyName, IRegistryKey displayClassKey, out AdapterRamInfo info)
    {
        // Assigned first so the out value exists on every return path, including the catch.
        info = new AdapterRamInfo("", 0);
        try
        {
            if (!displayClassKey.TryOpenSubKey(adapterRegistryKeyName, out var adapterRegistryKey))
            {
                return false;
            }

            using (adapterRegistryKey)
            {
                var valueNames = adapterRegistryKey.GetValueNames();

                // Get a description of the device driver
                if (!valueNames.Contains(AdapterDescriptionValueName) ||
                    !valueNames.Contains(MemorySizeQWordValueName))
                {
                    return false;
                }

                // A null description throws here. That exception, like any failed conversion of
                // the memory value, is caught below and turns into false.
                info.AdapterDescription = Convert.ToString(adapterRegistryKey.GetValue(AdapterDescriptionValueName)) ?? throw new KeyNotFoundException();
                info.AdapterRam = Convert.ToUInt64(adapterRegistryKey.GetValue(MemorySizeQWordValueName));
                return true;
            }
        }
        catch
        {
            return false;
        }
    }
}
