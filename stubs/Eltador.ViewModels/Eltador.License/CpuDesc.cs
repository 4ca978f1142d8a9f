// Stand-in for the licence library: one processor.
namespace Eltador.License;

public class CpuDesc
{
    public string? Name { get; set; }
    public string? Manufacturer { get; set; }
    public uint MaxClockSpeed { get; set; }
    public uint NumberOfCores { get; set; }

    public override string ToString() => $"{Manufacturer} | {Name} | {NumberOfCores} cores | {MaxClockSpeed} MHz\n";
}
