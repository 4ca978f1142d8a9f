// Stand-in for the maker's settings library: the artistic rendering style, sent to the renderer as r_artMode.
using Eltador.BasicTypes;
namespace Eltador.EltadorSettings.Setting;

public class ArtisticMode() : SettingBase<ArtMode>(ArtMode.None), IRendererConsoleSetting
{
    public string RendererVariable => "r_artMode";

    public int RendererValue => (int)Value;

    object? IRendererConsoleSetting.RendererValue => RendererValue;
}
