/*
 * Supplies macOS system information from Sysctl values and Metal devices, in the same shapes as
 * the other ISystemInformationProvider implementations. The OS name is fixed, exactly one
 * processor entry is reported, and driver date and version are left empty.
 */
#nullable enable

using Eltador.MacInterop;
using Eltador.MacInterop.Metal;
using Eltador.SystemInformation;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;

namespace Eltador.RendererHost.SystemInfo.OSX;

[SupportedOSPlatform("macos")] 
public sealed class MacOsSystemInformationProvider: ISystemInformationProvider
{
    public OperatingSystemInformation GetOperatingSystemInformation()
    {
        return new OperatingSystemInformation
        {
            Name = "macOS",
            TotalVisibleMemorySizeKb = (Sysctl.MemSize ?? 0) / 1024,
            Version = Sysctl.OsProductVersion,
        };
    }
    
    public IEnumerable<ProcessorInformation> GetProcessors()
    {
        yield return new ProcessorInformation
        {
            Manufacturer = Sysctl.CpuVendor ?? "Apple",
            Name = Sysctl.CpuBrandString,
            NumberOfCores = (uint?) Sysctl.CpuCoreCount,
            
            MaxClockSpeed = (uint) Math.Round((double)(Sysctl.MaxCpuFrequency ?? Sysctl.CpuFrequency ?? 0) / 1000000),
        };
    }

    public IEnumerable<VideoControllerInformation> GetVideoControllers()
    {
        return Metal.GetAllDevices().Select(device => new VideoControllerInformation
        {
            Description = device.Name,
            AdapterRam = device.RecommendedMaxWorkingSetSize,
            // Missing on macOS: `DriverVersion` and `DriverDate`
        });
    }
}
