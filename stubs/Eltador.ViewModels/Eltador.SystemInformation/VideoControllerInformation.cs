// Stand-in for the maker's system-information library.
namespace Eltador.SystemInformation;

public class VideoControllerInformation
{
    public string? AdapterCompatibility { get; set; }
    public string? Description { get; set; }
    public string? VideoProcessor { get; set; }
    public string? DriverDate { get; set; }
    public string? DriverVersion { get; set; }
    public ulong? AdapterRam { get; set; }
}
