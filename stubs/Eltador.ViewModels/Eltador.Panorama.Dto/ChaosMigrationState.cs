// Stand-in for the maker's panorama service client: how far an upload has been moved to the cloud.
namespace Eltador.Panorama.Dto;

public enum ChaosMigrationState
{
    Unknown,
    NotMigrated,
    InProgress,
    Migrated,
}
