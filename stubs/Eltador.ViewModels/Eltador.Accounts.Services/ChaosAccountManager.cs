// Stand-in for the maker's account service (sign-in): signed out until it is initialized or asked to
// sign in, then signed in as the local user, with a token made from the user's name. No server is called.
namespace Eltador.Accounts.Services;

public class ChaosAccountManager : IChaosAccountManager
{
    public event EventHandler<AccountStateChangedEventArgs>? StateChanged;
    public event EventHandler<AccessTokenChangedEventArgs>? AccessTokenChanged;

    public AccountState State { get; private set; } = AccountState.Uninitialized;
    public Account? Account { get; private set; }
    public string? AccessToken { get; private set; }

    public Task EnsureInitializedAsync() => State == AccountState.Uninitialized ? LoginAsync() : Task.CompletedTask;

    public Task LoginAsync()
    {
        if (State != AccountState.LoggedIn)
        {
            var user = Environment.UserName;
            Account = new Account(user, $"{user}@localhost", user);
            AccessToken = "local-" + user;
            State = AccountState.LoggedIn;
            AccessTokenChanged?.Invoke(this, new AccessTokenChangedEventArgs(AccessToken));
            StateChanged?.Invoke(this, new AccountStateChangedEventArgs(State));
        }
        return Task.CompletedTask;
    }

    public async Task<AccountState> WaitForStateAsync(AccountState state, CancellationToken cancellationToken)
    {
        while (State != state)
        {
            await Task.Delay(50, cancellationToken);
        }
        return State;
    }
}
