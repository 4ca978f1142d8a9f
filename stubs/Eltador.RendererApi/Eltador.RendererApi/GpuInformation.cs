// Stand-in for the renderer API: one GPU as the renderer's hardware query reports it.
namespace Eltador.RendererApi;

public class GpuInformation
{
    public string Description { get; init; } = string.Empty;

    public string Vendor { get; init; } = string.Empty;

    public string DriverVersion { get; init; } = string.Empty;

    public ulong DedicatedVideoMemory { get; init; }

    public bool IsHardwareRaytracingSupported { get; init; }

    public bool IsVrSupported { get; init; }

    public bool IsDlssSupported { get; init; }
}
