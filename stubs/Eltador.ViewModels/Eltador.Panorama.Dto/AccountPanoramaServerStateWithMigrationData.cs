// Stand-in for the maker's panorama service client: an account panorama with its migration state.
namespace Eltador.Panorama.Dto;

public class AccountPanoramaServerStateWithMigrationData : AccountPanoramaServerStateData
{
    public ChaosMigrationState MigrationState { get; set; }
    public string? Title { get; set; }
    public string? LicenseId { get; set; }
    public string? UserId { get; set; }
    public PanoramaCamera Camera { get; set; } = new();
    public string? ImageDownloadUrl { get; set; }
    public string? ThumbnailDownloadUrl { get; set; }
}
