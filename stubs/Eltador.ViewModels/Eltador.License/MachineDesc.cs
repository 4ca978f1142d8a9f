// Stand-in for the licence library: the machine and its operating system.
namespace Eltador.License;

public class MachineDesc
{
    public string? UserName { get; set; }
    public string? MachineName { get; set; }
    public string? OsName { get; set; }
    public string? OsVersion { get; set; }
    public ulong TotalVisibleMemorySizeMb { get; set; }
}
