// Stand-in for the maker's account library: the signed-in user.
namespace Eltador.Accounts.Services;

public record Account(string Id, string Email, string Name);
