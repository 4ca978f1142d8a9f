// Stand-in for the maker's web standalone service client: the web standalones of the user's account.
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client;

public interface IAccountWebStandaloneClient
{
    Task<ICollection<PackageDetails>> GetAllAsync();
    Task<UploadPackageTarget> RequestUploadAsync();
    Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken);
    Task<PackageDetails> FinishUploadAsync(Guid id, AccountUploadPackageData data, CancellationToken cancellationToken);
    Task DeleteAsync(Guid id);
    /// <summary>Moves a package of the online service to the account.</summary>
    Task MigrateAsync(MigrationRequest request, CancellationToken cancellationToken);
}
