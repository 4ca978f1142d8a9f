// Stand-in for the maker's account library: the sign-in state.
namespace Eltador.Accounts.Services;

public enum AccountState
{
    Uninitialized,
    LoggedOut,
    LoggingIn,
    LoggedIn,
}
