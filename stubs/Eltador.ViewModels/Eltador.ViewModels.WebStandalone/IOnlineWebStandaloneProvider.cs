// Stand-in for the maker's web standalone library: the user's uploaded web standalones.
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.WebStandalone;

public interface IOnlineWebStandaloneProvider : IWebStandaloneProvider
{
    event EventHandler<PackageUploadedEventArgs>? PackageUploaded;

    Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync();
    Task DeleteAsync(Guid packageId, UserIdentity userIdentity);
}
