// Stand-in for the renderer API: the hardware query API, usable without a running renderer.
namespace Eltador.RendererApi;

public interface IEltadorHardwareApi
{
    EltadorResult GetGpuInformation(out GpuInformation[] gpus, out uint primaryGpuIndex);

    /// <summary>
    /// Whether the GPU named <paramref name="deviceName"/> (its description) supports DLSS.
    /// </summary>
    EltadorResult GetDlssInformation(string deviceName, out bool isDlssSupported);
}
