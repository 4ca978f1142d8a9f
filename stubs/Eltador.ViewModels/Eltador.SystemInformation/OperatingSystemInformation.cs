// Stand-in for the maker's system-information library.
namespace Eltador.SystemInformation;

public class OperatingSystemInformation
{
    public string? Name { get; set; }
    public string? Version { get; set; }
    public ulong? TotalVisibleMemorySizeKb { get; set; }
}
