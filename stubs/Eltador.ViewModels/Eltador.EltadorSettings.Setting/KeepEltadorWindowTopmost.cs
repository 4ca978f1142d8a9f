// Stand-in for the maker's settings library: whether the renderer window stays above the CAD window.
namespace Eltador.EltadorSettings.Setting;

public class KeepEltadorWindowTopmost() : SettingBase<bool>(true);
