// Stand-in for the maker's panorama service client: an older online panorama that the account already holds.
namespace Eltador.Panorama.Dto;

public class MigrationUpdateRequest
{
    public Guid OldPanoramaGuid { get; set; }
    public Guid ExistingPanoramaGuid { get; set; }
}
