// Stand-in for the maker's account library: the sign-in state after a change.
namespace Eltador.Accounts.Services;

public class AccountStateChangedEventArgs(AccountState state) : EventArgs
{
    public AccountState State { get; } = state;
}
