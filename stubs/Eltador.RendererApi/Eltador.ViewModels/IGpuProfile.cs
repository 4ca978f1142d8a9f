// Stand-in for the renderer API: what the program reads about one GPU the renderer found.
namespace Eltador.ViewModels;

public interface IGpuProfile
{
    bool IsPrimaryGpu { get; }

    string Description { get; }

    string Manufacturer { get; }

    string DriverVersion { get; }

    bool IsHardwareRaytracingSupported { get; }

    /// <summary>The render quality this GPU manages by default.</summary>
    BasicTypes.RenderQuality DefaultQualityLevel { get; }

    bool IsVrSupported { get; }
}
