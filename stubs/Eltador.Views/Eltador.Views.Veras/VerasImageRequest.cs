// Stand-in for the maker's UI library: the external AI web app's request for a new image.
namespace Eltador.Views.Veras;

public class VerasImageRequest : EventArgs
{
    public string? CallbackAction { get; init; }
    public bool? ForceRefresh { get; init; }
}
