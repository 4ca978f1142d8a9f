/*
 * Gathers processor, video controller and operating system information on Windows through WMI
 * queries against root\CIMV2. The registry helper is built first and reads adapter RAM
 * synchronously; then the constructor starts the three queries in parallel on the thread pool. The
 * getters block until their task finishes, and the tasks keep their results, so each query runs
 * once per instance. A query failure is logged and yields an empty result instead of an exception.
 */
#nullable enable

using System.Management;
using System.Runtime.Versioning;
using Eltador.Registry;
using Eltador.SystemInformation;

namespace Eltador.RendererHost.SystemInfo.Windows;

[SupportedOSPlatform("windows")]
public sealed partial class WindowsSystemInformationProvider : ISystemInformationProvider
{
    private readonly ILogger _logger;
    private readonly WindowsRegistryInformationProvider _windowsRegistryInformationProvider;
    
    private readonly Task<ProcessorInformation[]> _queryProcessorsTask;
    private readonly Task<VideoControllerInformation[]> _queryVideoControllerTask;
    private readonly Task<OperatingSystemInformation> _queryOperatingSystemTask;

    public WindowsSystemInformationProvider(ILogger logger, IRegistryProvider registryProvider)
    {
        _logger = logger;
        // Must be assigned before the tasks start, because the video controller query reads it
        // from a worker thread.
        _windowsRegistryInformationProvider = new WindowsRegistryInformationProvider(registryProvider);
        
        _queryProcessorsTask = Task.Run(QueryProcessors);
        _queryVideoControllerTask = Task.Run(QueryVideoController);
        _queryOperatingSystemTask = Task.Run(QueryOperatingSystemInformation);
    }
    
    /// <summary>
    /// GetAwaiter().GetResult() blocks the caller; later calls return the stored array without
    /// querying again.
    /// </summary>
    public IEnumerable<ProcessorInformation> GetProcessors() => _queryProcessorsTask.GetAwaiter().GetResult();
    public IEnumerable<VideoControllerInformation> GetVideoControllers() => _queryVideoControllerTask.GetAwaiter().GetResult();
    public OperatingSystemInformation GetOperatingSystemInformation() => _queryOperatingSystemTask.GetAwaiter().GetResult();
    
    private ProcessorInformation[] QueryProcessors()
    {
        // See https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-processor
        
        return QueryCim(
            "SELECT * FROM Win32_Processor",
            queryObj => new ProcessorInformation
            {
                Name = SafeQuery(queryObj, "Name"),
                Manufacturer = SafeQuery(queryObj, "Manufacturer"),
                MaxClockSpeed = SafeQuery<uint>(queryObj, "MaxClockSpeed"),
                NumberOfCores = SafeQuery<uint>(queryObj, "NumberOfCores"),
            }
        );
    }

    private VideoControllerInformation[] QueryVideoController()
    {
        // See https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-videocontroller
        
        return QueryCim(
            "SELECT * FROM Win32_VideoController",
            queryObj =>
            {
                var adapterDescription = SafeQuery(queryObj, "Description");
                
                // The registry size wins when an adapter with the same description is found there;
                // otherwise WMI's AdapterRAM value is used.
                ulong? adapterRam = _windowsRegistryInformationProvider.TryGetAdapterRam(adapterDescription, out var adapterRamInBytes)
                    ? adapterRamInBytes
                    : SafeQuery<uint>(queryObj, "AdapterRAM");
                
                return new VideoControllerInformation
                {
                    AdapterCompatibility = SafeQuery(queryObj, "AdapterCompatibility"),
                    Description = adapterDescription,
                    VideoProcessor = SafeQuery(queryObj, "VideoProcessor"),
                    DriverDate = SafeQuery(queryObj, "DriverDate"),
                    DriverVersion = SafeQuery(queryObj, "DriverVersion"),
                    AdapterRam = adapterRam,
                };
            }
        );
    }

    private OperatingSystemInformation QueryOperatingSystemInformation()
    {
        // See https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-operatingsystem
        
        return QueryCim<OperatingSystemInformation>(
            "SELECT * FROM Win32_OperatingSystem",
            queryObj => new OperatingSystemInformation
            {
                Name = SafeQuery(queryObj, "Name"),
                TotalVisibleMemorySizeKb = SafeQuery<ulong>(queryObj, "TotalVisibleMemorySize"),
                Version = SafeQuery(queryObj, "Version"),
            }
        ).FirstOrDefault(new OperatingSystemInformation());
    }
    
    private T[] QueryCim<T>(string query, Func<ManagementBaseObject, T> selector)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            using var results = searcher.Get();
            // Results are copied to an array so that every object can be disposed in the finally
            // block, even when the selector throws.
            var objects = results.Cast<ManagementBaseObject>().ToArray();
            try
            {
                return objects.Select(selector).ToArray();
            }
            finally
            {
                foreach (var obj in objects)
                    obj.Dispose();
            }
        }
        catch (Exception e)
        {
            // Errors from the search or the selector end up here and are logged; the caller then
            // gets an empty array.
            _logger.LogException(e, "An error occurred while querying for WMI data");
            return [];
        }
    }
    
    private string SafeQuery(ManagementBaseObject queryObj, string property)
    {
        try
        {
            // A missing or null property makes this throw. The caller then receives the text
            // "null", never a null reference, and the failure is logged at debug level.
            return queryObj[property].ToString() ?? "null";
        }
        catch (Exception e)
        {
            _logger.LogException(e, $"Exception querying '{property}'", LogLevel.Debug);
            return "null";
        }
    }

}
