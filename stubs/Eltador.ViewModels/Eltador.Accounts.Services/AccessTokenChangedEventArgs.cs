// Stand-in for the maker's account library: a new access token.
namespace Eltador.Accounts.Services;

public class AccessTokenChangedEventArgs(string? accessToken) : EventArgs
{
    public string? AccessToken { get; } = accessToken;
}
