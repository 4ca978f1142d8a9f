// Stand-in for the maker's panorama service client: moves an account panorama to the cloud.
namespace Eltador.Panorama.Dto;

public class PanoramaMigrationRequest
{
    /// <summary>The panorama's id in the account.</summary>
    public Guid PanoramaGuid { get; set; }
}
