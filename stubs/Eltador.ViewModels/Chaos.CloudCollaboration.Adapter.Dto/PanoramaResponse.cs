// Stand-in for the maker's cloud collaboration client: a panorama in the user's cloud account.
namespace Chaos.CloudCollaboration.Adapter.Dto;

public class PanoramaResponse
{
    /// <summary>The panorama's id in the account; requests about the panorama name it.</summary>
    public Guid AccountViewGuid { get; set; }
    /// <summary>The upload the panorama was made from.</summary>
    public Guid PanoramaGuid { get; set; }
    /// <summary>The panorama's id in the older account service, when it was moved from there.</summary>
    public Guid LegacyPanoramaGuid { get; set; }
    public string? LicenseId { get; set; }
    public string? UserId { get; set; }
    public string? Title { get; set; }
    public string? ProjectName { get; set; }
    public bool IsStereo { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public PanoramaCamera Camera { get; set; } = new();
    public DateTime CreatedAt { get; set; }
    public bool? IsTrial { get; set; }
    public bool IsProcessing { get; set; }
    public string? ViewLink { get; set; }
    public string? ImageDownloadUrl { get; set; }
    public string? ThumbnailDownloadUrl { get; set; }
}
