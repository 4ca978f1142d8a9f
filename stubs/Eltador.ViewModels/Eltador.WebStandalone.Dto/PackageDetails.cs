// Stand-in for the maker's web standalone service client: an uploaded web standalone.
namespace Eltador.WebStandalone.Dto;

public class PackageDetails
{
    public Guid Id { get; set; }
    public string? ProjectName { get; set; }
    public string? Title { get; set; }
    public string? EltadorVersion { get; set; }
    public required string ViewLink { get; set; }
    /// <summary>Moved to the cloud's collaboration hosting.</summary>
    public bool IsHostedInCollaboration { get; set; }
}
