// Stand-in for the maker's web standalone service client: moves account packages to the cloud.
namespace Eltador.WebStandalone.Client;

public interface IWebStandaloneMigrationClient
{
    Task MigrateAsync(IEnumerable<Guid> packageIds, CancellationToken cancellationToken);
}
