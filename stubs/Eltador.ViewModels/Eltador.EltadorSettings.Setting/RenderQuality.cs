// Stand-in for the maker's settings library: the render quality level.
namespace Eltador.EltadorSettings.Setting;

public class RenderQuality() : SettingBase<BasicTypes.RenderQuality>(DefaultRenderQuality)
{
    /// <summary>The quality a new setting starts at; the program sets it from the primary GPU.</summary>
    public static BasicTypes.RenderQuality DefaultRenderQuality { get; set; } = BasicTypes.RenderQuality.High;
}
