// Stand-in for the maker's panorama service client: the older account service, and the moves from
// it and from the older online service to the cloud.
using Eltador.Panorama.Dto;

namespace Eltador.Panorama.Client;

public interface IPanoramaClient
{
    /// <summary>The account's panoramas that are not yet moved to the cloud.</summary>
    Task<ICollection<AccountPanoramaServerStateData>> GetAllAccountPanoramasAsync(CancellationToken cancellationToken = default);
    Task<ICollection<AccountPanoramaServerStateWithMigrationData>> GetAllAccountPanoramasIncludingMigratedAsync();
    /// <summary>Null when the account holds no such panorama.</summary>
    Task<MigrationStateResponse?> IsPanoramaMigratedAsync(Guid accountViewGuid, CancellationToken cancellationToken);
    /// <summary>Moves an older online panorama to the account; answers the new panorama's location.</summary>
    Task<string> MigrateAsync(MigrationRequest request, CancellationToken cancellationToken);
    Task SetExistingMigrationAsync(MigrationUpdateRequest request, CancellationToken cancellationToken);
    Task MigratePanoramaToChaosAsync(IEnumerable<PanoramaMigrationRequest> requests, CancellationToken cancellationToken);
    Task<ICollection<PanoramaTour>> GetAllGalleriesAsync();
    Task<MigrationStateResponse> IsGalleryMigratedAsync(Guid galleryGuid, CancellationToken cancellationToken);
    Task MigrateGalleryToChaosAsync(IEnumerable<GalleryMigrationRequest> requests, CancellationToken cancellationToken);
}
