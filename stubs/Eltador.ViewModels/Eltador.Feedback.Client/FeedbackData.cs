// Stand-in for the feedback service's client: what a feedback report tells about the sender,
// the machine, the licence and the versions.
namespace Eltador.Feedback.Client;

public class FeedbackData
{
    public string? EltadorVersion { get; set; }
    public string? RendererVersion { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    public string? Subject { get; set; }
    public string? Message { get; set; }
    public string? VersionBuildDate { get; set; }
    public string? DefaultGpu { get; set; }
    public string? GpuInfo { get; set; }
    public string? CpuInfo { get; set; }
    public string? MemoryInfo { get; set; }
    public string? OsVersion { get; set; }
    public string? UserName { get; set; }
    public string? Machine { get; set; }
    public string? ProgramVersion { get; set; }
    public string? MachineFingerprint { get; set; }
    public string? Language { get; set; }
    public string? LicenseType { get; set; }
    public string? LicenseError { get; set; }
    public string? AccountId { get; set; }
    public string? RendererErrorCode { get; set; }
}
