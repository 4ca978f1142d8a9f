// Stand-in for the maker's web standalone service client: keeps the older online service's
// packages in the local cloud folder (online-web-standalones/<customer>/<user>/<id>.json and .zip).
using Eltador.Endpoints;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client;

public class OnlineWebStandaloneClient(LocalCloudFolder? cloudFolder = null) : IOnlineWebStandaloneClient
{
    private readonly LocalCloudFolder _folder = cloudFolder ?? new LocalCloudFolder();

    private string Uploads => _folder.GetFolder("uploads");

    public Task<UploadPackageTarget> RequestUploadAsync()
    {
        var id = Guid.NewGuid();
        return Task.FromResult(new UploadPackageTarget(id, LocalCloudFolder.ToUrl(Path.Combine(Uploads, id + ".zip"))));
    }

    public Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken) =>
        LocalCloudFolder.UploadAsync(uploadUrl, content, progress, cancellationToken);

    public Task FinishUploadAsync(Guid id, string eltadorVersion, string projectName, UserIdentity userIdentity, CancellationToken cancellationToken)
    {
        var upload = Path.Combine(Uploads, id + ".zip");
        if (!File.Exists(upload))
        {
            throw new InvalidOperationException($"No package was uploaded for {id}.");
        }

        cancellationToken.ThrowIfCancellationRequested();
        var file = Path.Combine(UserFolder(userIdentity), id + ".zip");
        File.Move(upload, file);
        LocalCloudFolder.Write(Path.ChangeExtension(file, ".json"), new PackageDetails
        {
            Id = id,
            ProjectName = projectName,
            Title = projectName,
            EltadorVersion = eltadorVersion,
            ViewLink = LocalCloudFolder.ToUrl(file),
        });
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Guid id, UserIdentity userIdentity)
    {
        var file = Path.Combine(UserFolder(userIdentity), id + ".json");
        if (!File.Exists(file))
        {
            throw new KeyNotFoundException($"{userIdentity} has no package {id}.");
        }

        File.Delete(Path.ChangeExtension(file, ".zip"));
        File.Delete(file);
        return Task.CompletedTask;
    }

    public Task<Uri> LocatePackageAsync(Guid id) => Task.FromResult(new Uri(Find(id).ViewLink));

    public Task<IEnumerable<Guid>> GetUploadIdsAsync(UserIdentity userIdentity) =>
        Task.FromResult<IEnumerable<Guid>>(Directory.EnumerateFiles(UserFolder(userIdentity), "*.json")
            .Order().Select(f => Guid.Parse(Path.GetFileNameWithoutExtension(f))).ToList());

    public Task<IEnumerable<PackageDetails>> GetDetailsManyAsync(IEnumerable<Guid> ids) =>
        Task.FromResult<IEnumerable<PackageDetails>>(ids.Select(Find).ToList());

    private string UserFolder(UserIdentity userIdentity) =>
        _folder.GetFolder("online-web-standalones", userIdentity.CustomerId, userIdentity.UserId);

    private PackageDetails Find(Guid id) =>
        Directory.EnumerateFiles(_folder.GetFolder("online-web-standalones"), id + ".json", SearchOption.AllDirectories)
            .Select(LocalCloudFolder.Read<PackageDetails>).FirstOrDefault()
        ?? throw new KeyNotFoundException($"The online service has no package {id}.");
}
