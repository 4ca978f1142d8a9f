// Stand-in for the maker's panorama service client: moves a panorama of the older online service to the account.
namespace Eltador.Panorama.Dto;

public class MigrationRequest
{
    /// <summary>The older online service's key for deleting the panorama.</summary>
    public Guid DeletionGuid { get; set; }
    public string? ProjectName { get; set; }
    public string? Title { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public PanoramaCamera Camera { get; set; } = new();
    public byte[] Thubmnail { get; set; } = [];
}
