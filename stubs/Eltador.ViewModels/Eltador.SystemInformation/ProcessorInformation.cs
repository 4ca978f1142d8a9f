// Stand-in for the maker's system-information library.
namespace Eltador.SystemInformation;

public class ProcessorInformation
{
    public string? Name { get; set; }
    public string? Manufacturer { get; set; }
    public uint? MaxClockSpeed { get; set; }
    public uint? NumberOfCores { get; set; }
}
