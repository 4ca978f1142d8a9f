// Stand-in for the maker's panorama service client: keeps the older account service in the local
// cloud folder (legacy/panoramas/<account id>.json, located by the path without .json;
// legacy/galleries/<id>.json, moved galleries under migrated/). Moving a panorama to the cloud adds
// it to the cloud account's folder.
using Chaos.CloudCollaboration.Adapter.Client;
using Chaos.CloudCollaboration.Adapter.Dto;
using Eltador.Endpoints;
using Eltador.Panorama.Dto;
using PanoramaCamera = Chaos.CloudCollaboration.Adapter.Dto.PanoramaCamera;

namespace Eltador.Panorama.Client;

public class PanoramaClient(LocalCloudFolder? cloudFolder = null) : IPanoramaClient
{
    private readonly LocalCloudFolder _folder = cloudFolder ?? new LocalCloudFolder();

    private string Panoramas => _folder.GetFolder("legacy", "panoramas");
    private string Galleries => _folder.GetFolder("legacy", "galleries");
    private string MigratedGalleries => _folder.GetFolder("legacy", "galleries", "migrated");

    public Task<ICollection<AccountPanoramaServerStateData>> GetAllAccountPanoramasAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<ICollection<AccountPanoramaServerStateData>>(ReadPanoramas()
            .Where(p => p.MigrationState != ChaosMigrationState.Migrated).ToList<AccountPanoramaServerStateData>());

    public Task<ICollection<AccountPanoramaServerStateWithMigrationData>> GetAllAccountPanoramasIncludingMigratedAsync() =>
        Task.FromResult<ICollection<AccountPanoramaServerStateWithMigrationData>>(ReadPanoramas());

    public Task<MigrationStateResponse?> IsPanoramaMigratedAsync(Guid accountViewGuid, CancellationToken cancellationToken)
    {
        var file = PanoramaFile(accountViewGuid);
        return Task.FromResult(File.Exists(file)
            ? new MigrationStateResponse { MigrationState = LocalCloudFolder.Read<AccountPanoramaServerStateWithMigrationData>(file).MigrationState }
            : null);
    }

    public Task<string> MigrateAsync(MigrationRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var panorama = new AccountPanoramaServerStateWithMigrationData
        {
            AccountViewGuid = Guid.NewGuid(),
            PanoramaGuid = Guid.NewGuid(),
            ProjectName = request.ProjectName,
            Title = request.Title,
            Width = request.Width,
            Height = request.Height,
            Camera = request.Camera,
            CreatedAt = DateTime.UtcNow,
            MigrationState = ChaosMigrationState.NotMigrated,
        };
        var file = PanoramaFile(panorama.AccountViewGuid);
        if (request.Thubmnail.Length > 0)
        {
            File.WriteAllBytes(Path.ChangeExtension(file, ".thumb.jpg"), request.Thubmnail);
            panorama.ThumbnailDownloadUrl = LocalCloudFolder.ToUrl(Path.ChangeExtension(file, ".thumb.jpg"));
        }

        panorama.ViewLink = LocalCloudFolder.ToUrl(Path.ChangeExtension(file, null));
        LocalCloudFolder.Write(file, panorama);
        return Task.FromResult(panorama.ViewLink);
    }

    public Task SetExistingMigrationAsync(MigrationUpdateRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Load(request.ExistingPanoramaGuid);
        return Task.CompletedTask;
    }

    public Task MigratePanoramaToChaosAsync(IEnumerable<PanoramaMigrationRequest> requests, CancellationToken cancellationToken)
    {
        // The whole batch is checked first, so a bad request moves nothing.
        var panoramas = requests.Select(r => Load(r.PanoramaGuid)).ToList();
        if (panoramas.FirstOrDefault(p => p.MigrationState == ChaosMigrationState.Migrated) is { } migrated)
        {
            throw new InvalidOperationException($"Panorama {migrated.AccountViewGuid} is already in the cloud.");
        }

        cancellationToken.ThrowIfCancellationRequested();
        var cloud = new AccountPanoramaApiClient(_folder);
        foreach (var panorama in panoramas)
        {
            var file = PanoramaFile(panorama.AccountViewGuid);
            cloud.Store(new PanoramaResponse
            {
                PanoramaGuid = panorama.PanoramaGuid,
                LegacyPanoramaGuid = panorama.PanoramaGuid,
                LicenseId = panorama.LicenseId,
                UserId = panorama.UserId,
                Title = panorama.Title,
                ProjectName = panorama.ProjectName,
                IsStereo = panorama.IsStereo,
                Width = panorama.Width,
                Height = panorama.Height,
                Camera = new PanoramaCamera
                {
                    X = panorama.Camera.X, Y = panorama.Camera.Y, Z = panorama.Camera.Z,
                    Roll = panorama.Camera.Roll, Pitch = panorama.Camera.Pitch, Yaw = panorama.Camera.Yaw,
                },
                CreatedAt = panorama.CreatedAt,
                IsTrial = panorama.IsTrial,
            }, ReadIfExists(Path.ChangeExtension(file, ".jpg")), ReadIfExists(Path.ChangeExtension(file, ".thumb.jpg")));
            panorama.MigrationState = ChaosMigrationState.Migrated;
            LocalCloudFolder.Write(file, panorama);
        }

        return Task.CompletedTask;
    }

    public Task<ICollection<PanoramaTour>> GetAllGalleriesAsync() =>
        Task.FromResult<ICollection<PanoramaTour>>(_folder.ReadAll<PanoramaTour>("legacy", "galleries")
            .Concat(_folder.ReadAll<PanoramaTour>("legacy", "galleries", "migrated")).ToList());

    public Task<MigrationStateResponse> IsGalleryMigratedAsync(Guid galleryGuid, CancellationToken cancellationToken) =>
        Task.FromResult(new MigrationStateResponse
        {
            MigrationState = File.Exists(Path.Combine(MigratedGalleries, galleryGuid + ".json")) ? ChaosMigrationState.Migrated
                : File.Exists(Path.Combine(Galleries, galleryGuid + ".json")) ? ChaosMigrationState.NotMigrated
                : throw new KeyNotFoundException($"The account holds no gallery {galleryGuid}."),
        });

    public Task MigrateGalleryToChaosAsync(IEnumerable<GalleryMigrationRequest> requests, CancellationToken cancellationToken)
    {
        var files = requests.Select(r => Path.Combine(Galleries, r.GalleryGuid + ".json")).ToList();
        if (files.FirstOrDefault(f => !File.Exists(f)) is { } missing)
        {
            throw new KeyNotFoundException($"The account holds no gallery {Path.GetFileNameWithoutExtension(missing)} to move.");
        }

        cancellationToken.ThrowIfCancellationRequested();
        files.ForEach(f => File.Move(f, Path.Combine(MigratedGalleries, Path.GetFileName(f))));
        return Task.CompletedTask;
    }

    private List<AccountPanoramaServerStateWithMigrationData> ReadPanoramas() =>
        _folder.ReadAll<AccountPanoramaServerStateWithMigrationData>("legacy", "panoramas");

    private string PanoramaFile(Guid accountViewGuid) => Path.Combine(Panoramas, accountViewGuid + ".json");

    private AccountPanoramaServerStateWithMigrationData Load(Guid accountViewGuid)
    {
        var file = PanoramaFile(accountViewGuid);
        return File.Exists(file)
            ? LocalCloudFolder.Read<AccountPanoramaServerStateWithMigrationData>(file)
            : throw new KeyNotFoundException($"The account holds no panorama {accountViewGuid}.");
    }

    private static byte[]? ReadIfExists(string file) => File.Exists(file) ? File.ReadAllBytes(file) : null;
}
