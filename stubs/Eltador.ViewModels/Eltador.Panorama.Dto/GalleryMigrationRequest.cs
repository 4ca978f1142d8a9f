// Stand-in for the maker's panorama service client: moves an account gallery to the cloud.
namespace Eltador.Panorama.Dto;

public class GalleryMigrationRequest
{
    public Guid GalleryGuid { get; set; }
}
