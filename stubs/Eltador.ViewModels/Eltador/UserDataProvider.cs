// Stand-in for the maker's account library: the signed-in user's ids, with this computer as the
// one licence customer (the licence stand-in holds no licence).
using Eltador.Accounts.Services;

namespace Eltador;

public class UserDataProvider(IChaosAccountManager accountManager) : IUserDataProvider
{
    public string CustomerId => Environment.MachineName;
    public IEnumerable<string> AllCustomerIds => [CustomerId];
    public string UserIdForPanorama => UserId;
    public string UserIdForWebExport => UserId;

    private string UserId => accountManager.Account?.Id ?? throw new InvalidOperationException("No user is signed in.");
}
