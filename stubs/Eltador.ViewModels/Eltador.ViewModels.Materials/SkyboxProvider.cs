// Stand-in for the maker's material editor library: the surroundings a material preview is shown
// in, given to the renderer as its horizon setting.
using Eltador.EltadorSettings.Setting;

namespace Eltador.ViewModels.Materials;

public class SkyboxProvider
{
    /// <summary>A preview surrounding, named by its horizon texture.</summary>
    public sealed record Skybox(string HorizonTexture);

    public IEnumerable<object> GetSkyboxSettings(Skybox skybox) => [new HorizonSource { Value = skybox.HorizonTexture }];
}
