// Stand-in for the maker's settings library: the depth-of-field strength in percent.
namespace Eltador.EltadorSettings.Setting;

public class DofStrength() : SettingBase<float>(0f);
