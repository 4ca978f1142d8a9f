// Stand-in for the maker's web standalone library: the web standalones uploaded to the account.
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.WebStandalone;

public interface IAccountWebStandaloneProvider : IOnlineWebStandaloneProvider
{
    Task<PackageDetails> ReplaceAsync(Guid sourceId, Guid targetId);
}
