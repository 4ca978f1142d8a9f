// Stand-in for the licence library: one graphics adapter.
namespace Eltador.License;

public class VideoProcessorDesc
{
    public string? AdapterCompatibility { get; set; }
    public string? Description { get; set; }
    public string? VideoProcessor { get; set; }
    public string? DriverDate { get; set; }
    public string? DriverVersion { get; set; }
    public ulong AdapterRam { get; set; }

    public override string ToString() =>
        $"{AdapterCompatibility} | {Description} | {VideoProcessor} | {DriverVersion} | {DriverDate} | {AdapterRam / (1024 * 1024)} MB\n";
}
