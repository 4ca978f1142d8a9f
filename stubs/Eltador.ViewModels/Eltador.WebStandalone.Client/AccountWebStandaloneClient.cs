// Stand-in for the maker's web standalone service client: keeps the account's web standalones in
// the local cloud folder (web-standalones/<id>.json and .zip); uploads go to uploads/ first.
using Eltador.Endpoints;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client;

public class AccountWebStandaloneClient(LocalCloudFolder? cloudFolder = null) : IAccountWebStandaloneClient
{
    private readonly LocalCloudFolder _folder = cloudFolder ?? new LocalCloudFolder();

    private string Packages => _folder.GetFolder("web-standalones");

    public Task<ICollection<PackageDetails>> GetAllAsync() =>
        Task.FromResult<ICollection<PackageDetails>>(_folder.ReadAll<PackageDetails>("web-standalones"));

    public Task<UploadPackageTarget> RequestUploadAsync()
    {
        var id = Guid.NewGuid();
        return Task.FromResult(new UploadPackageTarget(id, LocalCloudFolder.ToUrl(Path.Combine(_folder.GetFolder("uploads"), id + ".zip"))));
    }

    public Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken) =>
        LocalCloudFolder.UploadAsync(uploadUrl, content, progress, cancellationToken);

    public Task<PackageDetails> FinishUploadAsync(Guid id, AccountUploadPackageData data, CancellationToken cancellationToken)
    {
        var upload = Path.Combine(_folder.GetFolder("uploads"), id + ".zip");
        if (!File.Exists(upload))
        {
            throw new InvalidOperationException($"No package was uploaded for {id}.");
        }

        cancellationToken.ThrowIfCancellationRequested();
        var package = new PackageDetails
        {
            Id = id,
            ProjectName = data.ProjectName,
            Title = data.Title,
            EltadorVersion = data.EltadorVersion,
            ViewLink = LocalCloudFolder.ToUrl(Path.Combine(Packages, id + ".zip")),
        };
        File.Move(upload, LocalCloudFolder.ToFile(package.ViewLink));
        LocalCloudFolder.Write(Path.Combine(Packages, id + ".json"), package);
        return Task.FromResult(package);
    }

    public Task DeleteAsync(Guid id)
    {
        foreach (var file in new[] { Path.Combine(Packages, id + ".json"), Path.Combine(Packages, id + ".zip"), Path.Combine(_folder.GetFolder("uploads"), id + ".zip") })
        {
            File.Delete(file);
        }

        return Task.CompletedTask;
    }

    public Task MigrateAsync(MigrationRequest request, CancellationToken cancellationToken)
    {
        var online = Directory.EnumerateFiles(_folder.GetFolder("online-web-standalones"), request.ProjectGuid + ".json", SearchOption.AllDirectories)
            .FirstOrDefault(f => Path.GetFileName(Path.GetDirectoryName(f)) == request.UserId)
            ?? throw new KeyNotFoundException($"User {request.UserId} has no online package {request.ProjectGuid}.");
        cancellationToken.ThrowIfCancellationRequested();
        var package = LocalCloudFolder.Read<PackageDetails>(online);
        package.ViewLink = LocalCloudFolder.ToUrl(Path.Combine(Packages, package.Id + ".zip"));
        File.Move(Path.ChangeExtension(online, ".zip"), LocalCloudFolder.ToFile(package.ViewLink));
        LocalCloudFolder.Write(Path.Combine(Packages, package.Id + ".json"), package);
        File.Delete(online);
        return Task.CompletedTask;
    }
}
