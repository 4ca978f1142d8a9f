// Stand-in for the maker's panorama service client: the migration state of one upload.
namespace Eltador.Panorama.Dto;

public class MigrationStateResponse
{
    public ChaosMigrationState MigrationState { get; set; }
}
