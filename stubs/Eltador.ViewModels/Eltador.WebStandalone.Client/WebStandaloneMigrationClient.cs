// Stand-in for the maker's web standalone service client: moves account packages in the local
// cloud folder to the cloud's collaboration hosting (their record is marked hosted there).
using Eltador.Endpoints;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client;

public class WebStandaloneMigrationClient(LocalCloudFolder? cloudFolder = null) : IWebStandaloneMigrationClient
{
    private readonly LocalCloudFolder _folder = cloudFolder ?? new LocalCloudFolder();

    public Task MigrateAsync(IEnumerable<Guid> packageIds, CancellationToken cancellationToken)
    {
        // The whole batch is checked first, so a bad id moves nothing.
        var files = packageIds.Select(id => Path.Combine(_folder.GetFolder("web-standalones"), id + ".json")).ToList();
        if (files.FirstOrDefault(f => !File.Exists(f)) is { } missing)
        {
            throw new KeyNotFoundException($"The account has no package {Path.GetFileNameWithoutExtension(missing)}.");
        }

        cancellationToken.ThrowIfCancellationRequested();
        foreach (var file in files)
        {
            var package = LocalCloudFolder.Read<PackageDetails>(file);
            package.IsHostedInCollaboration = true;
            LocalCloudFolder.Write(file, package);
        }

        return Task.CompletedTask;
    }
}
