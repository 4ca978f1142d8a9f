// Stand-in for the maker's UI library: an image (and optional layers), Base64-encoded, sent to the
// external AI web app.
namespace Eltador.Views.Veras;

public class VerasUpdateImageRequest
{
    public string Image { get; init; } = string.Empty;
    public string? EdgeMap { get; init; }
    public string? DepthMap { get; init; }
    public string? AlphaMap { get; init; }
    public string? ObjectMap { get; init; }
    public string? MaterialMap { get; init; }
    public string? CallbackAction { get; init; }
    public bool? ForceRefresh { get; init; }
}
