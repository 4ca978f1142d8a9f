// Stand-in for the renderer API: the hardware query; it reports the one stand-in GPU.
namespace Eltador.RendererApi;

internal sealed class StandInHardwareApi : IEltadorHardwareApi
{
    private static readonly GpuInformation[] s_gpus =
    [
        new GpuInformation
        {
            Description = "Eltador stand-in GPU",
            Vendor = "Eltador",
            DriverVersion = "1.0.0",
            DedicatedVideoMemory = 4UL * 1024 * 1024 * 1024,
            IsHardwareRaytracingSupported = false,
            IsVrSupported = true,
            IsDlssSupported = false,
        },
    ];

    private readonly Action<RendererLogLevel, string> _log;

    public StandInHardwareApi(Action<RendererLogLevel, string> log)
    {
        _log = log;
    }

    public EltadorResult GetGpuInformation(out GpuInformation[] gpus, out uint primaryGpuIndex)
    {
        gpus = [.. s_gpus];
        primaryGpuIndex = 0;
        _log(RendererLogLevel.Info, $"GPU query: {gpus.Length} GPU(s), primary '{gpus[primaryGpuIndex].Description}'");
        return EltadorResult.Ok;
    }

    public EltadorResult GetDlssInformation(string deviceName, out bool isDlssSupported)
    {
        GpuInformation? gpu = s_gpus.FirstOrDefault(g => string.Equals(g.Description, deviceName, StringComparison.Ordinal));
        isDlssSupported = gpu?.IsDlssSupported ?? false;
        if (gpu is null)
        {
            _log(RendererLogLevel.Warning, $"DLSS query: no GPU named '{deviceName}'");
            return EltadorResult.ErrApiNotAvailable;
        }

        _log(RendererLogLevel.Info, $"DLSS query: '{deviceName}' {(isDlssSupported ? "supports" : "does not support")} DLSS");
        return EltadorResult.Ok;
    }
}
