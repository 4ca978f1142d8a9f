// Stand-in for the maker's settings library: the horizon textures a user can pick.
namespace Eltador.EltadorSettings;

public interface IHorizonTexturesProvider
{
    IEnumerable<IHorizonTexture> GetAvailableTextures();
}
