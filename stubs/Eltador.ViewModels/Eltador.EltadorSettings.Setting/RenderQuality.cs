// Stand-in for the maker's settings library: the render quality level.
namespace Eltador.EltadorSettings.Setting;

public class RenderQuality() : SettingBase<BasicTypes.RenderQuality>(BasicTypes.RenderQuality.High);
