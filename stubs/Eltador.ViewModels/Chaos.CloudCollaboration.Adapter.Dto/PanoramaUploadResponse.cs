// Stand-in for the maker's cloud collaboration client: where a new panorama's image is to be uploaded.
namespace Chaos.CloudCollaboration.Adapter.Dto;

public class PanoramaUploadResponse
{
    public Guid Guid { get; set; }
    public required string ImageUploadUrl { get; set; }
}
