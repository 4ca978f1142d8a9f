/*
 * Turns the raw records of an ISystemInformationProvider into GPU, CPU and machine descriptors.
 * Nullable numbers become 0, memory is converted from kilobytes to megabytes, and the OS name is
 * trimmed on Windows. Each method queries the provider again, so results are cached only as far as
 * the provider caches them.
 */
#nullable enable

using Eltador.License;
using Eltador.SystemInformation;

namespace Eltador.RendererHost.SystemInfo;

public sealed class ComputerStatsInquirer : IComputerStatsInquirer, ISystemInfoProvider
{
    public string MachineName => Environment.MachineName;
    public string UserName => Environment.UserName;
    
    private readonly ISystemInformationProvider _systemInformationProvider;
    
    public ComputerStatsInquirer(ISystemInformationProvider systemInformationProvider)
    {
        _systemInformationProvider = systemInformationProvider;
    }
    
    public List<VideoProcessorDesc> GetVideoProcessorInfo() =>
        _systemInformationProvider.GetVideoControllers()
            .Select(gpuInformation => new VideoProcessorDesc
            {
                AdapterCompatibility = gpuInformation.AdapterCompatibility,
                Description = gpuInformation.Description,
                VideoProcessor = gpuInformation.VideoProcessor,
                DriverDate = gpuInformation.DriverDate,
                DriverVersion = gpuInformation.DriverVersion,
                AdapterRam = gpuInformation.AdapterRam ?? 0,
            })
            .ToList();
    
    public List<CpuDesc> GetCpuInfo() =>
        _systemInformationProvider.GetProcessors()
            .Select(cpuInformation => new CpuDesc
            {
                Name = cpuInformation.Name,
                Manufacturer = cpuInformation.Manufacturer,
                MaxClockSpeed = cpuInformation.MaxClockSpeed ?? 0,
                NumberOfCores = cpuInformation.NumberOfCores ?? 0,
            })
            .ToList();

    public MachineDesc GetMachineInfo()
    {
        var operatingSystemInformation = _systemInformationProvider.GetOperatingSystemInformation();

        var machineDesc = new MachineDesc
        {
            UserName = UserName,
            MachineName = MachineName,
            OsVersion = operatingSystemInformation.Version,
            TotalVisibleMemorySizeMb = (operatingSystemInformation.TotalVisibleMemorySizeKb ?? 0) / 1024,
        };

        if (OperatingSystem.IsWindows())
        {
            // Windows produces very lengthy OS info
            var name = operatingSystemInformation.Name;
            if (name != null)
            {
                // Keeps the text before the first '|': "A|B|C" becomes "A", and a name without '|'
                // is kept whole. A null name leaves OsName unset.
                machineDesc.OsName = name.Split('|', StringSplitOptions.None).First();
            }
        }
        else
        {
            machineDesc.OsName = operatingSystemInformation.Name;
        }
        
        return machineDesc;
    }
    
    /// <summary>
    /// Builds the analysis from a new GetVideoProcessorInfo call each time.
    /// </summary>
    public GraphicsDriverVersionAnalysis MakeGraphicsDriverVersionAnalysis() => new(GetVideoProcessorInfo());
}
