// Stand-in for the maker's settings library: the render quality level.
namespace Eltador.EltadorSettings.Setting;

public class RenderQuality() : SettingBase<int>(2);
