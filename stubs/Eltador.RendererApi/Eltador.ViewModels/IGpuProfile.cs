// Stand-in for the renderer API: what the program reads about one GPU the renderer found.
namespace Eltador.ViewModels;

public interface IGpuProfile
{
    bool IsPrimaryGpu { get; }

    string Description { get; }

    string Manufacturer { get; }

    string DriverVersion { get; }

    bool IsHardwareRaytracingSupported { get; }

    bool IsVrSupported { get; }
}
