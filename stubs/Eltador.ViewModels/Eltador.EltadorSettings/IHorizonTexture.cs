// Stand-in for the maker's settings library: one horizon texture.
namespace Eltador.EltadorSettings;

public interface IHorizonTexture
{
    string FileName { get; }
    string Id { get; }
}
