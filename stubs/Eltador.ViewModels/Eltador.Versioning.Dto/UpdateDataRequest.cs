// Stand-in for the versioning service's client: what the program asks about updates.
namespace Eltador.Versioning.Dto;

public class UpdateDataRequest
{
    public string HostProgramName { get; init; } = "";
    public string HostProgramVersion { get; init; } = "";
    public string CurrentVersion { get; init; } = "";
    public bool IsAlphaUser { get; init; }
    public Platform Platform { get; init; }
}
