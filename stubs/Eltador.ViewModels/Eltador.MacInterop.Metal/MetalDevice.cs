// Stand-in for the maker's macOS interop library: one Metal device.
namespace Eltador.MacInterop.Metal;

public record MetalDevice(string Name, ulong RecommendedMaxWorkingSetSize);
