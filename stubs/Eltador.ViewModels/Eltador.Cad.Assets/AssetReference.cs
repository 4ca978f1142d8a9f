// Stand-in for the CAD link library: which asset of which asset source.
namespace Eltador.Cad.Assets;

public record AssetReference
{
    public Guid Id { get; init; }
    public string AssetSource { get; init; } = string.Empty;
}
