// Stand-in for the maker's account library: the sign-in session of the user.
namespace Eltador.Accounts.Services;

public interface IChaosAccountManager
{
    event EventHandler<AccountStateChangedEventArgs> StateChanged;
    event EventHandler<AccessTokenChangedEventArgs> AccessTokenChanged;

    AccountState State { get; }
    Account? Account { get; }
    string? AccessToken { get; }

    Task EnsureInitializedAsync();
    Task LoginAsync();
    Task<AccountState> WaitForStateAsync(AccountState state, CancellationToken cancellationToken);
}
