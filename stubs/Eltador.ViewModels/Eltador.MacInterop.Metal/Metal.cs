// Stand-in for the maker's macOS interop library: Metal device enumeration. This machine has no
// Metal devices, so none are listed.
namespace Eltador.MacInterop.Metal;

public static class Metal
{
    public static IEnumerable<MetalDevice> GetAllDevices() => [];
}
