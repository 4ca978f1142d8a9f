// Stand-in for the maker's settings library: whether sound is rendered for the room.
namespace Eltador.EltadorSettings.Setting;

public class Auralization() : SettingBase<bool>(false);
