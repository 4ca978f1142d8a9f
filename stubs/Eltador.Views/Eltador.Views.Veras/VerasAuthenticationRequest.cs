// Stand-in for the maker's UI library: the access token handed to the external AI web app.
namespace Eltador.Views.Veras;

public class VerasAuthenticationRequest
{
    public string? AccessToken { get; init; }
}
