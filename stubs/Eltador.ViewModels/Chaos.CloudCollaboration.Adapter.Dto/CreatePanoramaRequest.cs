// Stand-in for the maker's cloud collaboration client: registers an uploaded panorama in the account.
namespace Chaos.CloudCollaboration.Adapter.Dto;

public class CreatePanoramaRequest
{
    /// <summary>The upload the image went to.</summary>
    public Guid PanoramaGuid { get; set; }
    public string? LicenseId { get; set; }
    public string? UserId { get; set; }
    public bool IsStereo { get; set; }
    public string? Title { get; set; }
    public string? ProjectName { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public PanoramaCamera Camera { get; set; } = new();
    public DateTime CreatedAt { get; set; }
}
