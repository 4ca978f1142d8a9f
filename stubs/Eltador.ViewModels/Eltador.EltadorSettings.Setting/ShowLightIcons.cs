// Stand-in for the maker's settings library: whether lights show icons in light management.
namespace Eltador.EltadorSettings.Setting;

public class ShowLightIcons() : SettingBase<bool>(true);
