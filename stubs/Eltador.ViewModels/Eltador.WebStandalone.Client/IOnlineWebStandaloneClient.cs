// Stand-in for the maker's web standalone service client: the older online service, per licence customer and user.
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client;

public interface IOnlineWebStandaloneClient
{
    Task<UploadPackageTarget> RequestUploadAsync();
    Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken);
    Task FinishUploadAsync(Guid id, string eltadorVersion, string projectName, UserIdentity userIdentity, CancellationToken cancellationToken);
    Task DeleteAsync(Guid id, UserIdentity userIdentity);
    Task<Uri> LocatePackageAsync(Guid id);
    Task<IEnumerable<Guid>> GetUploadIdsAsync(UserIdentity userIdentity);
    Task<IEnumerable<PackageDetails>> GetDetailsManyAsync(IEnumerable<Guid> ids);
}
